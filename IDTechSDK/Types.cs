/*
 * Declares the enums and data classes that the SDK's calls and callbacks share. IDTech_parse
 * decodes reader frames into EMV_Callback and IDTTransactionData. It hands them on through
 * IDT_Device.sendCallback with a DeviceState naming the event and a RETURN_CODE for the outcome.
 * Several enums give more than one name to the same value, so those names compare equal and can be
 * used interchangeably. A switch cannot list two such names as separate cases.
 */
using System;

namespace IDTechSDK
{
    /// <summary>Result of every SDK call. Values above 0xFF are the reader's own error codes.</summary>
    public enum RETURN_CODE
    {
        /// <summary>
        /// All five names here are 0, so Enum.ToString on a success code may print any one of them.
        /// </summary>
        RETURN_CODE_DO_SUCCESS = 0,
        RETURN_CODE_OK = 0,
        RETURN_CODE_DO_SUCCES = 0,
        SDK_OK = 0,
        FT_NO_ERROR = 0,
        RETURN_CODE_DO_FAIL = 1,
        RETURN_CODE_DO_ERROR = 2,
        RETURN_CODE_DO_IN_PROGRESS = 3,
        RETURN_CODE_DO_PROGRESS = 4,
        RETURN_CODE_DO_PROMPTING = 5,
        BAD_PARAMETER = 0x10,
        INVALID_PARAMETER = 0x11,
        RETURN_CODE_INVALID_PARAMETER = 0x12,
        RETURN_CODE_ARG = 0x13,
        RETURN_CODE_BAD_ARGUMENT = 0x14,
        DLL_ARG_ERROR = 0x15,
        SDK_PARMS_INVALID = 0x16,
        SDK_REQUEST_INVALID = 0x17,
        BAD_DATA = 0x18,
        SDKERR_DATA_CORRUPTED = 0x19,
        DATA_SND_OR_RECV_NULL = 0x1A,
        DEV_NULL = 0x1B,
        FT_INVALID_BUFFER_SIZE = 0x1C,
        RETURN_CODE_ALLOC_ERROR = 0x1D,
        RETURN_CODE_NO_DEVICE_CONNECT = 0x20,
        DLL_OPEN_DEVICE_UNSUCCESSFUL = 0x21,
        FT_DEVICE_NOT_AVAILABLE = 0x22,
        RT_DEVICE_NOT_INITIALIZED_ERROR = 0x23,
        DEVICE_NOT_RESPONDING = 0x24,
        RETURN_CODE_DEVICE_NOTSTARTED_TRANSACTION = 0x25,
        RETURN_CODE_DEVICE_STATUS_FAIL = 0x30,
        RETURN_CODE_DEVICE_RESPONSE_INVALID = 0x31,
        RETURN_CODE_INVALID_RESPONSE = 0x32,
        RETURN_CODE_RESP_INCORRECT = 0x33,
        RETURN_CODE_ANSWER_ERROR = 0x34,
        /// <summary>
        /// Sent with TransactionFailed when decoding a reader frame throws, for example when the
        /// frame is too short for the fields its type needs.
        /// </summary>
        RETURN_CODE_PARSE_ERROR = 0x35,
        FT_RETURN_STRING_NOT_COMPATIBLE = 0x36,
        RESPONDING_GENERAL_ERROR = 0x37,
        IDG_RETURN_CODE_ERROR = 0x38,
        RETURN_CODE_END_OF_STREAM = 0x39,
        RETURN_CODE_NOT_SUPPORT = 0x40,
        RETURN_CODE_NOT_SUPPORTED = 0x41,
        RETURN_CODE_UNSUPPORTED = 0x42,
        SDK_OPER_NA = 0x43,
        SDK_OPER_FAILED = 0x44,
        MSR_NO_CONFIGURATION_ERR = 0x45,
        RETURN_CODE_MSR_TIMEOUT = 0x46,
        THREAD_ERROR = 0x50,
        RT_FT_UNKNOWN_ERROR = 0x51,
        UNKNOWN_ERROR = 0x52,
        SDK_UNKNOWN = 0x53,
    }

    /// <summary>
    /// The members have no explicit values, so they are numbered from 0 in the order written;
    /// adding one in the middle renumbers every member after it.
    /// </summary>
    public enum DeviceState
    {
        ToConnect, DefaultDeviceTypeChange, Connected, Disconnected, ConnectionFailed,
        TransactionData, Sending, Receiving, Timeout, CardAction, SwipeMSRDecodingError,
        SwipeTimeout, TransactionCancelled, DeviceTimeout, TransactionFailed, EMVCallback,
        IDT_DEVICE_CARD_REMOVED, CALLBACK_DEVICE_RESPONSE, ERROR,
    }

