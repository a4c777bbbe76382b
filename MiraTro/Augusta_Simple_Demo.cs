/*
 * Drives a card reader through the IDTechSDK from a WinForms window. Each button sends one command
 * to IDT_Augusta.SharedController and writes either the result or a hex error code with its
 * description to tbOutput. Asynchronous device events arrive in MessageCallBack, which is
 * registered in the constructor and may run off the UI thread, so it writes only through
 * SetOutputText and SetOutputTextLog; both marshal onto the UI thread with Invoke. Transaction
 * data flows from the callback into displayCardData, which builds one text block from whichever
 * card fields are present and uses tlvToValues to list parsed TLV tags. Raw device traffic is
 * timestamped by GetTimestamp and appended to logOutput. Defining DEBUG here keeps this file's
 * Debug.WriteLine calls compiled in every build configuration.
 */
#define DEBUG

using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Linq;
using System.Collections.Generic;
using IDTechSDK;

namespace MiraTro
{
    public partial class Augusta_Simple_Demo : Form
    {
        public Augusta_Simple_Demo()
        {
            // This must run before the callback is registered: the callback writes into tbOutput
            // and logOutput, and those controls are only created by this call.
            InitializeComponent();

            // Call this function to subscribe the device callback (MessageCallBack) that receives data from the device.
            IDT_Augusta.setCallback(this.MessageCallBack);
        }

        /// <summary>
        /// Central handler for every device event. Only the arguments that matter for the state are
        /// read: data for Sending, Receiving and CardAction, cardData for TransactionData, and
        /// emvCallback for EMVCallback. States without a case fall through the switch and print
        /// nothing. All output goes through the thread-marshalling helpers and never touches the
        /// controls directly.
        /// </summary>
        private void MessageCallBack(IDT_DEVICE_Types type, DeviceState state, byte[] data, IDTTransactionData cardData, EMV_Callback emvCallback, RETURN_CODE transactionResultCode)
        {
            switch (state)
            {
                case DeviceState.ToConnect:
                    {
                        // The connection-state cases only report the state. No reconnection and no
                        // further command is issued from here.
                        SetOutputText("Callback:ToConnect\n");
                        break;
                    }
                case DeviceState.DefaultDeviceTypeChange:
                    {

                        SetOutputText("Callback:DefaultDeviceTypeChange\n");
                        break;
                    }
                case DeviceState.Connected:
                    {
                        SetOutputText("Callback:Connected\n");
                        break;
                    }
                case DeviceState.Disconnected:
                    {
                        SetOutputText("Callback:Disconnected\n");
                        break;
                    }
                case DeviceState.ConnectionFailed:
                    {
                        SetOutputText("Callback:ConnectionFailed\n");
                        break;
                    }
                case DeviceState.TransactionData:
                    {
                        SetOutputText("Callback:TransactionData\n");

                        // A GO_ONLINE result is answered at once with emv_completeTransaction, and
                        // its card data is not displayed. Every other result is shown by
                        // displayCardData.
                        if (cardData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CODE_GO_ONLINE)
                        {
                            SetOutputText("Online request. Auto Complete EMV Transaction.\n");
                            //approve transaction via auto complete.
                            byte[] responseCode = { 0x30, 0x30 };
                            // The first argument is false and the three trailing arguments are
                            // null, so the fixed two-byte response code is the only data passed to
                            // the completion call.
                            RETURN_CODE rt = IDT_Augusta.SharedController.emv_completeTransaction(false, responseCode, null, null, null);

                        }
                        else
                        {
                            displayCardData(cardData);
                        }
                        break;
                    }
                // Raw bytes are hex-encoded and prefixed with a millisecond timestamp, such as
                // 14:05:09.123 followed by IN: and the hex. They go to logOutput, keeping traffic
                // apart from the messages in tbOutput.
                case DeviceState.Sending:
                    {
                        // display raw data going to device
                        SetOutputTextLog(GetTimestamp() + " IN: " + Common.getHexStringFromBytes(data));
                        break;
                    }
                case DeviceState.Receiving:
                    {
                        // Receiving traffic goes to the same log with the OUT: tag, so both
                        // directions interleave in the order the callbacks arrive.
                        SetOutputTextLog(GetTimestamp() + " OUT: " + Common.getHexStringFromBytes(data));
                        break;
                    }
                case DeviceState.Timeout:
                    {
                        // This is the command-level timeout; DeviceTimeout and SwipeTimeout are
                        // separate states reported further down.
                        SetOutputText("Command Timeout\n");
                        break;
                    }
                case DeviceState.CardAction:
                    {
                        //example of using CardActionFlags
                        if (data != null && data.Length > 0)
                        {
                            // Only the first byte carries flags. Each flag whose bits are all set
                            // adds its name, so several can appear together; for example, a byte
                            // with the INSERT and SWIPE bits prints "Card Action Request: INSERT
                            // SWIPE ". A null or empty data array prints nothing.
                            var cardActionFlags = (CARD_ACTION)data[0];
                            var sb = new System.Text.StringBuilder("Card Action Request: ");
                            if ((cardActionFlags & CARD_ACTION.INSERT) == CARD_ACTION.INSERT) sb.Append("INSERT ");
                            if ((cardActionFlags & CARD_ACTION.REINSERT) == CARD_ACTION.REINSERT) sb.Append("REINSERT ");
                            if ((cardActionFlags & CARD_ACTION.REMOVE) == CARD_ACTION.REMOVE) sb.Append("REMOVE ");
                            if ((cardActionFlags & CARD_ACTION.SWIPE) == CARD_ACTION.SWIPE) sb.Append("SWIPE ");
                            if ((cardActionFlags & CARD_ACTION.SWIPE_AGAIN) == CARD_ACTION.SWIPE_AGAIN) sb.Append("SWIPE_AGAIN ");
                            if ((cardActionFlags & CARD_ACTION.TAP) == CARD_ACTION.TAP) sb.Append("TAP ");
                            if ((cardActionFlags & CARD_ACTION.TAP_AGAIN) == CARD_ACTION.TAP_AGAIN) sb.Append("TAP_AGAIN ");
                            SetOutputText(sb.ToString() + "\n");

                        }
                        break;
                    }
                case DeviceState.SwipeMSRDecodingError:
                    {
                        SetOutputText("Callback:MSRDecodeError\n");
                        break;
                    }
                case DeviceState.SwipeTimeout:
                    {
                        SetOutputText("Callback:SwipeTimeout\n");
                        break;
                    }
                case DeviceState.TransactionCancelled:
                    {
                        SetOutputText("Callback:TransactionCancelled\n");
                        break;
                    }
                case DeviceState.DeviceTimeout:
                    {
                        SetOutputText("Callback:DeviceTimeout\n");
                        break;
                    }
                case DeviceState.TransactionFailed:
                    {
                        SetOutputText("Callback:TransactionFailed\n");
                        break;

                    }
                case DeviceState.EMVCallback:
                    {
                        SetOutputText("Callback:EMVCallback\n");
                        // Only LCD display requests get further handling. Any other EMV callback
                        // type produces just the EMVCallback line above.
                        if (emvCallback.callbackType == EMV_CALLBACK_TYPE.EMV_CALLBACK_LCD_DISPLAY_REQUEST) //EMV_CALLBACK_LCD_DISPLAY_REQUEST
                        {
                            //Here some use cases for LCD display requests:
                            if (emvCallback.lcd_displayMode == EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_CLEAR) //EMV_CALLBACK_LCD_DISPLAY_CLEAR
                            {
                                SetOutputText("LCD Callback:Clear LCD Screen\n");
                            }
                            else if (emvCallback.lcd_displayMode == EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MESSAGE) //EMV_CALLBACK_LCD_DISPLAY_MESSAGE
                            {
                                SetOutputText("LCD Callback:Display Message\n");
                            }
                            else
                            {
                                //EMV_CALLBACK_LCD_DISPLAY_MENU
                                //Something other than EMV_CALLBACK_LCD_DISPLAY_CLEAR or EMV_CALLBACK_LCD_DISPLAY_MESSAGE.
                                //This would be a request to the LCD to display a menu. (index 0, result 0=cancel, 1=select)
                                //We need to send back a menu selection via emv_callbackResponseLCD()
                                SetOutputText("LCD Callback:Menu Display Request.  Sending result 1\n");
                                // The received display mode is passed back unchanged with
                                // selection 0x01, so every menu request is answered without user
                                // input.
                                IDT_Augusta.SharedController.emv_callbackResponseLCD(emvCallback.lcd_displayMode, 0x01);
                            }
                        }

                        break;

                    }
            }
        }

