/*
 * Fixed values shared across the SDK: reply offsets and status bytes for the HID stripe reader,
 * hex command texts for the chip reader, header markers and stripe mode frames for the KB reader,
 * a few small enums and data holders, and one LED helper that forwards to the device part. Apart
 * from VP3500 and AGKMsrHelper.getHexString, nothing here runs code. The const members are
 * compiled into every caller, so a changed value takes effect only after those callers are
 * rebuilt.
 */
namespace IDTechSDK
{
    /// <summary>Layout of the HID stripe reader's replies: status byte, error bytes, data offsets.</summary>
    public static class IDT_Device_GeneralInfo
    {
        public const string androidDeviceAddress = "";
        public const int ReadingDataNumber_Header = 0;
        /// <summary>
        /// Status value for a successful reply; Command_Response_Fail below is the other status
        /// value this class names.
        /// </summary>
        public const byte Command_Response_Success = 0x06;
        public const byte Command_Response_Fail = 0x15;
        /// <summary>
        /// Offsets of the two error bytes, code first and extension second;
        /// Common.getIDGError(code, ext) joins such a pair into one value, e.g. 0x08 and 0x01 give
        /// 0x0801.
        /// </summary>
        public const int Command_Response_Error_ErrorCode = 1;
        public const int Command_Response_Error_ExtendError = 2;
        /// <summary>
        /// Three bytes cover offsets 0 to 2, so a reply of this length still holds both error byte
        /// offsets named above.
        /// </summary>
        public const int Command_Response_Min_Length = 3;
        public const int Command_Response_Fail_Length = 4;
        public const int Command_Response_Error_Msg_Offset = 2;
        public const int ReadingDataNumber_ErrorFirstByte = 1;
        public const int Command_Response_Error_Offset = 1;
        public const int MSR_TRACK_VALUE_OFFSET = 4;
        /// <summary>
        /// Several names here share the values 0 and 1 but are separate consts, so changing one
        /// leaves the others as they are.
        /// </summary>
        public const int Command_Response_Error_Length = 0;
        public const int ReadingDataNumber_BinaryResults = 0;
        public const int ReadingDataNumber_KeyStatus = 1;
    }

    /// <summary>Chip card commands (hex), all of the 44 34 family that icc_powerOnICC starts.</summary>
    public static class IDTCommand
    {
        public const string IDTECH_COMMAND_POWER_OFF_ICC = "44340200";
        public const string IDTECH_COMMAND_GET_ICC_READER_STATUS = "4434030000";
        /// <summary>
        /// Holds the command prefix and nothing else, unlike its neighbours, so the rest of the
        /// frame has to be appended before sending.
        /// </summary>
        public const string IDTECH_COMMAND_EXCHANGE_APDU = "443404";
        public const string IDTECH_COMMAND_EXCHANGE_ENCRYPTED_APDU = "443405";
        public const string IDTECH_COMMAND_GET_APDU_KSN = "4434060000";
        public const string IDTECH_COMMAND_GET_EXPIRY_DATE_OPTION = "4434070000";
        /// <summary>
        /// Paired commands differ only in their last byte: this one ends 00 and SET_SECURE_KEYTYPE
        /// ends 01, and the key format, notification and enable pairs follow the same pattern.
        /// </summary>
        public const string IDTECH_COMMAND_SET_CLEAR_KEYTYPE = "443408010000";
        public const string IDTECH_COMMAND_SET_SECURE_KEYTYPE = "443408010001";
        public const string IDTECH_COMMAND_GET_SECURITY_KEY_TYPE = "4434090000";
        public const string IDTECH_COMMAND_GET_KEY_FORMAT = "44340A0000";
        public const string IDTECH_COMMAND_SET_CLEAR_KEY_FORMAT = "44340B010000";
        public const string IDTECH_COMMAND_SET_ENCRYPTED_KEY_FORMAT = "44340B010001";
        public const string IDTECH_COMMAND_SET_ICC_NOTIFICATION_OFF = "44340C010000";
        public const string IDTECH_COMMAND_SET_ICC_NOTIFICATION_ON = "44340C010001";
        public const string IDTECH_COMMAND_ICC_ENABLE_WITH_NOTIFICATION = "44340D0101";
        public const string IDTECH_COMMAND_ICC_ENABLE = "44340D0100";
        public const string IDTECH_COMMAND_ICC_DISABLE = "44340E0000";
        public const string IDTECH_COMMAND_GET_ICC_FUNCTION_STATUS = "44340F0000";
        public const string IDTECH_COMMAND_GET_READING_CHARACTERISTICS = "4434100000";
        /// <summary>Seven data bytes follow: six reserved (zero) and the mode.</summary>
        public const string IDTECH_COMMAND_SET_READING_CHARACTERISTICS = "4434110700000000000000";
        public const string IDTECH_COMMAND_GET_ICC_STATUS = "4434120000";
        /// <summary>Three data bytes follow: one reserved (zero), the leading and the trailing clear PAN digits.</summary>
        public const string IDTECH_COMMAND_SET_CLEAR_PANID = "443413030000";
        public const string IDTECH_COMMAND_GET_CLEAR_PANID = "4434140000";
    }