    /// <summary>
    /// IDT_DEVICE_AUGUSTA, IDTECH_AUGUSTA and IDT_DEVICE_AUGUSTA_USB_HID are one value, 1.
    /// </summary>
    public enum IDT_DEVICE_Types
    {
        idt_device_unknown = 0,
        IDT_DEVICE_AUGUSTA = 1,
        IDTECH_AUGUSTA = 1,
        IDT_DEVICE_AUGUSTA_USB_HID = 1,
        IDT_DEVICE_AUGUSTA_KB = 2,
        IDTECH_CUSTOM = 3,
        IDTECH_BT35 = 4,
        IDTECH_BT35A = 5,
        IDT_DEVICE_VP3300_USB_HID = 6,
    }

    /// <summary>
    /// The three USB names share 1 and the two serial names share 2.
    /// </summary>
    public enum DEVICE_INTERFACE_Types
    {
        DEVICE_INTERFACE_UNKNOWN = 0,
        INTERFACE_USB_HID = 1,
        DEVICE_INTERFACE_USB = 1,
        INTERFACE_TYPE_USB = 1,
        DEVICE_INTERFACE_SERIAL = 2,
        Serial = 2,
        DEVICE_INTERFACE_IP = 3,
    }

    /// <summary>The connection kinds that 005 compares getConnectionType() with.</summary>
    public static class IDT_DEVICE_ConnectionType
    {
        /// <summary>
        /// A const, so its value is copied into the code that uses it when that code is compiled.
        /// </summary>
        public const DEVICE_INTERFACE_Types conn_IP = DEVICE_INTERFACE_Types.DEVICE_INTERFACE_IP;
    }

    public enum DEVICE_PROTOCOL_Types { GEN = 0 }

    public enum CONNECTION_TYPE { CONNECTION_HID = 0 }

    public enum EVENT_NOTIFICATION_Types { None = 0, CardRemoved = 1 }

    public enum EVENT_TRANSACTION_DATA_Types
    {
        TRANSACTION_DATA_EVENT_NONE = 0,
        TRANSACTION_DATA_EVENT_MSR_DATA = 1,
        TRANSACTION_DATA_EVENT_EMV_RESULTS = 2,
        TRANSACTION_DATA_EVENT_PIN_DATA = 3,
    }

    /// <summary>
    /// Read big-endian from bytes 1 and 2 of frame 03, so 00 04 gives GO_ONLINE; that value and
    /// AUTHENTICATE_TRANSACTION are the only two that keep the transaction open.
    /// </summary>
    public enum EMV_RESULT_CODE
    {
        /// <summary>
        /// The initial value of IDTTransactionData.emv_resultCode, so a result object that no frame
        /// filled reports this.
        /// </summary>
        EMV_RESULT_CODE_NO_RESPONSE = 0xFFFF,
        EMV_RESULT_CODE_APPROVED_OFFLINE = 0x0000,
        EMV_RESULT_CODE_DECLINED_OFFLINE = 0x0001,
        EMV_RESULT_CODE_APPROVED = 0x0002,
        EMV_RESULT_CODE_DECLINED = 0x0003,
        EMV_RESULT_CODE_GO_ONLINE = 0x0004,
        EMV_RESULT_CODE_CALL_YOUR_BANK = 0x0005,
        EMV_RESULT_CODE_NOT_ACCEPTED = 0x0006,
        EMV_RESULT_CODE_FALLBACK_TO_MSR = 0x0007,
        EMV_RESULT_CODE_TIMEOUT = 0x0008,
        EMV_RESULT_CODE_AUTHENTICATE_TRANSACTION = 0x0009,
        EMV_RESULT_CODE_SWIPE_NON_ICC = 0x000A,
        EMV_RESULT_CODE_CTLS_TWO_CARDS = 0x7A,
        EMV_RESULT_CODE_CTLS_TERMINATE = 0x7E,
        EMV_RESULT_CODE_CTLS_TERMINATE_TRY_ANOTHER = 0x7D,
        EMV_RESULT_CODE_ERROR_START_OVER = 0x0100,
        EMV_RESULT_CODE_ERROR_TERMINATE = 0x0101,
        EMV_RESULT_CODE_ERROR_NO_RETRY = 0x0102,
        EMV_RESULT_CODE_ERROR_TERMINATE_RESPONSE_TIMEOUT = 0x0103,
        EMV_RESULT_CODE_ERROR_TERMINATE_SEND_TIMEOUT = 0x0104,
        EMV_RESULT_CODE_ERROR_TERMINATE_UNEXPECTED_RESPONSE = 0x0105,
        EMV_RESULT_CODE_ERROR_COMMUNICATIONS_FAIL = 0x0106,
        EMV_RESULT_CODE_CTLS_REMOVE_EXTERNAL_READER_TRY_ANOTHER = 0x0107,
        EMV_RESULT_CODE_CTLS_TERMINATE_READ_OTHER_INTERFACE = 0x0108,
    }