        /// <summary>
        /// Builds one text block for a transaction event. PIN events print only the KSN and PIN
        /// block. For all other events each optional field is appended only when present (non-null,
        /// non-empty or with a length above zero), so absent fields leave no line, and the block is
        /// written with a single SetOutputText call at the end.
        /// </summary>
        private void displayCardData(IDTTransactionData cardData)
        {
            String stringToDisplay = "";

            if (cardData.Event == EVENT_TRANSACTION_DATA_Types.TRANSACTION_DATA_EVENT_PIN_DATA)
            {
                SetOutputText("PIN Data received:\r\n" +
                    "KSN: " + cardData.pin_KSN + "\r\n" +
                    "PINBLOCK: " + cardData.pin_pinblock + "\r\n");
            }
            else
            {
                if (cardData.Event == EVENT_TRANSACTION_DATA_Types.TRANSACTION_DATA_EVENT_MSR_DATA)
                {
                    // MSR raw bytes are printed as uppercase hex with two digits per byte; for
                    // example, {0x0A, 0xFF} gives 0AFF. This text is written immediately, ahead of
                    // the rest of the block, and the same text also goes to the debug output.
                    SetOutputText("Data received: (Length [" + cardData.msr_rawData.Length.ToString() + "])\n" +
                        string.Join("", cardData.msr_rawData.Select(b => b.ToString("X2")).ToArray()) + "\r\n");
                    System.Diagnostics.Debug.WriteLine("Data received: (Length [" + cardData.msr_rawData.Length.ToString() + "])\n" +
                        string.Join("", cardData.msr_rawData.Select(b => b.ToString("X2")).ToArray()));
                }

                if (cardData.device_RSN != null && cardData.device_RSN.Length > 0)
                    stringToDisplay += "Serial Number: " + cardData.device_RSN + "\r\n";

                // Clear track text is gated on the length fields, but encrypted data, hashes and
                // the KSN are gated only on null. An empty non-null array therefore still adds its
                // label, followed by no hex.
                if (cardData.msr_track1Length > 0)
                    stringToDisplay += "Track 1: " + cardData.msr_track1 + "\r\n";

                if (cardData.msr_encTrack1 != null)
                    stringToDisplay += "Track 1 Encrypted: " + Common.getHexStringFromBytes(cardData.msr_encTrack1) + "\r\n";

                if (cardData.msr_hashTrack1 != null)
                    stringToDisplay += "Track 1 Hash: " + Common.getHexStringFromBytes(cardData.msr_hashTrack1) + "\r\n";

                if (cardData.msr_track2Length > 0)
                    stringToDisplay += "Track 2: " + cardData.msr_track2 + "\r\n";

                if (cardData.msr_encTrack2 != null)
                    stringToDisplay += "Track 2 Encrypted: " + Common.getHexStringFromBytes(cardData.msr_encTrack2) + "\r\n";

                if (cardData.msr_hashTrack2 != null)
                    stringToDisplay += "Track 2 Hash: " + Common.getHexStringFromBytes(cardData.msr_hashTrack2) + "\r\n";

                if (cardData.msr_track3Length > 0)
                    stringToDisplay += "Track 3: " + cardData.msr_track3 + "\r\n";

                if (cardData.msr_encTrack3 != null)
                    stringToDisplay += "Track 3 Encrypted: " + Common.getHexStringFromBytes(cardData.msr_encTrack3) + "\r\n";

                if (cardData.msr_hashTrack3 != null)
                    stringToDisplay += "Track 3 Hash: " + Common.getHexStringFromBytes(cardData.msr_hashTrack3) + "\r\n";

                if (cardData.msr_KSN != null)
                    stringToDisplay += "KSN: " + Common.getHexStringFromBytes(cardData.msr_KSN) + "\r\n";

                if (cardData.emv_clearingRecord != null)
                {
                    // The clearing record is parsed inline with the same call that tlvToValues
                    // uses. The raw hex is printed first, then one key: value line per tag, then
                    // two blank lines.
                    if (cardData.emv_clearingRecord.Length > 0)
                    {
                        //this is TLV data.  We will pasrs but you can also grab the bytes and send to your processor.
                        stringToDisplay += "\r\nCTLS Clearing Record: \r\n";
                        stringToDisplay += Common.getHexStringFromBytes(cardData.emv_clearingRecord) + "\r\n";
                        Dictionary<String, String> tags = Common.processTLVUnencrypted(cardData.emv_clearingRecord, false);
                        foreach (KeyValuePair<string, string> kvp in tags)
                        {
                            stringToDisplay += kvp.Key + ": " + kvp.Value + "\r\n";
                        }
                        stringToDisplay += "\r\n\r\n";
                    }
                }

                // The unencrypted, encrypted and masked tag groups share one layout: a separator,
                // a heading, the raw hex, the parsed tags from tlvToValues, and a closing
                // separator.
                if (cardData.emv_unencryptedTags != null)
                {
                    if (cardData.emv_unencryptedTags.Length > 0)
                    {
                        //this is TLV data.  We will pasrs but you can also grab the bytes and send to your processor.
                        stringToDisplay += "\r\n======================== \r\n";
                        stringToDisplay += "\r\nUnencrypted Tags: \r\n";
                        stringToDisplay += Common.getHexStringFromBytes(cardData.emv_unencryptedTags) + "\r\n\r\n";
                        stringToDisplay += tlvToValues(cardData.emv_unencryptedTags);
                        stringToDisplay += "\r\n======================== \r\n";
                    }
                }

                if (cardData.emv_encryptedTags != null)
                {
                    if (cardData.emv_encryptedTags.Length > 0)
                    {
                        stringToDisplay += "\r\n======================== \r\n";
                        stringToDisplay += "\r\nEncrypted Tags: \r\n";
                        stringToDisplay += Common.getHexStringFromBytes(cardData.emv_encryptedTags) + "\r\n\r\n";
                        stringToDisplay += tlvToValues(cardData.emv_encryptedTags);
                        stringToDisplay += "\r\n======================== \r\n";
                    }
                }

                if (cardData.emv_maskedTags != null)
                {
                    if (cardData.emv_maskedTags.Length > 0)
                    {
                        stringToDisplay += "\r\n======================== \r\n";
                        stringToDisplay += "\r\nMasked Tags: \r\n";
                        stringToDisplay += Common.getHexStringFromBytes(cardData.emv_maskedTags) + "\r\n\r\n";
                        stringToDisplay += tlvToValues(cardData.emv_maskedTags);
                        stringToDisplay += "\r\n======================== \r\n";
                    }
                }


                // The advise and reversal flags each add a fixed line when set and nothing
                // otherwise.
                if (cardData.emv_hasAdvise) stringToDisplay += "CARD RESPONSE HAS ADVISE\r\n";
                if (cardData.emv_hasReversal) stringToDisplay += "CARD RESPONSE HAS REFERSAL\r\n";



                // iccPresent and isCTLS are tri-state: 1 prints TRUE, 2 prints FALSE, and any
                // other value, such as 0, adds no line.
                if (cardData.iccPresent == 1) stringToDisplay += "ICC Present: TRUE\r\n";
                if (cardData.iccPresent == 2) stringToDisplay += "ICC Present: FALSE\r\n";

                if (cardData.isCTLS == 1) stringToDisplay += "CTLS Capture: TRUE\r\n";
                if (cardData.isCTLS == 2) stringToDisplay += "CTLS Capture: FALSE\r\n";

                if (cardData.msr_extendedField != null && cardData.msr_extendedField.Length > 0)
                    stringToDisplay += "Extended Field Bytes: " + Common.getHexStringFromBytes(cardData.msr_extendedField) + "\r\n";

                if (cardData.captureEncryptType == CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_TDES) stringToDisplay += "Encryption Type: TDES\r\n";
                if (cardData.captureEncryptType == CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_AES) stringToDisplay += "Encryption Type: AES\r\n";
                if (cardData.captureEncryptType == CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_NONE) stringToDisplay += "Encryption Type: NONE\r\n";

                // The key variant is reported only for encrypted captures. With encryption NONE,
                // or with a variant other than data or PIN, no key line appears.
                if (cardData.captureEncryptType != CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_NONE)
                {
                    if (cardData.msr_keyVariantType == KEY_VARIANT_TYPE.KEY_VARIANT_DATA) stringToDisplay += "Key Type: Data Variant\r\n";
                    else if (cardData.msr_keyVariantType == KEY_VARIANT_TYPE.KEY_VARIANT_PIN) stringToDisplay += "Key Type: PIN Variant\r\n";
                }

                if (cardData.mac != null)
                    stringToDisplay += "MAC: " + Common.getHexStringFromBytes(cardData.mac) + "\r\n";

                if (cardData.macKSN != null)
                    stringToDisplay += "MAC KSN: " + Common.getHexStringFromBytes(cardData.macKSN) + "\r\n";

                // This section runs only for EMV result events; MSR and other events skip it.
                if (cardData.Event == EVENT_TRANSACTION_DATA_Types.TRANSACTION_DATA_EVENT_EMV_RESULTS)
                {
                    // For non-contactless captures with encryption on, a second encryption line is
                    // added. It names TDES for TDES and AES for any other non-NONE type.
                    if (cardData.isCTLS != 1 && cardData.captureEncryptType != CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_NONE)
                        stringToDisplay += "Capture Encrypt Type: " + (cardData.captureEncryptType == CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_TDES ? "TDES" : "AES") + "\r\n";

                    // Each named result code adds its own name. The error and terminate-style
                    // codes, and any unknown value, fall into empty cases and add nothing.
                    switch (cardData.emv_resultCode)
                    {
                        case EMV_RESULT_CODE.EMV_RESULT_CODE_APPROVED:
                            stringToDisplay += "EMV RESULT: EMV_RESULT_CODE_APPROVED\r\n";
                            break;
                        case EMV_RESULT_CODE.EMV_RESULT_CODE_APPROVED_OFFLINE:
                            stringToDisplay += "EMV RESULT: EMV_RESULT_CODE_APPROVED_OFFLINE\r\n";
                            break;
                        case EMV_RESULT_CODE.EMV_RESULT_CODE_DECLINED_OFFLINE:
                            stringToDisplay += "EMV RESULT: EMV_RESULT_CODE_DECLINED_OFFLINE\r\n";
                            break;
                        case EMV_RESULT_CODE.EMV_RESULT_CODE_DECLINED:
                            stringToDisplay += "EMV RESULT: EMV_RESULT_CODE_DECLINED\r\n";
                            break;
                        case EMV_RESULT_CODE.EMV_RESULT_CODE_GO_ONLINE:
                            stringToDisplay += "EMV RESULT: EMV_RESULT_CODE_GO_ONLINE\r\n";
                            break;
                        case EMV_RESULT_CODE.EMV_RESULT_CODE_CALL_YOUR_BANK:
                            stringToDisplay += "EMV RESULT: EMV_RESULT_CODE_CALL_YOUR_BANK\r\n";
                            break;
                        case EMV_RESULT_CODE.EMV_RESULT_CODE_NOT_ACCEPTED:
                            stringToDisplay += "EMV RESULT: EMV_RESULT_CODE_NOT_ACCEPTED\r\n";
                            break;
                        case EMV_RESULT_CODE.EMV_RESULT_CODE_FALLBACK_TO_MSR:
                            stringToDisplay += "EMV RESULT: EMV_RESULT_CODE_FALLBACK_TO_MSR\r\n";
                            break;
                        case EMV_RESULT_CODE.EMV_RESULT_CODE_TIMEOUT:
                            stringToDisplay += "EMV RESULT: EMV_RESULT_CODE_TIMEOUT\r\n";
                            break;
                        case EMV_RESULT_CODE.EMV_RESULT_CODE_AUTHENTICATE_TRANSACTION:
                            stringToDisplay += "EMV RESULT: EMV_RESULT_CODE_AUTHENTICATE_TRANSACTION\r\n";
                            break;
                        case EMV_RESULT_CODE.EMV_RESULT_CODE_SWIPE_NON_ICC:
                            stringToDisplay += "EMV RESULT: EMV_RESULT_CODE_SWIPE_NON_ICC\r\n";
                            break;
                        case EMV_RESULT_CODE.EMV_RESULT_CODE_CTLS_TWO_CARDS:
                            stringToDisplay += "EMV RESULT: EMV_RESULT_CODE_CTLS_TWO_CARDS\r\n";
                            break;
                        case EMV_RESULT_CODE.EMV_RESULT_CODE_CTLS_TERMINATE:
                            stringToDisplay += "EMV RESULT: EMV_RESULT_CODE_CTLS_TERMINATE\r\n";
                            break;
                        case EMV_RESULT_CODE.EMV_RESULT_CODE_CTLS_TERMINATE_TRY_ANOTHER:
                            stringToDisplay += "EMV RESULT: EMV_RESULT_CODE_CTLS_TERMINATE_TRY_ANOTHER\r\n";
                            break;
                        case EMV_RESULT_CODE.EMV_RESULT_CODE_ERROR_START_OVER:
                            break;
                        case EMV_RESULT_CODE.EMV_RESULT_CODE_ERROR_TERMINATE:
                            break;
                        case EMV_RESULT_CODE.EMV_RESULT_CODE_ERROR_NO_RETRY:
                            break;
                        case EMV_RESULT_CODE.EMV_RESULT_CODE_ERROR_TERMINATE_RESPONSE_TIMEOUT:
                            break;
                        case EMV_RESULT_CODE.EMV_RESULT_CODE_ERROR_TERMINATE_SEND_TIMEOUT:
                            break;
                        case EMV_RESULT_CODE.EMV_RESULT_CODE_ERROR_TERMINATE_UNEXPECTED_RESPONSE:
                            break;
                        case EMV_RESULT_CODE.EMV_RESULT_CODE_ERROR_COMMUNICATIONS_FAIL:
                            break;
                        case EMV_RESULT_CODE.EMV_RESULT_CODE_CTLS_REMOVE_EXTERNAL_READER_TRY_ANOTHER:
                            break;
                        case EMV_RESULT_CODE.EMV_RESULT_CODE_CTLS_TERMINATE_READ_OTHER_INTERFACE:
                            break;
                        default:
                            break;
                    }
                }
                // The whole block is written in one call, even when empty. SetOutputText still
                // appends a line break, so an event with no fields shows up as a blank line.
                SetOutputText(stringToDisplay);
            }

        }