    /// <summary>Markers of the KB reader's long reply header.</summary>
    public static class AAMLCOMM
    {
        /// <summary>
        /// The first and second header bytes, in that order.
        /// </summary>
        public const byte DEF_CMD0 = 0xAA;
        public const byte DEF_CMD1 = 0x4D;
    }

    public static class ApplicationInfo
    {
        /// <summary>
        /// A static field rather than a const, so any code may reassign it, and every later reader
        /// in the process sees the new value.
        /// </summary>
        public static string localHost = "localhost";
    }

    /// <summary>Firmware update states that the reader reports in fwResponseCode (positive values are its errors).</summary>
    public enum FwResponseType { FN_Resetting = -1 }

    /// <summary>Reader details that a UID or status reply carries.</summary>
    public class SpectrumInfo
    {
        public byte[] data;
    }

    /// <summary>
    /// Adds no members. It still cannot be passed where a ref SpectrumInfo is required, because ref
    /// needs a variable of exactly the declared type.
    /// </summary>
    public class SpectrumInfoExt : SpectrumInfo
    {
    }

    /// <summary>Device helpers that 002 imports with using static.</summary>
    public static class VP3500
    {
        /// <summary>The ICC LED is LED 0 of device_controlLED; mode is its control byte.</summary>
        public static RETURN_CODE device_controlLED_ICC(int mode, int interval)
        {
            // Index 0 selects the ICC LED. One interval serves as both the on and the off time,
            // and the int mode is cut to its low byte, so mode 0x102 sends 0x02.
            return Augusta_device.IDTech_device.device_controlLED(0, (byte)mode, interval, interval, "");
        }
    }

    public enum DATA_STORAGE_ITEM_KEY_STATUS
    {
        DATA_STORAGE_ITEM_KEY_STATUS_NONE = 0x00,
        DATA_STORAGE_ITEM_KEY_STATUS_USED_FOR_CONFIRM = 0x01,
        DATA_STORAGE_ITEM_KEY_STATUS_RESERVED_VALUE = 0x02,
    }

    public enum STATUS_CARD_CAPTURE_BUFFER
    {
        STATUS_CARD_CAPTURE_BUFFER_RESERVED_VALUE = 0x00,
        STATUS_CARD_CAPTURE_BUFFER_IN_PROGRESS = 0x01,
        STATUS_CARD_CAPTURE_BUFFER_IN_PROGRESS_WITH_NOTIFICATION = 0x02,
        STATUS_CARD_CAPTURE_BUFFER_ONE_TIME = 0x03,
        STATUS_CARD_CAPTURE_BUFFER_ONE_TIME_WITH_NOTIFICATION = 0x04,
    }

    public enum STATUS_CBC_MSG
    {
        MSG_CBC_INIT = 0x01,
        MSG_CBC_CHANGED = 0x02,
    }

    public enum STATUS_WL_Cmd
    {
        STATUS_WL_READ_SUCCESS = 0x00,
    }

    /// <summary>The KB reader's stripe mode commands.</summary>
    public static class AGKMsrHelper
    {
        /// <summary>
        /// The four frames differ only at index 5 (0x14 for the stripe pair, 0x15 for the USB
        /// interface pair) and at index 9 (0x01 or 0x02). readonly fixes only the array reference,
        /// so writing an element changes the frame for every user.
        /// </summary>
        public static readonly byte[] MSR_MODE_REALTIME_ENABLE_RESP = { 0x23, 0x23, 0x40, 0x00, 0x03, 0x14, 0x0A, 0x00, 0x04, 0x01, 0x2E, 0x47 };
        public static readonly byte[] MSR_MODE_MSR_DISABLE_RESP = { 0x23, 0x23, 0x40, 0x00, 0x03, 0x14, 0x0A, 0x00, 0x04, 0x02, 0x2E, 0x47 };
        public static readonly byte[] MSR_MODE_SWITCH_USB_INTERFACE_RESP = { 0x23, 0x23, 0x40, 0x00, 0x03, 0x15, 0x0A, 0x00, 0x04, 0x01, 0x2E, 0x47 };
        public static readonly byte[] MSR_MODE_SWITCH_USB_CDC_INTERFACE_RESP = { 0x23, 0x23, 0x40, 0x00, 0x03, 0x15, 0x0A, 0x00, 0x04, 0x02, 0x2E, 0x47 };

        public static string getHexString(byte[] data)
        {
            // Upper-case hex, two digits a byte with no separators, and "" for null; e.g. {0x2E,
            // 0x47} gives "2E47".
            return Common.getHexStringFromBytes(data);
        }
    }
}