    public enum EMV_CALLBACK_TYPE
    {
        EMV_CALLBACK_TYPE_NONE = 0,
        EMV_CALLBACK_LCD_DISPLAY_REQUEST = 1,
    }

    /// <summary>
    /// Cast straight from byte 1 of frame 01; a byte with no name here still gives a value, just an
    /// unnamed one.
    /// </summary>
    public enum EMV_LCD_DISPLAY_MODE
    {
        EMV_LCD_DISPLAY_CLEAR = 0,
        EMV_LCD_DISPLAY_MENU = 1,
        EMV_LCD_DISPLAY_MESSAGE = 2,
        LCD_MSG = 2,
        ADD_SELECTION = 3,
    }

    public enum EMV_PIN_MODE { NOPIN = 0, PLAIN = 1, ENCRYPT_ONLINE = 2, ENCRYPT_OFFLINE = 3 }

    /// <summary>
    /// Frame 02 carries one byte of these bits, so 0x05 means INSERT | REMOVE; SWIPE and
    /// CARD_ACTION_SWIPE are the same bit.
    /// </summary>
    [Flags]
    public enum CARD_ACTION
    {
        CARD_ACTION_NONE = 0,
        INSERT = 0x01,
        REINSERT = 0x02,
        REMOVE = 0x04,
        SWIPE = 0x08,
        CARD_ACTION_SWIPE = 0x08,
        SWIPE_AGAIN = 0x10,
        TAP = 0x20,
        TAP_AGAIN = 0x40,
    }

    /// <summary>
    /// NONE is the default in IDTTransactionData; an EMV result gets TDES or AES only when its
    /// encrypted-tags block is not empty.
    /// </summary>
    public enum CAPTURE_ENCRYPT_TYPE { CAPTURE_ENCRYPT_TYPE_TDES = 0, CAPTURE_ENCRYPT_TYPE_AES = 1, CAPTURE_ENCRYPT_TYPE_NONE = 2 }

    public enum KEY_VARIANT_TYPE { KEY_VARIANT_DATA = 0, KEY_VARIANT_PIN = 1 }

    /// <summary>
    /// Each value equals its rate, so casting to int gives the bits per second.
    /// </summary>
    public enum COMM_BAUD_RATE_Types
    {
        BAUD_RATE_1200 = 1200, BAUD_RATE_2400 = 2400, BAUD_RATE_4800 = 4800, BAUD_RATE_9600 = 9600,
        BAUD_RATE_19200 = 19200, BAUD_RATE_38400 = 38400, BAUD_RATE_57600 = 57600,
        BAUD_RATE_115200 = 115200, BAUD_RATE_256000 = 256000,
    }

    public enum MSR_SWIPE_RESULT_CODE_Types { RESULT_MSR_CARD_SWIPED_SUCCESS = 0x01 }

    public enum FIRMWARE_TYPE { FW_AUTO = 0, FW_DEVICE = 1, FW_RT1050 = 2 }

    /// <summary>Data of one LCD, PIN or MSR request that the reader makes during an EMV transaction.</summary>
    public class EMV_Callback
    {
        public EMV_CALLBACK_TYPE callbackType;
        public EMV_LCD_DISPLAY_MODE lcd_displayMode;
        /// <summary>
        /// The bytes from byte 2 of frame 01 onward as received, not split into lines or decoded as
        /// text.
        /// </summary>
        public byte[] lcd_messages;
    }

    /// <summary>Card data of a swipe, an EMV result or a PIN entry.</summary>
    public class IDTTransactionData
    {
        /// <summary>
        /// EMV results are built with null raw data, so msr_rawData is null for them.
        /// </summary>
        public IDTTransactionData(byte[] raw) { msr_rawData = raw; }
        public EVENT_TRANSACTION_DATA_Types Event;
        public EVENT_NOTIFICATION_Types Notification;
        public byte[] msr_rawData;
        public string device_RSN;
        public string msr_track1, msr_track2, msr_track3;
        public int msr_track1Length, msr_track2Length, msr_track3Length;
        public byte[] msr_encTrack1, msr_encTrack2, msr_encTrack3;
        public byte[] msr_hashTrack1, msr_hashTrack2, msr_hashTrack3;
        public byte[] msr_KSN;
        public byte[] msr_extendedField;
        public KEY_VARIANT_TYPE msr_keyVariantType;
        public CAPTURE_ENCRYPT_TYPE captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_NONE;
        public EMV_RESULT_CODE emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_NO_RESPONSE;
        public byte[] emv_unencryptedTags, emv_encryptedTags, emv_maskedTags, emv_clearingRecord;
        public bool emv_hasAdvise, emv_hasReversal;
        /// <summary>
        /// Set to 1 when the matching flag bit of frame 03 is set and 2 when it is clear; 0 means
        /// no result has set them.
        /// </summary>
        public int iccPresent, isCTLS;
        public byte[] mac, macKSN;
        public string pin_KSN, pin_pinblock;
    }
}