        /// <summary>
        /// Helper function.  Processes unencypted TLV and displays tag values.  
        /// </summary>
        /// <param name="tlv">TLV bytes</param>
        /// <returns>Human readble string of parsed TLV</returns>
        private string tlvToValues(byte[] tlv)
        {
            // Each parsed tag becomes a "key: value" line, in the dictionary's enumeration order.
            // A TLV that yields no tags returns an empty string.
            string result = "";
            Dictionary<String, String> tags = Common.processTLVUnencrypted(tlv, false);
            foreach (KeyValuePair<string, string> kvp in tags)
            {
                result += kvp.Key + ": " + kvp.Value + "\r\n";
            }
            return result;
        }

        /// <summary>
        /// Matches the signature of both output helpers, so each can wrap itself in this delegate
        /// and pass it to the form's Invoke.
        /// </summary>
        private delegate void SetTextCallback(string text);

        /// <summary>
        /// Appends to tbOutput from any thread. On a foreign thread it re-invokes itself through
        /// the form, and Invoke blocks the caller until the UI thread has done the append. A CRLF
        /// is always added, so text that already ends in a newline gets an extra line break.
        /// Exceptions from the append are swallowed.
        /// </summary>
        private void SetOutputText(string text)
        {
            // InvokeRequired required compares the thread ID of the
            // calling thread to the thread ID of the creating thread.
            // If these threads are different, it returns true.
            if (tbOutput.InvokeRequired)
            {
                SetTextCallback d = new SetTextCallback(SetOutputText);
                // On the UI thread this same method runs again; InvokeRequired is now false, so
                // the else branch performs the append.
                this.Invoke(d, new object[] { text });
            }
            else
            {
                try
                {
                    tbOutput.AppendText(text + "\r\n");
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Uses the same marshalling as SetOutputText, but for logOutput. Here an exception during
        /// the append is written to the debug output instead of being dropped.
        /// </summary>
        private void SetOutputTextLog(string text)
        {
            // InvokeRequired required compares the thread ID of the
            // calling thread to the thread ID of the creating thread.
            // If these threads are different, it returns true.
            if (logOutput.InvokeRequired)
            {
                SetTextCallback d = new SetTextCallback(SetOutputTextLog);
                this.Invoke(d, new object[] { text });
            }
            else
            {
                try
                {
                    logOutput.AppendText(text + "\r\n");
                }
                catch (Exception e)
                {
                    System.Diagnostics.Debug.WriteLine("Exception: " + e);
                }
            }
        }

        /// <summary>
        /// Local time in 24-hour form with milliseconds, e.g. 14:05:09.123. It is static, so it
        /// needs no form instance.
        /// </summary>
        public static string GetTimestamp()
        {
            return DateTime.Now.ToString("HH:mm:ss.fff");

        }

        /// <summary>
        /// Click handlers run on the UI thread, so they append to tbOutput directly rather than
        /// going through SetOutputText. The SDK fills power through the ref argument, and its bytes
        /// are printed as uppercase hex only on success.
        /// </summary>
        private void btnPowerOnICC_Click(object sender, EventArgs e)
        {
            byte[] power = null;
            RETURN_CODE rt = IDT_Augusta.SharedController.icc_powerOnICC(ref power);
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                tbOutput.AppendText("ATR:" + string.Join("", power.Select(b => b.ToString("X2")).ToArray()) + "\r\n");
                tbOutput.AppendText("ICC Powered On successfully" + "\r\n");
            }
            else
            {
                // Failure codes are cast to UInt16 and printed in hex without padding, so a value
                // of 10 prints 0xA. The SDK's description from errorCode.getErrorString follows.
                // Every handler below reports failures in this same format.
                tbOutput.AppendText("ICC Powered On failed Error Code: 0x" + string.Format("{0:X}", (UInt16)rt) + ": " + errorCode.getErrorString(rt) + "\r\n");
            }
        }

        private void btnPowerOffICC_Click(object sender, EventArgs e)
        {
            RETURN_CODE rt = IDT_Augusta.SharedController.icc_powerOffICC();

            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                tbOutput.AppendText("ICC Powered Off successfully" + "\r\n");
                System.Diagnostics.Debug.WriteLine("ICC powered Off successfully");
            }
            else
            {
                tbOutput.AppendText("ICC Powered Off failed Error Code: 0x" + string.Format("{0:X}", (UInt16)rt) + ": " + errorCode.getErrorString(rt) + "\r\n");
                System.Diagnostics.Debug.WriteLine("ICC powered Off failed Error Code: 0x" + string.Format("{0:X}", (UInt16)rt));
            }
        }

        private void btnFirmwareVersion_Click(object sender, EventArgs e)
        {
            string version = "";
            // version starts empty and is filled through the ref argument. It is printed only when
            // the call succeeds.
            RETURN_CODE rt = IDT_Augusta.SharedController.device_getFirmwareVersion(ref version);
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                tbOutput.AppendText("Firmware Ver: " + version + "\r\n");
            }
            else
            {
                tbOutput.AppendText("Get Firmware Fail Error Code: 0x" + string.Format("{0:X}", (UInt16)rt) + ": " + errorCode.getErrorString(rt) + "\r\n");
            }
        }

        private void btnICCStatus_Click(object sender, EventArgs e)
        {
            byte status = 0;
            RETURN_CODE rt = IDT_Augusta.SharedController.icc_getICCReaderStatus(ref status);
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                // Bit 0 of status is the power state and bit 1 is whether a card is seated. For
                // example, 0x03 gives [ICC Powered] [Card Seated] and 0x02 gives [ICC Power Not
                // Ready] [Card Seated]. Higher bits are ignored.
                byte iccPowerStatus = (byte)(status & 0x01);
                byte iccCardStatus = (byte)((status & 0x02) >> 1);
                tbOutput.AppendText("ICC Reader Status : " + (iccPowerStatus == 1 ? "[ICC Powered] " : "[ICC Power Not Ready] ") + (iccCardStatus == 1 ? "[Card Seated]" : "[Card Not Seated]") + "\r\n");
            }
            else
            {
                tbOutput.AppendText("Get ICC Reader Status Failed Error Code: 0x" + string.Format("{0:X}", (UInt16)rt) + ": " + errorCode.getErrorString(rt) + "\r\n");
            }
        }

        private void btnStartEMVTransaction_Click(object sender, EventArgs e)
        {
            // Starts a transaction with fixed arguments. Success here only means the command was
            // accepted; card results, prompts and the online completion are handled in
            // MessageCallBack, not here.
            RETURN_CODE rt = IDT_Augusta.SharedController.emv_startTransaction(1.00, 0.00, 0x02, 0x00, 30, null, false);

            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                tbOutput.AppendText("Start EMV Successful" + "\r\n");
            }
            else
            {
                tbOutput.AppendText("Start EMV failed Error Code: 0x" + string.Format("{0:X}", (UInt16)rt) + ": " + errorCode.getErrorString(rt) + "\r\n");
            }
        }

        private void btnCancelEMVTransaction_Click(object sender, EventArgs e)
        {
            // Reports only the cancel command's own result. A TransactionCancelled event, if the
            // device sends one, is printed separately by MessageCallBack.
            RETURN_CODE rt = IDT_Augusta.SharedController.emv_cancelTransaction();

            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                tbOutput.AppendText("Cancel Transaction Successful" + "\r\n");
                System.Diagnostics.Debug.WriteLine("Cancel Transaction Successful");
            }
            else
            {
                tbOutput.AppendText("Cancel Transaction failed Error Code: 0x" + string.Format("{0:X}", (UInt16)rt) + ": " + errorCode.getErrorString(rt) + "\r\n");
                System.Diagnostics.Debug.WriteLine("Cancel Transaction failed Error Code: 0x" + string.Format("{0:X}", (UInt16)rt));
            }
        }

        private void btnSetTerminalData_Click(object sender, EventArgs e)
        {
            // A fixed hex string is converted to bytes and sent as a single TLV block of terminal
            // settings. Get Terminal Data reads the stored block back as hex.
            byte[] terminalData = Common.getByteArray("5F3601029F1A0208409F3501219F33036028C89F4005F000F0A0019F1E085465726D696E616C9F150212349F160F3030303030303030303030303030309F1C0838373635343332319F4E2231204578616D706C65205374726565742C2053616D706C6520436974792C20555341DF260101DF1008656E667265737A68DF110100DF270100DFEE150101DFEE160100DFEE170105DFEF4B03120000DFEE180180DFEE1E08D0DC20D0C41E1400DFEE1F0180DFEE1B083030303135313030DFEE20013CDFEE21010ADFEE2203323C3C");
            RETURN_CODE rt = IDT_Augusta.SharedController.emv_setTerminalData(terminalData);

            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                tbOutput.AppendText("Set Terminal Successful:  \r\n");
            }
            else
            {
                tbOutput.AppendText("Save Terminal failed Error Code: 0x" + string.Format("{0:X}", (UInt16)rt) + ": " + errorCode.getErrorString(rt) + "\r\n");
            }

        }

        private void btnGetTerminalData_Click(object sender, EventArgs e)
        {
            byte[] terminalData = null;
            RETURN_CODE rt = IDT_Augusta.SharedController.emv_retrieveTerminalData(ref terminalData);

            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                tbOutput.AppendText("Retrieve Terminal Successful- TLV:   \r\n" + Common.getHexStringFromBytes(terminalData) + "\r\n");
            }
            else
            {
                tbOutput.AppendText("Retrieve Terminal failed Error Code: 0x" + string.Format("{0:X}", (UInt16)rt) + ": " + errorCode.getErrorString(rt) + "\r\n");
            }
        }

        private void btnSetVisaAid_Click(object sender, EventArgs e)
        {
            RETURN_CODE rt;

            // btnGetVisaAid_Click uses the same AID bytes, so that button reads back the entry
            // written here. AidTLV carries the settings stored under that AID.
            byte[] aid = Common.getByteArray("a0000000031010");
            byte[] AidTLV = Common.getByteArray("9f01065649534130305f5701005f2a0208409f090200965f3601029f1b0400003a98df25039f3704df28039f0802dfee150101df13050000000000df14050000000000df15050000000000df180100df170400002710df190100");
            rt = IDT_Augusta.SharedController.emv_setApplicationData(aid, AidTLV);

            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                tbOutput.AppendText("Default AID Successful" + "\r\n");
            }
            else
            {
                tbOutput.AppendText("Default AID failed Error Code: 0x" + string.Format("{0:X}", (UInt16)rt) + ": " + errorCode.getErrorString(rt) + "\r\n");

            }

        }

        private void btnGetVisaAid_Click(object sender, EventArgs e)
        {
            byte[] aidData = null;
            // Reads the entry stored under the AID that btnSetVisaAid_Click writes. aidData is
            // filled through the ref argument and printed as hex only on success.
            RETURN_CODE rt = IDT_Augusta.SharedController.emv_retrieveApplicationData(Common.getByteArray("a0000000031010"), ref aidData);

            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                tbOutput.AppendText("Retrieve AID Successful- TLV:   \r\n" + Common.getHexStringFromBytes(aidData) + "  \r\n");
            }
            else
            {
                tbOutput.AppendText("Retrieve AID failed Error Code: 0x" + string.Format("{0:X}", (UInt16)rt) + ": " + errorCode.getErrorString(rt) + "\r\n");
                System.Diagnostics.Debug.WriteLine("Retrieve AID failed Error Code: 0x" + string.Format("{0:X}", (UInt16)rt));
            }
        }

        private void btnSetVisaCAPKs_Click(object sender, EventArgs e)
        {
            // Seven fixed key records are loaded, one call each, every record converted from a hex
            // string to bytes. rt is overwritten by each call, so the message below reports the
            // result of the last call.
            byte[] capk = Common.getByteArray("a000000003500101b769775668cacb5d22a647d1d993141edab7237b000100018000d11197590057b84196c2f4d11a8f3c05408f422a35d702f90106ea5b019bb28ae607aa9cdebcd0d81a38d48c7ebb0062d287369ec0c42124246ac30d80cd602ab7238d51084ded4698162c59d25eac1e66255b4db2352526ef0982c3b8ad3d1cce85b01db5788e75e09f44be7361366def9d1e1317b05e5d0ff5290f88a0db47");
            RETURN_CODE rt = IDT_Augusta.SharedController.emv_setCAPK(capk);

            capk = Common.getByteArray("a000000003510101b9d248075a3f23b522fe45573e04374dc4995d71000000039000db5fa29d1fda8c1634b04dccff148abee63c772035c79851d3512107586e02a917f7c7e885e7c4a7d529710a145334ce67dc412cb1597b77aa2543b98d19cf2cb80c522bdbea0f1b113fa2c86216c8c610a2d58f29cf3355ceb1bd3ef410d1edd1f7ae0f16897979de28c6ef293e0a19282bd1d793f1331523fc71a228800468c01a3653d14c6b4851a5c029478e757f");
            rt = IDT_Augusta.SharedController.emv_setCAPK(capk);

            capk = Common.getByteArray("a000000003530101ac213a2e0d2c0ca35ad0201323536d58097e4e5700000003f800bcd83721be52cccc4b6457321f22a7dc769f54eb8025913be804d9eabbfa19b3d7c5d3ca658d768caf57067eec83c7e6e9f81d0586703ed9dddadd20675d63424980b10eb364e81eb37db40ed100344c928886ff4ccc37203ee6106d5b59d1ac102e2cd2d7ac17f4d96c398e5fd993ecb4ffdf79b17547ff9fa2aa8eefd6cbda124cbb17a0f8528146387135e226b005a474b9062ff264d2ff8efa36814aa2950065b1b04c0a1ae9b2f69d4a4aa979d6ce95fee9485ed0a03aee9bd953e81cfd1ef6e814dfd3c2ce37aefa38c1f9877371e91d6a5eb59fdedf75d3325fa3ca66cdfba0e57146cc789818ff06be5fcc50abd362ae4b80996d");
            rt = IDT_Augusta.SharedController.emv_setCAPK(capk);

            capk = Common.getByteArray("a0000000039601017616e9ac8be014af88ca11a8fb17967b7394030e000000038000b74586d19a207be6627c5b0aafbc44a2ecf5a2942d3a26ce19c4ffaeee920521868922e893e7838225a3947a2614796fb2c0628ce8c11e3825a56d3b1bbaef783a5c6a81f36f8625395126fa983c5216d3166d48acde8a431212ff763a7f79d9edb7fed76b485de45beb829a3d4730848a366d3324c3027032ff8d16a1e44d8d");
            rt = IDT_Augusta.SharedController.emv_setCAPK(capk);

            capk = Common.getByteArray("a000000003570101251a5f5de61cf28b5c6e2b5807c0644a01d46ff5000100016000942b7f2ba5ea307312b63df77c5243618acc2002bd7ecb74d821fe7bdc78bf28f49f74190ad9b23b9713b140ffec1fb429d93f56bdc7ade4ac075d75532c1e590b21874c7952f29b8c0f0c1ce3aeedc8da25343123e71dcf86c6998e15f756e3");
            rt = IDT_Augusta.SharedController.emv_setCAPK(capk);

            capk = Common.getByteArray("a000000003580101753ed0aa23e4cd5abd69eae7904b684a34a57c2200010001c80099552c4a1ecd68a0260157fc4151b5992837445d3fc57365ca5692c87be358cdcdf2c92fb6837522842a48eb11cdffe2fd91770c7221e4af6207c2de4004c7dee1b6276dc62d52a87d2cd01fbf2dc4065db52824d2a2167a06d19e6a0f781071cdb2dd314cb94441d8dc0e936317b77bf06f5177f6c5aba3a3bc6aa30209c97260b7a1ad3a192c9b8cd1d153570afcc87c3cd681d13e997fe33b3963a0a1c79772acf991033e1b8397ad0341500e48a24770bc4cbe19d2ccf419504fdbf0389bc2f2fdcd4d44e61f");
            rt = IDT_Augusta.SharedController.emv_setCAPK(capk);

            capk = Common.getByteArray("a00000000354010106960618791a86d387301edd4a3baf2d34fef1b400010001f800c6ddc0b7645f7f16286ab7e4116655f56dd0c944766040dc68664dd973bd3bfd4c525bcbb95272b6b3ad9ba8860303ad08d9e8cc344a4070f4cfb9eeaf29c8a3460850c264cda39bbe3a7e7d08a69c31b5c8dd9f94ddbc9265758c0e7399adcf4362caee458d414c52b498274881b196dacca7273f687f2a65faeb809d4b2ac1d3d1efb4f6490322318bd296d153b307a3283ab4e5be6ebd910359a8565eb9c4360d24baaca3dbfe393f3d6c830d603c6fc1e83409dfcd80d3a33ba243813bbb4ceaf9cbab6b74b00116f72ab278a88a011d70071e06cab140646438d986d48281624b85b3b2ebb9a6ab3bf2178fcc3011e7caf24897ae7d");
            rt = IDT_Augusta.SharedController.emv_setCAPK(capk);

            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                tbOutput.AppendText("Load Visa CAPK Successful:  \r\n");
            }
            else
            {
                tbOutput.AppendText("Load Visa CAPK failed Error Code: 0x" + string.Format("{0:X}", (UInt16)rt) + ": " + errorCode.getErrorString(rt) + "\r\n");
            }

        }

        private void btnListCAPKs_Click(object sender, EventArgs e)
        {
            byte[] capkList = null;
            // capkList is filled through the ref argument and read as consecutive 6-byte entries,
            // each printed as its own hex line. For example, 12 bytes print two lines, and an
            // empty list prints just the success line.
            RETURN_CODE rt = IDT_Augusta.SharedController.emv_retrieveCAPKList(ref capkList);

            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                tbOutput.AppendText("List CAPK Successful  \r\n");
                if (capkList.Length > 0)
                {
                    for (int i = 0; i < capkList.Length; i += 6)
                    {
                        // Each entry is copied into a 6-byte array so it prints on a line of its
                        // own. The loop expects the list length to be a multiple of 6.
                        byte[] entry = { capkList[i], capkList[i + 1], capkList[i + 2], capkList[i + 3], capkList[i + 4], capkList[i + 5] };
                        tbOutput.AppendText(Common.getHexStringFromBytes(entry) + " \r\n");
                    }
                }
            }
            else
            {
                tbOutput.AppendText("List CAPK failed Error Code: 0x" + string.Format("{0:X}", (UInt16)rt) + ": " + errorCode.getErrorString(rt) + "\r\n");
            }

        }

        private void btnStartSwipe_Click(object sender, EventArgs e)
        {
            // Arms the magnetic stripe reader with an argument of 60. Swipe data is then handled
            // by MessageCallBack's TransactionData case and shown by displayCardData.
            RETURN_CODE rt = IDT_Augusta.SharedController.msr_startMSRSwipe(60);

            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                tbOutput.AppendText("MSR Turned On successfully; Ready to swipe" + "\r\n");
                // On success tbOutput becomes editable and takes focus. Only this handler changes
                // its ReadOnly setting after the designer first sets it.
                tbOutput.ReadOnly = false;
                tbOutput.Focus();
            }
            else
            {
                tbOutput.AppendText("MSR Turned On failed Error Code: 0x" + string.Format("{0:X}", (UInt16)rt) + ": " + errorCode.getErrorString(rt) + "\r\n");
            }
        }

        private void btnCancelSwipe_Click(object sender, EventArgs e)
        {
            // Turns the swipe off. It leaves tbOutput's ReadOnly state as btnStartSwipe_Click set
            // it.
            RETURN_CODE rt = IDT_Augusta.SharedController.msr_cancelMSRSwipe();

            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                tbOutput.AppendText("MSR Turned Off successfully" + "\r\n");
                System.Diagnostics.Debug.WriteLine("MSR Turned Off successfully");
            }
            else
            {
                tbOutput.AppendText("MSR Turned Off failed Error Code: 0x" + string.Format("{0:X}", (UInt16)rt) + ": " + errorCode.getErrorString(rt) + "\r\n");
                System.Diagnostics.Debug.WriteLine("MSR Turned Off failed Error Code: 0x" + string.Format("{0:X}", (UInt16)rt));
            }

        }

    }
}
