/*
 * Wraps EMV kernel configuration and transaction commands as static methods. Each builds a command
 * from a hex string with Common.getByteArray, sends it through IDTechComm.sendCommand and maps the
 * reply to a RETURN_CODE plus any ref output. Replies are checked in one of two ways: by a status
 * byte at offset 6, or by an IDG-style layout whose offset shift locates the status passed to
 * Common.getIDGError. emv_startTransaction and emv_activateTransaction store _forceOnline,
 * _timeout and _ledStatus on IDT_Device, and emv_authenticateTransaction and
 * emv_completeTransaction read them later. The callback-response methods answer prompts during a
 * running transaction by injecting a command or by writing it between pauseEMVListen and
 * resumeEMVListen.
 */
namespace Augusta_emv
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using IDTechSDK;

    /// <summary>
    /// Holds only static members, so the class keeps no per-instance state; the static timestamp
    /// below is written by the transaction methods.
    /// </summary>
    internal class IDTech_emv
    {
        private static int tempCounter;
        /// <summary>
        /// Set to DateTime.Now (local time) each time a start, activate, authenticate or complete
        /// command gets a successful transport result, before the reply's status byte is examined.
        /// </summary>
        private static DateTime emvStart;
        public static string DLL_Version()
        {
            // GetExecutingAssembly resolves to the assembly containing this class, so the string
            // describes this library rather than the calling application.
            string productName = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName;
            string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            return string.Format("{0} Version {1}", productName, version);
        }

        /// <summary>
        /// Reads the terminal ID stored in the reader. On success the reply carries a length byte
        /// at offset 17 followed by the ID bytes, which are decoded as UTF-8 into response; on any
        /// error return, response is left as the caller passed it.
        /// </summary>
        public static RETURN_CODE emv_getTerminalID(ref string response)
        {
            byte[] receiveBuffer = new byte[0];
            // The command is given as hex text and converted by Common.getByteArray; the length
            // check below rejects a conversion that yields fewer than the four bytes this command
            // has.
            byte[] buffer = Common.getByteArray("DF918400");
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            // Byte 6 of the reply is the status, and a nonzero value means the reader rejected the
            // command. For a short reply of 8 to 10 bytes whose byte 11 is 2, a device error code
            // is built with byte 13 as the high byte and byte 15 as the low byte; for example,
            // 0x01 and 0x05 give RETURN_CODE 0x0105. Any other failure shape becomes
            // RETURN_CODE_DEVICE_RESPONSE_INVALID.
            if ((receiveBuffer[6] != 0) || (receiveBuffer.Length < 7))
            {
                if ((receiveBuffer.Length == 8) || (receiveBuffer.Length == 9) || (receiveBuffer.Length == 10))
                {
                    if (receiveBuffer[11] == 2)
                    {
                        return (RETURN_CODE)((receiveBuffer[13] << 8) + receiveBuffer[15]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID;
            }
            // Example: if byte 17 is 8, bytes 18 through 25 are copied and decoded, giving an
            // eight-character ID, the same length emv_setTerminalID requires.
            buffer = new byte[receiveBuffer[17]];
            Array.Copy(receiveBuffer, 18, buffer, 0, buffer.Length);
            response = Encoding.UTF8.GetString(buffer);
            return rt;
        }

        /// <summary>
        /// Asks the reader for the EMV kernel check value and returns it as a hex string built from
        /// a fixed slice of the reply.
        /// </summary>
        public static RETURN_CODE emv_getEMVKernelCheckValue(ref string response)
        {
            byte[] receiveBuffer = new byte[20];
            byte[] buffer = null;
            buffer = Common.getByteArray("9F1E0151");
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            // Same status decoding as emv_getTerminalID: a nonzero byte 6 fails, and short replies
            // may carry a two-byte device code.
            if ((receiveBuffer[6] != 0) || (receiveBuffer.Length < 7))
            {
                if ((receiveBuffer.Length == 8) || (receiveBuffer.Length == 9) || (receiveBuffer.Length == 10))
                {
                    if (receiveBuffer[11] == 2)
                    {
                        return (RETURN_CODE) ((receiveBuffer[13] << 8) + receiveBuffer[15]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID;
            }
            // The payload is Length - 27 bytes starting at offset 25 (num plus 12), so the two
            // final bytes of the reply are left out. For example, a 40-byte reply gives 13 bytes,
            // offsets 25 to 37, which become 26 hex characters.
            int num = 13;
            byte[] dst = new byte[(receiveBuffer.Length - 14) - num];
            for (int i = 0; i < dst.Length; i++)
            {
                dst[i] = receiveBuffer[(i + num) + 12];
            }
            response = Common.getHexStringFromBytes(dst);
            return rt;
        }

        /// <summary>
        /// Same request pattern and reply slice as emv_getEMVKernelCheckValue with a different
        /// fixed command, returning the configuration check value as hex.
        /// </summary>
        public static RETURN_CODE emv_getEMVConfigurationCheckValue(ref string response)
        {
            byte[] receiveBuffer = new byte[20];
            byte[] buffer = null;
            buffer = Common.getByteArray("9F1E0A9F1A59F7D9");
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if ((receiveBuffer[6] != 0) || (receiveBuffer.Length < 7))
            {
                if ((receiveBuffer.Length == 8) || (receiveBuffer.Length == 9) || (receiveBuffer.Length == 10))
                {
                    if (receiveBuffer[11] == 2)
                    {
                        return (RETURN_CODE) ((receiveBuffer[13] << 8) + receiveBuffer[15]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID;
            }
            // Same slice as for the kernel check value: offsets 25 through Length - 3, converted
            // to hex.
            int num = 13;
            byte[] dst = new byte[(receiveBuffer.Length - 14) - num];
            for (int i = 0; i < dst.Length; i++)
            {
                dst[i] = receiveBuffer[(i + num) + 12];
            }
            response = Common.getHexStringFromBytes(dst);
            return rt;
        }

        /// <summary>
        /// Returns the kernel version as ASCII text taken from the reply after the standard status
        /// check.
        /// </summary>
        public static RETURN_CODE emv_getEMVKernelVersion(ref string response)
        {
            byte[] receiveBuffer = new byte[0x1c];
            byte[] buffer = null;
            buffer = Common.getByteArray("9F5E0100");
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if ((receiveBuffer[6] != 0) || (receiveBuffer.Length < 7))
            {
                if ((receiveBuffer.Length == 8) || (receiveBuffer.Length == 9) || (receiveBuffer.Length == 10))
                {
                    if (receiveBuffer[11] == 2)
                    {
                        return (RETURN_CODE) ((receiveBuffer[13] << 8) + receiveBuffer[15]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID;
            }
            // Takes Length - 13 bytes starting at offset 12, running through the second-to-last
            // byte. A 30-byte reply yields 17 bytes, offsets 12 to 28, decoded with
            // Encoding.ASCII, so any byte above 0x7F becomes '?'.
            byte[] dst = new byte[receiveBuffer.Length - 13];
            for (int i = 0; i < dst.Length; i++)
            {
                dst[i] = receiveBuffer[i + 12];
            }
            response = Encoding.ASCII.GetString(dst);
            return rt;
        }

        private static RETURN_CODE ctls_removeApplicationData(byte[] AID)
        {
            if (AID == null)
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            if (AID.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            byte[] receiveBuffer = new byte[40];
            byte[] buffer = new byte[0x30];
            if (buffer.Length < 0x10)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if ((receiveBuffer.Length == 0x30) && (receiveBuffer[0x2c] == 0))
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            int num = 0x18;
            if (receiveBuffer.Length > 0x1c)
            {
                if ((receiveBuffer[0x1c] == 0x11) || (receiveBuffer[0x20] == 9))
                {
                    num = 40;
                }
            }
            if (((receiveBuffer != null) && (receiveBuffer.Length > 0x2c)) && (receiveBuffer[0x38 + num] != 0))
            {
                return Common.getIDGError(receiveBuffer[0x2c], receiveBuffer[0x2c + num]);
            }
            return rt;
        }

        /// <summary>
        /// Deletes the application data for one AID. A null argument returns
        /// RETURN_CODE_NOT_SUPPORTED and an empty one returns RETURN_CODE_PARSE_ERROR, a convention
        /// repeated by many array-taking methods below.
        /// </summary>
        public static RETURN_CODE emv_removeApplicationData(byte[] AID)
        {
            if (AID == null)
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            if (AID.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            byte[] receiveBuffer = new byte[40];
            byte[] buffer = new byte[0x30];
            // The command is the prefix, the AID length as two hex digits, a ':' and the AID in
            // hex; a 7-byte AID gives "DF907707:" followed by 14 hex characters. The 48-byte array
            // assigned just above is replaced here.
            buffer = Common.getByteArray("DF9077" + AID.Length.ToString("X2") + ":" + Common.getHexStringFromBytes(AID));
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            // Only the status byte is checked; this method reads no data from a successful reply.
            if (receiveBuffer[6] != 0)
            {
                if ((receiveBuffer.Length == 8) || (receiveBuffer.Length == 9) || (receiveBuffer.Length == 10))
                {
                    if (receiveBuffer[11] == 2)
                    {
                        return (RETURN_CODE) ((receiveBuffer[13] << 8) + receiveBuffer[15]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID;
            }
            return rt;
        }

        /// <summary>
        /// Removes one CA public key identified by a 12-byte descriptor; any other length returns
        /// RETURN_CODE_INVALID_PARAMETER before anything is sent.
        /// </summary>
        public static RETURN_CODE emv_removeCAPKIDG(byte[] capk)
        {
            if (capk == null)
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            if (capk.Length != 12)
            {
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;
            }
            byte[] receiveBuffer = new byte[40];
            // The 0C in the prefix is 12, the byte count of capk validated above, so the length
            // field always matches the data that follows it.
            byte[] buffer = Common.getByteArray("DF917E0C" + Common.getHexStringFromBytes(capk));
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            // IDG-style reply check: a 12-byte reply with byte 11 equal to 0 is reported as
            // RETURN_CODE_NOT_SUPPORTED.
            if ((receiveBuffer.Length == 12) && (receiveBuffer[11] == 0))
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            // The offset shift num starts at 6 and becomes 10 when byte 7 is 0x11 or byte 8 is 9.
            // The status byte then sits at 14 + num (20 or 24), and a nonzero status is turned
            // into a code by Common.getIDGError from byte 11 and byte 11 + num (17 or 21).
            int num = 6;
            if (receiveBuffer.Length > 7)
            {
                if ((receiveBuffer[7] == 0x11) || (receiveBuffer[8] == 9))
                {
                    num = 10;
                }
            }
            if (((receiveBuffer != null) && (receiveBuffer.Length > 11)) && (receiveBuffer[14 + num] != 0))
            {
                return Common.getIDGError(receiveBuffer[11], receiveBuffer[11 + num]);
            }
            return rt;
        }

        /// <summary>
        /// Unlike emv_removeCAPKIDG, the descriptor length is not validated: only null and empty
        /// are rejected, and the reply is judged by its status byte alone.
        /// </summary>
        public static RETURN_CODE emv_removeCAPK(byte[] capk)
        {
            if (capk == null)
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            if (capk.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            byte[] receiveBuffer = new byte[40];
            byte[] buffer = null;
            buffer = Common.getByteArray("DF917F00" + Common.getHexStringFromBytes(capk));
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (receiveBuffer[6] != 0)
            {
                if ((receiveBuffer.Length == 8) || (receiveBuffer.Length == 9) || (receiveBuffer.Length == 10))
                {
                    if (receiveBuffer[11] == 2)
                    {
                        return (RETURN_CODE) ((receiveBuffer[13] << 8) + receiveBuffer[15]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID;
            }
            return rt;
        }

        /// <summary>
        /// Removes the revocation entries passed in crlList, sent after the prefix as their byte
        /// count in two hex digits, a ':' and the data; only the status byte of the reply is
        /// checked.
        /// </summary>
        public static RETURN_CODE emv_removeCRL(byte[] crlList)
        {
            if (crlList == null)
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            if (crlList.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            byte[] receiveBuffer = new byte[40];
            byte[] buffer = new byte[0x30];
            buffer = Common.getByteArray("DF9078" + crlList.Length.ToString("X2") + ":" + Common.getHexStringFromBytes(crlList));
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (receiveBuffer[6] != 0)
            {
                if ((receiveBuffer.Length == 8) || (receiveBuffer.Length == 9) || (receiveBuffer.Length == 10))
                {
                    if (receiveBuffer[11] == 2)
                    {
                        return (RETURN_CODE) ((receiveBuffer[13] << 8) + receiveBuffer[15]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID;
            }
            return rt;
        }

        /// <summary>
        /// Clears every revocation entry with a fixed command; it takes no argument and reads no
        /// reply data.
        /// </summary>
        public static RETURN_CODE emv_removeAllCRL()
        {
            byte[] receiveBuffer = new byte[40];
            byte[] buffer = new byte[0x30];
            buffer = Common.getByteArray("DF907B00");
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (receiveBuffer[6] != 0)
            {
                if ((receiveBuffer.Length == 8) || (receiveBuffer.Length == 9) || (receiveBuffer.Length == 10))
                {
                    if (receiveBuffer[11] == 2)
                    {
                        return (RETURN_CODE) ((receiveBuffer[13] << 8) + receiveBuffer[15]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID;
            }
            return rt;
        }

        /// <summary>
        /// Deletes the transaction amount log with a fixed command and judges the reply with the
        /// IDG-style checks used by emv_removeCAPKIDG (shift 6 or 10, status at 14 + shift).
        /// </summary>
        public static RETURN_CODE emv_removeTransactionAmountLog()
        {
            byte[] receiveBuffer = new byte[40];
            byte[] buffer = Common.getByteArray("DF8A1900");
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if ((receiveBuffer.Length == 12) && (receiveBuffer[11] == 0))
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            int num = 6;
            if (receiveBuffer.Length > 7)
            {
                if ((receiveBuffer[7] == 0x11) || (receiveBuffer[8] == 9))
                {
                    num = 10;
                }
            }
            if (((receiveBuffer != null) && (receiveBuffer.Length > 11)) && (receiveBuffer[14 + num] != 0))
            {
                return Common.getIDGError(receiveBuffer[11], receiveBuffer[11 + num]);
            }
            return rt;
        }

        /// <summary>
        /// Removes the terminal data set with a fixed four-byte command and checks only the status
        /// byte.
        /// </summary>
        public static RETURN_CODE emv_removeTerminalData()
        {
            byte[] receiveBuffer = new byte[40];
            byte[] buffer = new byte[0x30];
            buffer = Common.getByteArray("DF8104E3");
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (receiveBuffer[6] != 0)
            {
                if ((receiveBuffer.Length == 8) || (receiveBuffer.Length == 9) || (receiveBuffer.Length == 10))
                {
                    if (receiveBuffer[11] == 2)
                    {
                        return (RETURN_CODE) ((receiveBuffer[13] << 8) + receiveBuffer[15]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID;
            }
            return rt;
        }

        private static RETURN_CODE emv_removeAllCAPKIDG()
        {
            byte[] outputBuffer = new byte[] { 0x91 };
            byte[] receiveBuffer = new byte[0x30];
            if (receiveBuffer.Length < 0x10)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(outputBuffer, ref outputBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if ((outputBuffer.Length == 12) && (outputBuffer[11] == 0))
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            int num = 6;
            if (outputBuffer.Length > 7)
            {
                if ((outputBuffer[7] == 0x11) || (outputBuffer[8] == 9))
                {
                    num = 10;
                }
            }
            if (((outputBuffer != null) && (outputBuffer.Length > 11)) && (outputBuffer[14 + num] != 0))
            {
                return Common.getIDGError(outputBuffer[11], outputBuffer[11 + num]);
            }
            return rt;
        }

        /// <summary>
        /// Removes all CA public keys. The command is three bytes, which is why the guard below
        /// compares against 3 rather than 4.
        /// </summary>
        public static RETURN_CODE emv_removeAllCAPK()
        {
            byte[] receiveBuffer = new byte[40];
            byte[] buffer = new byte[0x30];
            buffer = Common.getByteArray("DF9180");
            if (buffer.Length < 3)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (receiveBuffer[6] != 0)
            {
                if ((receiveBuffer.Length == 8) || (receiveBuffer.Length == 9) || (receiveBuffer.Length == 10))
                {
                    if (receiveBuffer[11] == 2)
                    {
                        return (RETURN_CODE) ((receiveBuffer[13] << 8) + receiveBuffer[15]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID;
            }
            return rt;
        }

        /// <summary>
        /// Removes all application data sets using the three-byte command pattern and the
        /// status-byte check.
        /// </summary>
        public static RETURN_CODE emv_removeAllApplicationData()
        {
            byte[] receiveBuffer = new byte[40];
            byte[] buffer = new byte[0x30];
            buffer = Common.getByteArray("DF9173");
            if (buffer.Length < 3)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (receiveBuffer[6] != 0)
            {
                if ((receiveBuffer.Length == 8) || (receiveBuffer.Length == 9) || (receiveBuffer.Length == 10))
                {
                    if (receiveBuffer[11] == 2)
                    {
                        return (RETURN_CODE) ((receiveBuffer[13] << 8) + receiveBuffer[15]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID;
            }
            return rt;
        }

        private static RETURN_CODE emv_retrieveAIDListIDG(ref byte[][] response)
        {
            byte[] receiveBuffer = new byte[0x30];
            byte[] buffer = new byte[0x30];
            if (buffer.Length < 0x10)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false, 3000, "");
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (receiveBuffer.Length == 0x30)
            {
                if (receiveBuffer[0x2c] == 0)
                {
                    return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
                }
            }
            int num = 0x18;
            if (receiveBuffer.Length > 0x1c)
            {
                if ((receiveBuffer[0x1c] == 0x11) || (receiveBuffer[0x20] == 9))
                {
                    num = 40;
                }
            }
            if (((receiveBuffer != null) && (receiveBuffer.Length > 0x2c)) && (receiveBuffer[0x38 + num] != 0))
            {
                return Common.getIDGError(receiveBuffer[0x2c], receiveBuffer[0x2c + num]);
            }
            byte[] payload = new byte[receiveBuffer.Length - (0x3c + num)];
            Array.Copy(receiveBuffer, 0x40 + num, payload, 0x44, payload.Length);
            Dictionary<string, Dictionary<string, string>>[] groups = Common.processTLVByFFE4(payload);
            if (groups.Count() <= 0)
            {
                return rt;
            }
            response = new byte[groups.Count()][];
            int index = 0;
            foreach (Dictionary<string, Dictionary<string, string>> dictionary in groups)
            {
                Dictionary<string, string> dictionary2 = null;
                if (dictionary.TryGetValue("E1", out dictionary2))
                {
                    string str = null;
                    if (dictionary2.TryGetValue("DF62", out str))
                    {
                        if (str == null)
                        {
                            str = "";
                        }
                        if (Convert.ToInt32(str, 0x10) == 0)
                        {
                            string str2 = null;
                            if (dictionary2.TryGetValue("DF01", out str2))
                            {
                                dictionary2.TryGetValue("4F", out str);
                                byte[] entry = Common.getByteArray("010101" + str + ":" + str2);
                                entry[3] = (byte)(str2.Length / 2);
                                response[index++] = entry;
                            }
                        }
                    }
                }
            }
            byte[][] trimmed = new byte[index][];
            for (int i = 0; i < index; i++)
            {
                trimmed[i] = response[i];
            }
            response = new byte[index][];
            for (int j = 0; j < index; j++)
            {
                response[j] = trimmed[j];
            }
            return rt;
        }

        /// <summary>
        /// Lists the AIDs configured in the reader as a jagged array, one byte array per AID.
        /// </summary>
        public static RETURN_CODE emv_retrieveAIDList(ref byte[][] response)
        {
            byte[] receiveBuffer = new byte[0x30];
            byte[] buffer = new byte[0x30];
            buffer = Common.getByteArray("DF9174");
            if (buffer.Length < 3)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if ((receiveBuffer[6] != 0) || (receiveBuffer.Length < 7))
            {
                if ((receiveBuffer.Length == 8) || (receiveBuffer.Length == 9) || (receiveBuffer.Length == 10))
                {
                    if (receiveBuffer[11] == 2)
                    {
                        return (RETURN_CODE) ((receiveBuffer[13] << 8) + receiveBuffer[15]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID;
            }
            // Layout after the status check: byte 14 holds the entry count, then from offset 15
            // each entry is a length byte followed by that many data bytes. For example, a count
            // of 2 with byte 15 = 5 gives a first entry at offsets 16 to 20, with the next length
            // byte at offset 21.
            response = new byte[receiveBuffer[14]][];
            int num = 15;
            for (int i = 0; i < response.Length; i++)
            {
                response[i] = new byte[receiveBuffer[num]];
                num += 1;
                for (int j = 0; j < response[i].Length; j++)
                {
                    // If an entry would read past the end of the reply, the method returns
                    // RETURN_CODE_DEVICE_RESPONSE_INVALID. response has already been replaced by
                    // then, so the caller sees a partly filled current entry and null for the
                    // entries after it.
                    if (num < receiveBuffer.Length)
                    {
                        response[i][j] = receiveBuffer[num++];
                        continue;
                    }
                    return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID;
                }
            }
            return rt;
        }

        /// <summary>
        /// Fetches the values of the requested tags from the last transaction and parses them into
        /// an IDTTransactionData. The tag list is sent as its byte count in two hex digits, a ':'
        /// and the tag bytes in hex.
        /// </summary>
        public static RETURN_CODE emv_retrieveTransactionResult(byte[] tags, ref IDTTransactionData tlv)
        {
            if (tags == null)
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            if (tags.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            byte[] receiveBuffer = new byte[40];
            byte[] outputBuffer = new byte[0x30];
            outputBuffer = Common.getByteArray("DF916B" + tags.Length.ToString("X2") + ":" + Common.getHexStringFromBytes(tags));
            if (outputBuffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(outputBuffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            byte[] tlvData = null;
            if ((receiveBuffer[6] != 0) || (receiveBuffer.Length < 7))
            {
                if ((receiveBuffer.Length == 8) || (receiveBuffer.Length == 9) || (receiveBuffer.Length == 10))
                {
                    if (receiveBuffer[11] == 2)
                    {
                        return (RETURN_CODE) ((receiveBuffer[13] << 8) + receiveBuffer[15]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID;
            }
            // The TLV payload starts at offset 27 (14 + 13) and runs to the end of the reply, so a
            // 60-byte reply gives 33 bytes.
            int length = 13;
            tlvData = new byte[(receiveBuffer.Length - 14) - length];
            Array.Copy(receiveBuffer, 14 + length, tlvData, 0, tlvData.Length);
            // tlv is replaced with a new IDTTransactionData before parsing, so any object the
            // caller passed in is not filled.
            tlv = new IDTTransactionData(null);
            if (tlvData == null)
            {
                return rt;
            }
            // When IDT_Device.allowEncrypt is set, every fourth byte starting at index 0 is
            // inverted by XOR with 0xFF before parsing (0x12 becomes 0xED); the other bytes are
            // untouched.
            if (IDT_Device.allowEncrypt)
            {
                for (int i = 0; i < tlvData.Length; i += 4)
                {
                    tlvData[i] = (byte)(tlvData[i] ^ 0xff);
                }
            }
            // Common.processTLVStream fills tlv from the payload, and the two Array.Clear calls
            // after it zero the raw reply and payload arrays once parsing is done.
            Common.processTLVStream(tlvData, ref tlv, true);
            Array.Clear(receiveBuffer, 0, receiveBuffer.Length);
            Array.Clear(tlvData, 0, tlvData.Length);
            return rt;
        }

        /// <summary>
        /// Stores an application data set: name identifies it and tlv carries its tags. Both arrays
        /// are rejected when null or empty, and tlv must also parse into at least one tag through
        /// Common.processTLVUnencrypted.
        /// </summary>
        public static RETURN_CODE emv_setApplicationData(byte[] name, byte[] tlv)
        {
            if ((name == null) || (tlv == null))
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            if ((name.Length == 0) || (tlv.Length == 0))
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            byte[] receiveBuffer = new byte[40];
            byte[] buffer = new byte[0x30];
            Dictionary<string, string> strs = Common.processTLVUnencrypted(tlv, true);
            if (strs == null)
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            if (strs.Count == 0)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            // Fields are the name length in unpadded hex, a ':', the name in hex, the parsed tag
            // count in unpadded hex, a ':' and the raw tlv in hex. For example, a 7-byte name with
            // 3 tags gives "DF91707:", then 14 hex characters, then "3:" and the TLV hex.
            buffer = Common.getByteArray("DF9170" + name.Length.ToString("X") + ":" + Common.getHexStringFromBytes(name) + strs.Count.ToString("X") + ":" + Common.getHexStringFromBytes(tlv));
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            // Uses the sendCommand overload that takes 3000 and an empty string, unlike most
            // commands here, which use the three-argument form.
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false, 3000, "");
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (receiveBuffer[6] != 0)
            {
                if ((receiveBuffer.Length == 8) || (receiveBuffer.Length == 9) || (receiveBuffer.Length == 10))
                {
                    if (receiveBuffer[11] == 2)
                    {
                        return (RETURN_CODE) ((receiveBuffer[13] << 8) + receiveBuffer[15]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID;
            }
            return rt;
        }

        /// <summary>
        /// Writes the terminal ID, which must be exactly eight characters: null gives
        /// RETURN_CODE_NOT_SUPPORTED and any other length gives RETURN_CODE_INVALID_PARAMETER.
        /// </summary>
        public static RETURN_CODE emv_setTerminalID(string terminalID)
        {
            if (terminalID == null)
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            if (terminalID.Length != 8)
            {
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;
            }
            byte[] receiveBuffer = new byte[40];
            // The ID is encoded with Encoding.ASCII, which turns each character outside ASCII into
            // '?', so the payload is always eight bytes and matches the 08 in the prefix.
            // emv_getTerminalID reads it back as UTF-8.
            byte[] buffer = Common.getByteArray("DF918508" + Common.getHexStringFromBytes(Encoding.ASCII.GetBytes(terminalID)));
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (receiveBuffer[6] != 0)
            {
                if ((receiveBuffer.Length == 8) || (receiveBuffer.Length == 9) || (receiveBuffer.Length == 10))
                {
                    if (receiveBuffer[11] == 2)
                    {
                        return (RETURN_CODE) ((receiveBuffer[13] << 8) + receiveBuffer[15]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID;
            }
            return rt;
        }

        /// <summary>
        /// Reads the terminal major configuration number from byte 14 of the reply and subtracts
        /// one, so a reply byte of 3 yields 2; no range check is applied to the result.
        /// </summary>
        public static RETURN_CODE emv_getTerminalMajorConfiguration(ref int configuration)
        {
            byte[] receiveBuffer = new byte[0x1c];
            byte[] buffer = null;
            buffer = Common.getByteArray("DF9182");
            if (buffer.Length < 3)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if ((receiveBuffer[6] != 0) || (receiveBuffer.Length < 7))
            {
                if ((receiveBuffer.Length == 8) || (receiveBuffer.Length == 9) || (receiveBuffer.Length == 10))
                {
                    if (receiveBuffer[11] == 2)
                    {
                        return (RETURN_CODE) ((receiveBuffer[13] << 8) + receiveBuffer[15]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID;
            }
            configuration = receiveBuffer[14] - 1;
            return rt;
        }

        /// <summary>
        /// Sets the terminal major configuration; only 0, 1 and 2 are accepted, and anything else
        /// returns RETURN_CODE_INVALID_PARAMETER.
        /// </summary>
        public static RETURN_CODE emv_setTerminalMajorConfiguration(int configuration)
        {
            if ((configuration < 0) || (configuration > 2))
            {
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;
            }
            byte[] receiveBuffer = new byte[] { (byte) configuration };
            byte[] buffer = new byte[0x30];
            // The value is appended as decimal text, which for the accepted range 0 to 2 is the
            // same single digit as hex.
            buffer = Common.getByteArray("DF9183" + configuration.ToString());
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (receiveBuffer[6] != 0)
            {
                if ((receiveBuffer.Length == 8) || (receiveBuffer.Length == 9) || (receiveBuffer.Length == 10))
                {
                    if (receiveBuffer[11] == 2)
                    {
                        return (RETURN_CODE) ((receiveBuffer[13] << 8) + receiveBuffer[15]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID;
            }
            return rt;
        }

        private static RETURN_CODE emv_removeAllCRLIDG()
        {
            byte[] receiveBuffer = new byte[40];
            byte[] buffer = new byte[0x30];
            if (buffer.Length < 0x10)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (receiveBuffer.Length == 0x30)
            {
                if (receiveBuffer[0x2c] == 0)
                {
                    return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
                }
            }
            int num = 0x18;
            if (receiveBuffer.Length > 0x1c)
            {
                if ((receiveBuffer[0x1c] == 0x11) || (receiveBuffer[0x20] == 9))
                {
                    num = 40;
                }
            }
            if (((receiveBuffer != null) && (receiveBuffer.Length > 0x2c)) && (receiveBuffer[0x38 + num] != 0))
            {
                return Common.getIDGError(receiveBuffer[0x2c], receiveBuffer[0x2c + num]);
            }
            return rt;
        }

        private static RETURN_CODE emv_removeCRLIDG(byte[] crl)
        {
            if (crl == null)
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            if ((crl.Length != 10) && (crl.Length != 6))
            {
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;
            }
            byte[] receiveBuffer = new byte[40];
            byte[] buffer = new byte[0x30];
            if (buffer.Length < 0x10)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if ((receiveBuffer.Length == 0x30) && (receiveBuffer[0x2c] == 0))
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            int num = 0x18;
            if (receiveBuffer.Length > 0x1c)
            {
                if ((receiveBuffer[0x1c] == 0x11) || (receiveBuffer[0x20] == 9))
                {
                    num = 40;
                }
            }
            if (((receiveBuffer != null) && (receiveBuffer.Length > 0x2c)) && (receiveBuffer[0x38 + num] != 0))
            {
                return Common.getIDGError(receiveBuffer[0x2c], receiveBuffer[0x2c + num]);
            }
            return rt;
        }

        /// <summary>
        /// Adds an exception-list entry, which must be exactly 10 bytes to match the 0A length byte
        /// in the command prefix; the reply goes through the IDG-style checks.
        /// </summary>
        public static RETURN_CODE emv_setException(byte[] exception)
        {
            if (exception == null)
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            if (exception.Length != 10)
            {
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;
            }
            byte[] receiveBuffer = new byte[40];
            byte[] buffer = Common.getByteArray("DF907C0A" + Common.getHexStringFromBytes(exception));
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if ((receiveBuffer.Length == 12) && (receiveBuffer[11] == 0))
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            int num = 6;
            if (receiveBuffer.Length > 7)
            {
                if ((receiveBuffer[7] == 0x11) || (receiveBuffer[8] == 9))
                {
                    num = 10;
                }
            }
            if (((receiveBuffer != null) && (receiveBuffer.Length > 11)) && (receiveBuffer[14 + num] != 0))
            {
                return Common.getIDGError(receiveBuffer[11], receiveBuffer[11 + num]);
            }
            return rt;
        }

        /// <summary>
        /// Removes one exception-list entry, with the same 10-byte rule and reply handling as
        /// emv_setException but a different command.
        /// </summary>
        public static RETURN_CODE emv_removeException(byte[] exception)
        {
            if (exception == null)
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            if (exception.Length != 10)
            {
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;
            }
            byte[] receiveBuffer = new byte[40];
            byte[] buffer = Common.getByteArray("DF907D0A" + Common.getHexStringFromBytes(exception));
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if ((receiveBuffer.Length == 12) && (receiveBuffer[11] == 0))
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            int num = 6;
            if (receiveBuffer.Length > 7)
            {
                if ((receiveBuffer[7] == 0x11) || (receiveBuffer[8] == 9))
                {
                    num = 10;
                }
            }
            if (((receiveBuffer != null) && (receiveBuffer.Length > 11)) && (receiveBuffer[14 + num] != 0))
            {
                return Common.getIDGError(receiveBuffer[11], receiveBuffer[11 + num]);
            }
            return rt;
        }

        /// <summary>
        /// Clears the whole exception list with a fixed command and the IDG-style reply checks.
        /// </summary>
        public static RETURN_CODE emv_removeAllExceptions()
        {
            byte[] receiveBuffer = new byte[40];
            byte[] buffer = Common.getByteArray("DF907E00");
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if ((receiveBuffer.Length == 12) && (receiveBuffer[11] == 0))
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            int num = 6;
            if (receiveBuffer.Length > 7)
            {
                if ((receiveBuffer[7] == 0x11) || (receiveBuffer[8] == 9))
                {
                    num = 10;
                }
            }
            if (((receiveBuffer != null) && (receiveBuffer.Length > 11)) && (receiveBuffer[14 + num] != 0))
            {
                return Common.getIDGError(receiveBuffer[11], receiveBuffer[11 + num]);
            }
            return rt;
        }

        private static RETURN_CODE emv_setCRLIDG(byte[] crl)
        {
            if (crl == null)
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            if (crl.Length != 10)
            {
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;
            }
            byte[] receiveBuffer = new byte[40];
            byte[] buffer = new byte[0x30];
            if (buffer.Length < 0x10)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if ((receiveBuffer.Length == 0x30) && (receiveBuffer[0x2c] == 0))
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            int num = 0x18;
            if (receiveBuffer.Length > 0x1c)
            {
                if ((receiveBuffer[0x1c] == 0x11) || (receiveBuffer[0x20] == 9))
                {
                    num = 40;
                }
            }
            if (((receiveBuffer != null) && (receiveBuffer.Length > 0x2c)) && (receiveBuffer[0x38 + num] != 0))
            {
                return Common.getIDGError(receiveBuffer[0x2c], receiveBuffer[0x2c + num]);
            }
            return rt;
        }

        /// <summary>
        /// Returns the exception list bytes. The reply is read from outputBuffer, which is passed
        /// both as the command and as the ref result.
        /// </summary>
        public static RETURN_CODE emv_retrieveExceptionList(ref byte[] list)
        {
            byte[] outputBuffer = new byte[] { 0x98 };
            byte[] receiveBuffer = new byte[0x30];
            if (receiveBuffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(outputBuffer, ref outputBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if ((outputBuffer.Length == 12) && (outputBuffer[11] == 0))
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            int num = 6;
            if (outputBuffer.Length > 7)
            {
                if ((outputBuffer[7] == 0x11) || (outputBuffer[8] == 9))
                {
                    num = 10;
                }
            }
            if (((outputBuffer != null) && (outputBuffer.Length > 11)) && (outputBuffer[14 + num] != 0))
            {
                return Common.getIDGError(outputBuffer[11], outputBuffer[11 + num]);
            }
            // Beyond the shared IDG-style checks, a nonzero byte 12 is also treated as an error,
            // built by Common.getIDGError from bytes 13 and 14.
            if (outputBuffer[12] != 0)
            {
                return Common.getIDGError(outputBuffer[13], outputBuffer[14]);
            }
            // list is set only when the reply is longer than 15 + num, and the data then runs from
            // that offset to the end; with num 6, a 30-byte reply gives 9 bytes from offset 21.
            // Otherwise list keeps whatever the caller passed.
            if (outputBuffer.Length > (15 + num))
            {
                list = new byte[(outputBuffer.Length - 15) - num];
                Array.Copy(outputBuffer, 15 + num, list, 0, list.Length);
            }
            return rt;
        }

        private static RETURN_CODE emv_retrieveCRLListIDG(ref byte[] record)
        {
            byte[] outputBuffer = new byte[] { 0x97 };
            byte[] receiveBuffer = new byte[0x30];
            if (receiveBuffer.Length < 0x10)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(outputBuffer, ref outputBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if ((outputBuffer.Length == 12) && (outputBuffer[11] == 0))
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            int num = 6;
            if (outputBuffer.Length > 7)
            {
                if ((outputBuffer[7] == 0x11) || (outputBuffer[8] == 9))
                {
                    num = 10;
                }
            }
            if (((outputBuffer != null) && (outputBuffer.Length > 11)) && (outputBuffer[14 + num] != 0))
            {
                return Common.getIDGError(outputBuffer[11], outputBuffer[11 + num]);
            }
            if (outputBuffer.Length > (15 + num))
            {
                record = new byte[(outputBuffer.Length - 15) - num];
                Array.Copy(outputBuffer, 15 + num, record, 0, record.Length);
            }
            return rt;
        }

        /// <summary>
        /// Reads one transaction log record together with a count of records still remaining; the
        /// reply comes back in outputBuffer, which is also the command passed in.
        /// </summary>
        public static RETURN_CODE emv_getTransactionLogRecord(ref byte[] record, ref int remaining)
        {
            byte[] outputBuffer = new byte[] { 0xdf, 0x8a, 0x18 };
            byte[] receiveBuffer = new byte[0x30];
            if (receiveBuffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(outputBuffer, ref outputBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if ((outputBuffer.Length == 12) && (outputBuffer[11] == 0))
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            int num = 6;
            if (outputBuffer.Length > 7)
            {
                if ((outputBuffer[7] == 0x11) || (outputBuffer[8] == 9))
                {
                    num = 10;
                }
            }
            if (((outputBuffer != null) && (outputBuffer.Length > 11)) && (outputBuffer[14 + num] != 0))
            {
                return Common.getIDGError(outputBuffer[11], outputBuffer[11 + num]);
            }
            // remaining is reset to 0 only after every error check has passed, so on an error
            // return the caller's value is kept.
            remaining = 0;
            if (outputBuffer.Length > (15 + num))
            {
                record = new byte[(outputBuffer.Length - 15) - num];
                Array.Copy(outputBuffer, 15 + num, record, 0, record.Length);
                // remaining is the four bytes at 15 + num through 18 + num read big-endian; with
                // num 6, bytes 00 00 01 02 at offsets 21 to 24 give 258. These same four bytes are
                // also the first four bytes of record.
                remaining = ((outputBuffer[18 + num] + (outputBuffer[17 + num] * 0x100)) + (outputBuffer[16 + num] * 0x10000)) + (outputBuffer[15 + num] * 0x1000000);
            }
            return rt;
        }

        /// <summary>
        /// Returns the revocation list status bytes. After the IDG-style checks, status gets every
        /// byte from offset 15 + num to the end, for example 4 bytes for a 25-byte reply with num
        /// 6.
        /// </summary>
        public static RETURN_CODE emv_getCRLStatus(ref byte[] status)
        {
            byte[] receiveBuffer = new byte[0x30];
            byte[] buffer = Common.getByteArray("DF907A00");
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if ((receiveBuffer.Length == 12) && (receiveBuffer[11] == 0))
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            int num = 6;
            if (receiveBuffer.Length > 7)
            {
                if ((receiveBuffer[7] == 0x11) || (receiveBuffer[8] == 9))
                {
                    num = 10;
                }
            }
            if (((receiveBuffer != null) && (receiveBuffer.Length > 11)) && (receiveBuffer[14 + num] != 0))
            {
                return Common.getIDGError(receiveBuffer[11], receiveBuffer[11 + num]);
            }
            status = new byte[(receiveBuffer.Length - 15) - num];
            Array.Copy(receiveBuffer, 15 + num, status, 0, status.Length);
            return rt;
        }

        /// <summary>
        /// Same checks and slice as emv_getCRLStatus, but for the transaction log status command.
        /// </summary>
        public static RETURN_CODE emv_getTransactionLogStatus(ref byte[] status)
        {
            byte[] receiveBuffer = new byte[0x30];
            byte[] buffer = Common.getByteArray("DF8A1A00");
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if ((receiveBuffer.Length == 12) && (receiveBuffer[11] == 0))
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            int num = 6;
            if (receiveBuffer.Length > 7)
            {
                if ((receiveBuffer[7] == 0x11) || (receiveBuffer[8] == 9))
                {
                    num = 10;
                }
            }
            if (((receiveBuffer != null) && (receiveBuffer.Length > 11)) && (receiveBuffer[14 + num] != 0))
            {
                return Common.getIDGError(receiveBuffer[11], receiveBuffer[11 + num]);
            }
            status = new byte[(receiveBuffer.Length - 15) - num];
            Array.Copy(receiveBuffer, 15 + num, status, 0, status.Length);
            return rt;
        }

        /// <summary>
        /// Same checks and slice as emv_getCRLStatus, applied to the exemption log status command.
        /// </summary>
        public static RETURN_CODE emv_getExemptionLogStatus(ref byte[] status)
        {
            byte[] receiveBuffer = new byte[0x30];
            byte[] buffer = Common.getByteArray("DF8A1B00");
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if ((receiveBuffer.Length == 12) && (receiveBuffer[11] == 0))
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            int num = 6;
            if (receiveBuffer.Length > 7)
            {
                if ((receiveBuffer[7] == 0x11) || (receiveBuffer[8] == 9))
                {
                    num = 10;
                }
            }
            if (((receiveBuffer != null) && (receiveBuffer.Length > 11)) && (receiveBuffer[14 + num] != 0))
            {
                return Common.getIDGError(receiveBuffer[11], receiveBuffer[11 + num]);
            }
            status = new byte[(receiveBuffer.Length - 15) - num];
            Array.Copy(receiveBuffer, 15 + num, status, 0, status.Length);
            return rt;
        }

        /// <summary>
        /// Clears the transaction log; only the status byte is checked.
        /// </summary>
        public static RETURN_CODE emv_clearTransactionLog()
        {
            byte[] receiveBuffer = new byte[40];
            byte[] buffer = Common.getByteArray("DF8A1C00");
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (receiveBuffer[6] != 0)
            {
                if ((receiveBuffer.Length == 8) || (receiveBuffer.Length == 9) || (receiveBuffer.Length == 10))
                {
                    if (receiveBuffer[11] == 2)
                    {
                        return (RETURN_CODE) ((receiveBuffer[13] << 8) + receiveBuffer[15]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID;
            }
            return rt;
        }

        /// <summary>
        /// Replaces the terminal data with the given TLV. The tags are first parsed by
        /// Common.processTLVUnencrypted so their count can be sent; a null result is reported as
        /// RETURN_CODE_NOT_SUPPORTED and zero tags as RETURN_CODE_PARSE_ERROR.
        /// </summary>
        public static RETURN_CODE emv_setTerminalData(byte[] tlv)
        {
            if (tlv == null)
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            if (tlv.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            byte[] receiveBuffer = new byte[40];
            byte[] buffer = new byte[0x30];
            Dictionary<string, string> strs = Common.processTLVUnencrypted(tlv, true);
            if (strs == null)
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            if (strs.Count == 0)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            // The count is unpadded hex followed by a ':' and the raw TLV, so five tags give
            // "DF81035:" and then the TLV hex; emv_retrieveTerminalData reads the set back.
            buffer = Common.getByteArray("DF8103" + strs.Count.ToString("X") + ":" + Common.getHexStringFromBytes(tlv));
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (receiveBuffer[6] != 0)
            {
                if ((receiveBuffer.Length == 8) || (receiveBuffer.Length == 9) || (receiveBuffer.Length == 10))
                {
                    if (receiveBuffer[11] == 2)
                    {
                        return (RETURN_CODE) ((receiveBuffer[13] << 8) + receiveBuffer[15]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID;
            }
            return rt;
        }

        private static RETURN_CODE emv_setCAPKIDG(byte[] key)
        {
            if (key == null)
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            if (key.Length < 8)
            {
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;
            }
            byte[] receiveBuffer = new byte[40];
            byte[] buffer = new byte[0x30];
            if (buffer.Length < 0x10)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if ((receiveBuffer.Length == 0x30) && (receiveBuffer[0x2c] == 0))
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            int num = 0x18;
            if (receiveBuffer.Length > 0x1c)
            {
                if ((receiveBuffer[0x1c] == 0x11) || (receiveBuffer[0x20] == 9))
                {
                    num = 40;
                }
            }
            if (((receiveBuffer != null) && (receiveBuffer.Length > 0x2c)) && (receiveBuffer[0x38 + num] != 0))
            {
                return Common.getIDGError(receiveBuffer[0x2c], receiveBuffer[0x2c + num]);
            }
            return rt;
        }

        /// <summary>
        /// Loads a CA public key given as one byte block. Only null and empty are rejected, the
        /// bytes are sent after the fixed prefix with a trailing ':', and the reply is judged by
        /// its status byte.
        /// </summary>
        public static RETURN_CODE emv_setCAPK(byte[] key)
        {
            if (key == null)
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            if (key.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            byte[] receiveBuffer = new byte[40];
            byte[] buffer = new byte[0x30];
            buffer = Common.getByteArray("DF917100" + Common.getHexStringFromBytes(key) + ":");
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (receiveBuffer[6] != 0)
            {
                if ((receiveBuffer.Length == 8) || (receiveBuffer.Length == 9) || (receiveBuffer.Length == 10))
                {
                    if (receiveBuffer[11] == 2)
                    {
                        return (RETURN_CODE) ((receiveBuffer[13] << 8) + receiveBuffer[15]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID;
            }
            return rt;
        }

        /// <summary>
        /// Loads revocation entries, with the list length sent as two bytes, low byte first, after
        /// the fixed prefix.
        /// </summary>
        public static RETURN_CODE emv_setCRL(byte[] list)
        {
            if (list == null)
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            if (list.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            byte[] receiveBuffer = new byte[40];
            byte[] buffer = new byte[0x30];
            int length = list.Length;
            // Example: a 300-byte list has length 0x012C, so lowByte is 0x2C, highByte is 0x01 and
            // the length field reads "2C01". Lengths above 65535 lose their upper bits to the 0xFF
            // masks.
            int lowByte = length & 0xff;
            int highByte = (length >> 8) & 0xff;
            buffer = Common.getByteArray("DF907980" + lowByte.ToString("X2") + highByte.ToString("X2") + Common.getHexStringFromBytes(list) + ":");
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (receiveBuffer[6] != 0)
            {
                if ((receiveBuffer.Length == 8) || (receiveBuffer.Length == 9) || (receiveBuffer.Length == 10))
                {
                    if (receiveBuffer[11] == 2)
                    {
                        return (RETURN_CODE) ((receiveBuffer[13] << 8) + receiveBuffer[15]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID;
            }
            return rt;
        }

        private static RETURN_CODE emv_retrieveApplicationDataVP8800(byte[] AID, ref byte[] tlv)
        {
            if ((AID == null) || (AID.Length == 0))
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            byte[] buffer = Common.getByteArray("9F06" + Common.getHexStringFromBytes(AID) + "DF790201");
            buffer[3] = (byte)AID.Length;
            byte[] receiveBuffer = new byte[0x30];
            if (receiveBuffer.Length < 0x10)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(receiveBuffer, ref buffer, false, 3000, "");
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if ((buffer.Length == 0x30) && (buffer[0x2c] == 0))
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            int num = 0x18;
            if (buffer.Length > 0x1c)
            {
                if ((buffer[0x1c] == 0x11) || (buffer[0x20] == 9))
                {
                    num = 40;
                }
            }
            if (((buffer != null) && (buffer.Length > 0x2c)) && (buffer[0x38 + num] != 0))
            {
                return Common.getIDGError(buffer[0x2c], buffer[0x2c + num]);
            }
            tlv = new byte[(buffer.Length - 60) - num];
            Array.Copy(buffer, 0x40 + num, tlv, 0x44, tlv.Length);
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// Fetches the stored data set for one AID; the AID length is sent as unpadded hex before a
        /// ':' and the AID bytes.
        /// </summary>
        public static RETURN_CODE emv_retrieveApplicationData(byte[] AID, ref byte[] tlv)
        {
            if (AID == null)
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            if (AID.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            byte[] receiveBuffer = new byte[0x30];
            byte[] buffer = new byte[0x30];
            buffer = Common.getByteArray("DF9172" + AID.Length.ToString("X") + ":" + Common.getHexStringFromBytes(AID));
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if ((receiveBuffer[6] != 0) || (receiveBuffer.Length < 7))
            {
                if ((receiveBuffer.Length == 8) || (receiveBuffer.Length == 9) || (receiveBuffer.Length == 10))
                {
                    if (receiveBuffer[11] == 2)
                    {
                        return (RETURN_CODE) ((receiveBuffer[13] << 8) + receiveBuffer[15]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID;
            }
            // tlv is Length - 14 bytes from offset 12, ending two bytes before the end of the
            // reply; a 40-byte reply gives 26 bytes, offsets 12 to 37.
            tlv = new byte[receiveBuffer.Length - 14];
            for (int i = 0; i < tlv.Length; i++)
            {
                tlv[i] = receiveBuffer[i + 12];
            }
            return rt;
        }

        private static RETURN_CODE emv_retrieveCAPKIDG(byte[] capk, ref byte[] key)
        {
            if (capk == null)
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            if (capk.Length != 12)
            {
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;
            }
            byte[] receiveBuffer = new byte[40];
            byte[] buffer = new byte[0x30];
            if (buffer.Length < 0x10)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if ((receiveBuffer.Length == 0x30) && (receiveBuffer[0x2c] == 0))
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            int num = 0x18;
            if (receiveBuffer.Length > 0x1c)
            {
                if ((receiveBuffer[0x1c] == 0x11) || (receiveBuffer[0x20] == 9))
                {
                    num = 40;
                }
            }
            if (((receiveBuffer != null) && (receiveBuffer.Length > 0x2c)) && (receiveBuffer[0x38 + num] != 0))
            {
                return Common.getIDGError(receiveBuffer[0x2c], receiveBuffer[0x2c + num]);
            }
            key = new byte[(receiveBuffer.Length - 60) - num];
            Array.Copy(receiveBuffer, 0x40 + num, key, 0x44, key.Length);
            byte num2 = key[4];
            key[0x24] = key[5];
            key[0x28] = num2;
            return rt;
        }

        /// <summary>
        /// Fetches one CA public key by a 6-byte descriptor: null gives RETURN_CODE_NOT_SUPPORTED
        /// and any other length gives RETURN_CODE_INVALID_PARAMETER. The 06 in the command prefix
        /// is that fixed length.
        /// </summary>
        public static RETURN_CODE emv_retrieveCAPK(byte[] capk, ref byte[] key)
        {
            if (capk == null)
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            if (capk.Length != 6)
            {
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;
            }
            byte[] receiveBuffer = new byte[40];
            byte[] buffer = new byte[0x30];
            buffer = Common.getByteArray("DF916F06" + Common.getHexStringFromBytes(capk));
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if ((receiveBuffer[6] != 0) || (receiveBuffer.Length < 7))
            {
                if ((receiveBuffer.Length == 8) || (receiveBuffer.Length == 9) || (receiveBuffer.Length == 10))
                {
                    if (receiveBuffer[11] == 2)
                    {
                        return (RETURN_CODE) ((receiveBuffer[13] << 8) + receiveBuffer[15]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID;
            }
            // key takes the same slice as emv_retrieveApplicationData, offsets 12 through Length -
            // 3.
            key = new byte[receiveBuffer.Length - 14];
            for (int i = 0; i < key.Length; i++)
            {
                key[i] = receiveBuffer[i + 12];
            }
            return rt;
        }

        private static RETURN_CODE ctls_retrieveCAPKRIDIndexes(byte[] RID, ref byte[] indexes)
        {
            byte[] receiveBuffer = new byte[0x30];
            byte[] buffer = new byte[0x30];
            if (RID == null)
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            if (RID.Length != 10)
            {
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;
            }
            if (buffer.Length < 0x10)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if ((receiveBuffer.Length == 0x30) && (receiveBuffer[0x2c] == 0))
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            int num = 0x18;
            if (receiveBuffer.Length > 0x1c)
            {
                if ((receiveBuffer[0x1c] == 0x11) || (receiveBuffer[0x20] == 9))
                {
                    num = 40;
                }
            }
            if (((receiveBuffer != null) && (receiveBuffer.Length > 0x2c)) && (receiveBuffer[0x38 + num] != 0))
            {
                return Common.getIDGError(receiveBuffer[0x2c], receiveBuffer[0x2c + num]);
            }
            if (receiveBuffer[0x30] != 0)
            {
                return Common.getIDGError(receiveBuffer[0x34], receiveBuffer[0x38]);
            }
            indexes = new byte[((receiveBuffer[0x40 + num] * 0x100) + receiveBuffer[60 + num]) - 8];
            if (receiveBuffer.Length > (0x44 + num))
            {
                for (int i = 0x44; i < indexes.Length; i += 12)
                {
                    indexes[i] = receiveBuffer[i + 0x40 + num + 4];
                }
                return rt;
            }
            indexes = new byte[12];
            return rt;
        }

        private static RETURN_CODE ctls_retrieveCAPKRIDList(ref byte[] keys)
        {
            byte[] outputBuffer = new byte[] { 0x96 };
            byte[] receiveBuffer = new byte[0x30];
            if (receiveBuffer.Length < 0x10)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(outputBuffer, ref outputBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if ((outputBuffer.Length == 12) && (outputBuffer[11] == 0))
            {
                return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
            }
            int num = 6;
            if (outputBuffer.Length > 7)
            {
                if ((outputBuffer[7] == 0x11) || (outputBuffer[8] == 9))
                {
                    num = 10;
                }
            }
            if (((outputBuffer != null) && (outputBuffer.Length > 11)) && (outputBuffer[14 + num] != 0))
            {
                return Common.getIDGError(outputBuffer[11], outputBuffer[11 + num]);
            }
            keys = new byte[(outputBuffer.Length - 15) - num];
            Array.Copy(outputBuffer, 15 + num, keys, 0, keys.Length);
            return rt;
        }

        private static RETURN_CODE emv_retrieveCAPKListIDG(ref byte[] keys)
        {
            return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID;
        }

        /// <summary>
        /// Lists the stored CA public keys as one byte array, using the same reply slice as
        /// emv_retrieveCAPK.
        /// </summary>
        public static RETURN_CODE emv_retrieveCAPKList(ref byte[] keys)
        {
            byte[] receiveBuffer = new byte[0x30];
            byte[] buffer = new byte[0x30];
            buffer = Common.getByteArray("DF9176");
            if (buffer.Length < 3)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if ((receiveBuffer[6] != 0) || (receiveBuffer.Length < 7))
            {
                if ((receiveBuffer.Length == 8) || (receiveBuffer.Length == 9) || (receiveBuffer.Length == 10))
                {
                    if (receiveBuffer[11] == 2)
                    {
                        return (RETURN_CODE) ((receiveBuffer[13] << 8) + receiveBuffer[15]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID;
            }
            keys = new byte[receiveBuffer.Length - 14];
            for (int i = 0; i < keys.Length; i++)
            {
                keys[i] = receiveBuffer[i + 12];
            }
            return rt;
        }

        /// <summary>
        /// Lists the revocation entries. Unlike the CAPK and application data reads, the data here
        /// starts at offset 14 and runs to the very end, so a 30-byte reply gives 16 bytes.
        /// </summary>
        public static RETURN_CODE emv_retrieveCRLList(ref byte[] list)
        {
            byte[] receiveBuffer = new byte[0x30];
            byte[] buffer = new byte[0x30];
            buffer = Common.getByteArray("DF9179");
            if (buffer.Length < 3)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if ((receiveBuffer[6] != 0) || (receiveBuffer.Length < 7))
            {
                if ((receiveBuffer.Length == 8) || (receiveBuffer.Length == 9) || (receiveBuffer.Length == 10))
                {
                    if (receiveBuffer[11] == 2)
                    {
                        return (RETURN_CODE) ((receiveBuffer[13] << 8) + receiveBuffer[15]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID;
            }
            int num = 14;
            list = new byte[receiveBuffer.Length - num];
            for (int i = 0; i < list.Length; i++)
            {
                list[i] = receiveBuffer[i + num];
            }
            return rt;
        }

        /// <summary>
        /// Reads the terminal data set as TLV, using the same slice as emv_retrieveCRLList, from
        /// offset 14 to the end.
        /// </summary>
        public static RETURN_CODE emv_retrieveTerminalData(ref byte[] tlv)
        {
            byte[] receiveBuffer = new byte[0x30];
            byte[] buffer = new byte[0x30];
            buffer = Common.getByteArray("DF8104FF");
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if ((receiveBuffer[6] != 0) || (receiveBuffer.Length < 7))
            {
                if ((receiveBuffer.Length == 8) || (receiveBuffer.Length == 9) || (receiveBuffer.Length == 10))
                {
                    if (receiveBuffer[11] == 2)
                    {
                        return (RETURN_CODE) ((receiveBuffer[13] << 8) + receiveBuffer[15]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID;
            }
            int num = 14;
            tlv = new byte[receiveBuffer.Length - num];
            for (int i = 0; i < tlv.Length; i++)
            {
                tlv[i] = receiveBuffer[i + num];
            }
            return rt;
        }

        /// <summary>
        /// Answers the reader's cardholder-verification step during a transaction. result must be
        /// 0, 1 or 2, and a pinblock, when given and non-empty, must be exactly 8 bytes.
        /// </summary>
        public static RETURN_CODE emv_continueTransactionForCV(int result, byte[] pinblock)
        {
            if ((result < 0) || (result > 2))
            {
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;
            }
            // With result 0, a wrong-size pinblock is RETURN_CODE_INVALID_PARAMETER, and an empty
            // one fails here too because its length 0 is not 8. With result 1 or 2, the same
            // wrong-size pinblock passes this check and is rejected below as
            // RETURN_CODE_NOT_SUPPORTED.
            if (((result == 0) && (pinblock != null)) && (pinblock.Length != 8))
            {
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;
            }
            byte[] receiveBuffer = new byte[40];
            // The payload is either the result byte alone or the result byte followed by the eight
            // PIN block bytes, 9 bytes in all.
            byte[] outputBuffer = new byte[] { (byte) result };
            if ((pinblock != null) && (pinblock.Length != 0))
            {
                if (pinblock.Length != 8)
                {
                    return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
                }
                outputBuffer = new byte[9];
                outputBuffer[0] = (byte)result;
                outputBuffer[1] = pinblock[0];
                outputBuffer[2] = pinblock[1];
                outputBuffer[3] = pinblock[2];
                outputBuffer[4] = pinblock[3];
                outputBuffer[5] = pinblock[4];
                outputBuffer[6] = pinblock[5];
                outputBuffer[7] = pinblock[6];
                outputBuffer[8] = pinblock[7];
            }
            if (receiveBuffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_ALLOC_ERROR;
            if (receiveBuffer.Length < 12)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            // The command is the prefix, the payload length as two hex digits and the payload; a
            // 9-byte payload gives "DFEE2B09" followed by 18 hex characters. The reply is read
            // back through outputBuffer.
            rt = IDTechComm.sendCommand(Common.getByteArray("DFEE2B" + outputBuffer.Length.ToString("X2") + Common.getHexStringFromBytes(outputBuffer)), ref outputBuffer, false, 3000, "");
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                // On success the reply is handed to a new IDTech_parse through
                // processReceivedData, along with a fixed device type and the current comm, and
                // then zeroed.
                if (outputBuffer != null)
                {
                    new IDTech_parse().processReceivedData(IDT_DEVICE_Types.IDT_DEVICE_VP3300_USB_HID, outputBuffer, IDTechComm.currentComm(""));
                    Array.Clear(outputBuffer, 0, outputBuffer.Length);
                }
                if (outputBuffer != null)
                {
                    if (IDT_Device.clearArrays)
                    {
                        Array.Clear(outputBuffer, 0, outputBuffer.Length);
                    }
                }
                return rt;
            }
            // A DEVICE_RESPONSE_INVALID transport result is reported as
            // RETURN_CODE_DEVICE_NOTSTARTED_TRANSACTION. The IDG-style check after it, using the
            // usual shift of 6 or 10 on outputBuffer, can still replace that with a code from
            // Common.getIDGError.
            if (rt == RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID)
            {
                rt = RETURN_CODE.RETURN_CODE_DEVICE_NOTSTARTED_TRANSACTION;
            }
            int num = 6;
            if (outputBuffer.Length > 7)
            {
                if ((outputBuffer[7] == 0x11) || (outputBuffer[8] == 9))
                {
                    num = 10;
                }
            }
            if (((outputBuffer != null) && (outputBuffer.Length > 11)) && (outputBuffer[14 + num] != 0))
            {
                return Common.getIDGError(outputBuffer[11], outputBuffer[11 + num]);
            }
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            IDTechComm comm = IDTechComm.currentComm("");
            if (comm != null)
            {
                comm.emvEvent = false;
            }
            return rt;
        }

        /// <summary>
        /// Starts an EMV transaction. amount and amtOther must lie between 0 and 99999999.99;
        /// exponent sets how many minor-unit digits the amounts get, type becomes tag 9C, and
        /// timeout is stored and converted into the command. State set here is read later by
        /// emv_authenticateTransaction and emv_completeTransaction.
        /// </summary>
        public static RETURN_CODE emv_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline, bool isFastEMV = false)
        {
            if ((amount < 0.0) || (amount > 99999999.99))
            {
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;
            }
            if ((amtOther < 0.0) || (amtOther > 99999999.99))
            {
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;
            }
            IDTechComm.setFastEMV(isFastEMV, "");
            IDTechComm comm = IDTechComm.currentComm("");
            if (comm != null)
            {
                comm.emvEvent = true;
            }
            RETURN_CODE rtr;
            byte[] receiveBuffer = new byte[0x30];
            byte[] buffer = new byte[0x30];
            // The listen timeout is (timeout + 3) multiplied by 1000 (0x3e8), so a timeout of 30
            // gives 33000.
            IDTechComm.setListenTimeout((timeout + 3) * 0x3e8, "");
            // _forceOnline and _timeout are kept on IDT_Device so emv_authenticateTransaction can
            // rebuild its command with the same options.
            IDT_Device._forceOnline = forceOnline;
            IDT_Device._timeout = timeout;
            // fallback adds the byte 01 after the command prefix when IDT_Device._allowFallback is
            // set, and nothing otherwise.
            string fallback = IDT_Device._allowFallback ? "01" : "";
            IDTechComm comm2 = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), "");
            // Failure paths after the send clear processingEMV again; a successful start leaves it
            // set.
            if (comm2 != null)
            {
                comm2.processingEMV = true;
            }
            // Common.getTimeout produces the text placed after the fallback byte in the final
            // command.
            string timeoutTag = Common.getTimeout(timeout);
            if (tags == null)
            {
                tags = new byte[0];
            }
            // Caller tags are parsed into a dictionary so the defaults below are added only for
            // tags the caller did not supply; a caller's 9F02, 9F03 or 9C takes precedence over
            // amount, amtOther and type.
            Dictionary<string, string> dictionary = Common.processTLVUnencrypted(tags, true);
            string value = null;
            char[] separator = new char[] { '.' };
            // Builds tag 9F02 as 12 decimal digits with exponent minor digits. For amount 12.5
            // with exponent 2, "12.5" splits into "12" and "5", the minor digits become "50", "12"
            // lands at positions 8 and 9 and "50" at positions 10 and 11, giving "000000001250".
            // Extra fraction digits are cut, not rounded, so 1.239 gives "000000000123".
            if (!dictionary.TryGetValue("9F02", out value))
            {
                // InvariantCulture guarantees '.' as the decimal separator, which the split on '.'
                // depends on; under a culture using ',' the fraction would not be found.
                string[] parts = amount.ToString(System.Globalization.CultureInfo.InvariantCulture).Split(separator);
                char[] fraction = new char[0];
                if (parts.Length == 2)
                {
                    fraction = parts[1].ToCharArray();
                }
                // minorDigits is pre-filled with '0' so a short fraction is padded on the right;
                // 12.5 with exponent 3 gets the minor digits "500".
                char[] minorDigits = new char[exponent];
                char[] wholeDigits = parts[0].ToCharArray();
                for (int j = 0; j < exponent; j++)
                {
                    minorDigits[j] = '0';
                }
                int length = minorDigits.Length;
                if (fraction.Length < length)
                {
                    length = fraction.Length;
                }
                for (int k = 0; k < length; k++)
                {
                    minorDigits[k] = fraction[k];
                }
                char[] digits = new char[12];
                for (int m = 0; m < digits.Length; m++)
                {
                    digits[m] = '0';
                }
                int wholeIndex = 0;
                // The loop starts at 12 minus the whole and minor digit counts, so the whole part
                // ends right before the minor digits and the leading positions stay '0'.
                for (int n = 12 - wholeDigits.Length - minorDigits.Length; wholeIndex < wholeDigits.Length; n++)
                {
                    digits[n] = wholeDigits[wholeIndex];
                    wholeIndex++;
                }
                int minorIndex = 0;
                for (int n = 12 - minorDigits.Length; minorIndex < minorDigits.Length; n++)
                {
                    digits[n] = minorDigits[minorIndex];
                    minorIndex++;
                }
                dictionary.Add("9F02", new string(digits));
            }
            // Same 12-digit construction for the other amount, tag 9F03; with amtOther 0 the
            // result is twelve zeros.
            if (!dictionary.TryGetValue("9F03", out value))
            {
                string[] parts = amtOther.ToString(System.Globalization.CultureInfo.InvariantCulture).Split(separator);
                char[] fraction = new char[0];
                if (parts.Length == 2)
                {
                    fraction = parts[1].ToCharArray();
                }
                char[] minorDigits = new char[exponent];
                char[] wholeDigits = parts[0].ToCharArray();
                for (int j = 0; j < exponent; j++)
                {
                    minorDigits[j] = '0';
                }
                int length = minorDigits.Length;
                if (fraction.Length < length)
                {
                    length = fraction.Length;
                }
                for (int k = 0; k < length; k++)
                {
                    minorDigits[k] = fraction[k];
                }
                char[] digits = new char[12];
                for (int m = 0; m < digits.Length; m++)
                {
                    digits[m] = '0';
                }
                int wholeIndex = 0;
                for (int n = 12 - wholeDigits.Length - minorDigits.Length; wholeIndex < wholeDigits.Length; n++)
                {
                    digits[n] = wholeDigits[wholeIndex];
                    wholeIndex++;
                }
                int minorIndex = 0;
                for (int n = 12 - minorDigits.Length; minorIndex < minorDigits.Length; n++)
                {
                    digits[n] = minorDigits[minorIndex];
                    minorIndex++;
                }
                dictionary.Add("9F03", new string(digits));
            }
            // The transaction type is written as two uppercase hex digits, so type 0 gives "00"
            // and 32 gives "20".
            if (!dictionary.TryGetValue("9C", out value))
            {
                dictionary.Add("9C", type.ToString("X2"));
            }
            // encodeTags turns the dictionary back into TLV bytes, and forceResetUSBBus runs
            // before the reader is queried below.
            byte[] outputBuffer = Common.encodeTags(dictionary);
            IDTechComm.forceResetUSBBus();
            if (comm != null)
            {
                comm.emvEvent = false;
            }
            // When Profile.getComm returns a comm for the USB HID device type checked here and its
            // isAlternate is 0, automatic authentication is turned off and the fixed hex DF790272
            // is appended to the TLV.
            if (Profile.getComm(IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_USB_HID, DEVICE_INTERFACE_Types.INTERFACE_USB_HID, "") != null)
            {
                if (Profile.getComm(IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_USB_HID, DEVICE_INTERFACE_Types.INTERFACE_USB_HID, "").isAlternate == 0)
                {
                    IDT_Device._autoAuthenticate = false;
                    outputBuffer = Common.getByteArray(Common.getHexStringFromBytes(outputBuffer) + ":DF790272");
                }
            }
            // Key and encryption status are fetched only while needCheckDataKeyExist is true. When
            // the key status call succeeds, a byte 1 of 2 sets isCheckDataKeyExist and any other
            // value clears it, and a successful config_getEncryptionControl updates
            // isMSREncryptionEnabled. The flag is cleared afterwards even if those calls failed.
            if (IDT_Device.needCheckDataKeyExist)
            {
                byte[] keyStatus = null;
                rtr = IDT_Device.sharedController.device_getKeyStatus(ref keyStatus);
                if ((rtr == RETURN_CODE.RETURN_CODE_DO_SUCCESS) && (keyStatus != null))
                {
                    if (keyStatus[1] == 2)
                    {
                        IDT_Device.isCheckDataKeyExist = true;
                    }
                    else if (keyStatus[1] == 1)
                    {
                        IDT_Device.isCheckDataKeyExist = false;
                    }
                    else
                    {
                        IDT_Device.isCheckDataKeyExist = false;
                    }
                }
                bool encryptionEnabled = false;
                bool sred = false;
                if (IDT_Device.SharedController.config_getEncryptionControl(ref encryptionEnabled, ref sred) == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    IDT_Device.isMSREncryptionEnabled = encryptionEnabled;
                }
                IDT_Device.needCheckDataKeyExist = false;
            }
            // Bit 0x04 of the ICC reader status selects LED mode 3, otherwise mode 2, both with
            // 500. _ledStatus records the mode so failure paths here and in later calls know an
            // LED was lit.
            byte mode = 0;
            IDT_Device.sharedController.icc_getICCReaderStatus(ref mode);
            if ((mode & 4) != 0)
            {
                IDT_Device.sharedController.device_controlLED_ICC(3, 500);
                IDT_Device._ledStatus = 3;
            }
            else
            {
                IDT_Device.sharedController.device_controlLED_ICC(2, 500);
                IDT_Device._ledStatus = 2;
            }
            if (comm != null)
            {
                comm.emvEvent = false;
            }
            // The final command is the prefix, the optional fallback byte, the timeout text from
            // Common.getTimeout, and then the TLV.
            string[] strArray3 = new string[] { "DFEE2201", fallback, timeoutTag, Common.getHexStringFromBytes(outputBuffer) };
            outputBuffer = Common.getByteArray(string.Concat(strArray3));
            if (outputBuffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            IDTechComm.waitForAdditionalData();
            rtr = IDTechComm.sendCommand(outputBuffer, ref receiveBuffer, false, "");
            // On a transport failure, processingEMV and emvEvent are cleared and listening is
            // resumed before the transport code is returned.
            if (rtr != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                if (comm2 != null)
                {
                    comm2.processingEMV = false;
                }
                Profile.resumeListen(comm);
                if (comm != null)
                {
                    comm.emvEvent = false;
                }
                return rtr;
            }
            emvStart = DateTime.Now;
            // On reader rejection, flags are cleared, listening resumes and any lit LED is turned
            // off before the code is decoded, using offsets that differ from the other methods. A
            // 12, 13 or 15 byte reply with byte 14 equal to 2 yields (byte 16 << 8) + byte 17. A
            // 19-byte reply with byte 17 equal to 3 yields 0x2924 plus byte 18, so 5 gives 0x2929.
            // Anything else becomes RETURN_CODE_INVALID_PARAMETER.
            if (receiveBuffer[6] != 0)
            {
                if (comm2 != null)
                {
                    comm2.processingEMV = false;
                }
                Profile.resumeListen(comm);
                if (comm != null)
                {
                    comm.emvEvent = false;
                }
                if (IDT_Device._ledStatus > 0)
                {
                    IDT_Device.sharedController.device_controlLED_ICC(0, 0);
                    IDT_Device._ledStatus = 0;
                }
                if ((receiveBuffer.Length == 12) || (receiveBuffer.Length == 13) || (receiveBuffer.Length == 15))
                {
                    if (receiveBuffer[14] == 2)
                    {
                        return (RETURN_CODE)((receiveBuffer[16] << 8) + receiveBuffer[17]);
                    }
                }
                if ((receiveBuffer.Length == 19) && (receiveBuffer[17] == 3))
                {
                    return (RETURN_CODE)(0x2924 + receiveBuffer[18]);
                }
                if (comm != null)
                {
                    comm.emvEvent = false;
                }
                if (comm2 != null)
                {
                    comm2.processingEMV = false;
                }
                Profile.resumeListen(comm);
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;
            }
            if (comm != null)
            {
                comm.emvEvent = false;
            }
            return rtr;
        }

        /// <summary>
        /// Same flow as emv_startTransaction, including the stored _forceOnline and _timeout, the
        /// LED handling and the error decoding, but the caller's tags are sent unchanged, with no
        /// 9F02, 9F03 or 9C defaults added.
        /// </summary>
        public static RETURN_CODE emv_activateTransaction(int timeout, byte[] tags, bool forceOnline, bool isFastEMV = false)
        {
            IDTechComm.setFastEMV(isFastEMV, "");
            IDTechComm comm = IDTechComm.currentComm("");
            if (comm != null)
            {
                comm.emvEvent = true;
            }
            RETURN_CODE rtr;
            byte[] receiveBuffer = new byte[0x30];
            byte[] buffer = new byte[0x30];
            IDTechComm.setListenTimeout((timeout + 3) * 0x3e8, "");
            IDT_Device._forceOnline = forceOnline;
            IDT_Device._timeout = timeout;
            string fallback = IDT_Device._allowFallback ? "01" : "";
            IDTechComm comm2 = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), "");
            if (comm2 != null)
            {
                comm2.processingEMV = true;
            }
            string timeoutTag = Common.getTimeout(timeout);
            if (tags == null)
            {
                tags = new byte[0];
            }
            Dictionary<string, string> dictionary = Common.processTLVUnencrypted(tags, true);
            byte[] outputBuffer = Common.encodeTags(dictionary);
            IDTechComm.forceResetUSBBus();
            if (comm != null)
            {
                comm.emvEvent = false;
            }
            if (Profile.getComm(IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_USB_HID, DEVICE_INTERFACE_Types.INTERFACE_USB_HID, "") != null)
            {
                if (Profile.getComm(IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_USB_HID, DEVICE_INTERFACE_Types.INTERFACE_USB_HID, "").isAlternate == 0)
                {
                    IDT_Device._autoAuthenticate = false;
                    outputBuffer = Common.getByteArray(Common.getHexStringFromBytes(outputBuffer) + ":DF790272");
                }
            }
            if (IDT_Device.needCheckDataKeyExist)
            {
                byte[] keyStatus = null;
                rtr = IDT_Device.sharedController.device_getKeyStatus(ref keyStatus);
                if ((rtr == RETURN_CODE.RETURN_CODE_DO_SUCCESS) && (keyStatus != null))
                {
                    if (keyStatus[1] == 2)
                    {
                        IDT_Device.isCheckDataKeyExist = true;
                    }
                    else if (keyStatus[1] == 1)
                    {
                        IDT_Device.isCheckDataKeyExist = false;
                    }
                    else
                    {
                        IDT_Device.isCheckDataKeyExist = false;
                    }
                }
                bool encryptionEnabled = false;
                bool sred = false;
                if (IDT_Device.SharedController.config_getEncryptionControl(ref encryptionEnabled, ref sred) == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    IDT_Device.isMSREncryptionEnabled = encryptionEnabled;
                }
                IDT_Device.needCheckDataKeyExist = false;
            }
            byte mode = 0;
            IDT_Device.sharedController.icc_getICCReaderStatus(ref mode);
            // Same LED choice as emv_startTransaction: mode 3 when bit 0x04 of the reader status
            // is set, otherwise mode 2.
            if ((mode & 4) != 0)
            {
                IDT_Device.sharedController.device_controlLED_ICC(3, 500);
                IDT_Device._ledStatus = 3;
            }
            else
            {
                IDT_Device.sharedController.device_controlLED_ICC(2, 500);
                IDT_Device._ledStatus = 2;
            }
            if (comm != null)
            {
                comm.emvEvent = false;
            }
            string[] strArray3 = new string[] { "DFEE2201", fallback, timeoutTag, Common.getHexStringFromBytes(outputBuffer) };
            outputBuffer = Common.getByteArray(string.Concat(strArray3));
            if (outputBuffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            IDTechComm.waitForAdditionalData();
            rtr = IDTechComm.sendCommand(outputBuffer, ref receiveBuffer, false, "");
            if (rtr != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                if (comm2 != null)
                {
                    comm2.processingEMV = false;
                }
                Profile.resumeListen(comm);
                if (comm != null)
                {
                    comm.emvEvent = false;
                }
                return rtr;
            }
            emvStart = DateTime.Now;
            // Rejection cleanup and code decoding match emv_startTransaction, including the
            // 0x2924-based code for 19-byte replies.
            if (receiveBuffer[6] != 0)
            {
                if (comm2 != null)
                {
                    comm2.processingEMV = false;
                }
                Profile.resumeListen(comm);
                if (comm != null)
                {
                    comm.emvEvent = false;
                }
                if (IDT_Device._ledStatus > 0)
                {
                    IDT_Device.sharedController.device_controlLED_ICC(0, 0);
                    IDT_Device._ledStatus = 0;
                }
                if ((receiveBuffer.Length == 12) || (receiveBuffer.Length == 13) || (receiveBuffer.Length == 15))
                {
                    if (receiveBuffer[14] == 2)
                    {
                        return (RETURN_CODE)((receiveBuffer[16] << 8) + receiveBuffer[17]);
                    }
                }
                if ((receiveBuffer.Length == 19) && (receiveBuffer[17] == 3))
                {
                    return (RETURN_CODE)(0x2924 + receiveBuffer[18]);
                }
                if (comm != null)
                {
                    comm.emvEvent = false;
                }
                if (comm2 != null)
                {
                    comm2.processingEMV = false;
                }
                Profile.resumeListen(comm);
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;
            }
            if (comm != null)
            {
                comm.emvEvent = false;
            }
            return rtr;
        }

        /// <summary>
        /// Answers a display prompt raised during a transaction, using the comm that Profile
        /// returns for the current device and connection type.
        /// </summary>
        public static RETURN_CODE emv_callbackResponseLCD(EMV_LCD_DISPLAY_MODE type, byte selection)
        {
            IDTechComm comm = Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType, "");
            // ADD_SELECTION needs no payload: an acknowledgement packet is written, the hex
            // DFEE190113 is reported through sendDataSentCallback, EMV listening resumes and
            // success is returned.
            if (type == EMV_LCD_DISPLAY_MODE.ADD_SELECTION)
            {
                comm.writeARResponsePacket();
                IDT_Device.sendDataSentCallback(comm.getDeviceType(), Common.getByteArray("DFEE190113"), comm.IP);
                comm.resumeEMVListen();
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            byte[] buffer = new byte[0x30];
            StringBuilder builder = new StringBuilder();
            // selection and the mode's numeric value are formatted as unpadded uppercase hex; mode
            // value 2 with selection 10 gives the text "W 45 2 A", while LCD_MSG sends only the
            // mode.
            string selectionHex = selection.ToString("X");
            string modeHex = ((int)type).ToString("X");
            if (type == EMV_LCD_DISPLAY_MODE.LCD_MSG)
            {
                builder.Append("W 45 " + modeHex);
            }
            else
            {
                builder.Append("W 45 " + modeHex + " " + selectionHex);
            }
            // The display text is appended to a fixed hex prefix, and the result is wrapped by
            // Common.makeCommand before delivery.
            buffer = Common.makeCommand(Common.getByteArray(@"AA00E0FF820001FFFFFF04" + builder.ToString()));
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            // If the comm can inject the command into its active EMV exchange, that completes
            // delivery. Otherwise listening is paused, the bytes are written directly, reported
            // through sendDataSentCallback, and listening is resumed. Both paths return success.
            if (comm.injectEMVCommand(buffer))
            {
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            comm.pauseEMVListen();
            comm.usb_com_Write(buffer);
            IDT_Device.sendDataSentCallback(comm.getDeviceType(), buffer, comm.IP);
            comm.resumeEMVListen();
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// Answers a PIN prompt; for every mode except NOPIN, PIN must be non-null and non-empty.
        /// </summary>
        public static RETURN_CODE emv_callbackResponsePIN(EMV_PIN_MODE type, byte[] KSN, byte[] PIN)
        {
            byte[] buffer = new byte[0x30];
            if (type != EMV_PIN_MODE.NOPIN)
            {
                if (PIN == null)
                {
                    return RETURN_CODE.RETURN_CODE_NOT_SUPPORTED;
                }
                if (PIN.Length == 0)
                {
                    return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
                }
            }
            StringBuilder builder = new StringBuilder();
            int length = 0;
            int mode = (int)type;
            // NOPIN sends the fixed body "FFFFFF00".
            if (type == EMV_PIN_MODE.NOPIN)
            {
                builder.Append("FFFFFF00");
            }
            else if (((type == EMV_PIN_MODE.PLAIN) || (type == EMV_PIN_MODE.ENCRYPT_ONLINE)) || (EMV_PIN_MODE.ENCRYPT_OFFLINE == type))
            {
                // For PLAIN, ENCRYPT_ONLINE and ENCRYPT_OFFLINE, the body is the total length, the
                // mode, the PIN length and the PIN, with lengths in unpadded hex. A 4-byte PIN
                // gives total length 6, written "6:", then the mode, "-", "4:" and 8 hex
                // characters.
                length = 2 + PIN.Length;
                builder.Append(length.ToString("X") + ":");
                builder.Append(mode.ToString("X"));
                builder.Append("-");
                builder.Append(PIN.Length.ToString("X") + ":" + Common.getHexStringFromBytes(PIN));
            }
            else
            {
                // Other modes add the KSN, so the total length is 2 + KSN + 1 + PIN; a 10-byte KSN
                // with an 8-byte PIN gives 21, written "15:". Here the mode is padded to two hex
                // digits.
                length = 2 + KSN.Length + 1 + PIN.Length;
                builder.Append(length.ToString("X") + ":");
                builder.Append(mode.ToString("X2"));
                builder.Append(KSN.Length.ToString("X") + ":" + Common.getHexStringFromBytes(KSN));
                builder.Append(PIN.Length.ToString("X") + ":" + Common.getHexStringFromBytes(PIN));
            }
            // The body follows the "AA00000002:" prefix, and delivery then takes the same
            // inject-or-write path as emv_callbackResponseLCD.
            buffer = Common.getByteArray("AA00000002:" + builder.ToString());
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            IDTechComm comm = Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType, "");
            if ((comm != null) && comm.injectEMVCommand(buffer))
            {
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            comm.pauseEMVListen();
            comm.usb_com_Write(buffer);
            IDT_Device.sendDataSentCallback(comm.getDeviceType(), buffer, comm.IP);
            comm.resumeEMVListen();
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// Returns swiped card data to the reader during an EMV transaction.
        /// </summary>
        public static RETURN_CODE emv_callbackResponseMSR(byte[] MSR)
        {
            byte[] receiveBuffer = new byte[0x30];
            byte[] buffer = new byte[0x30];
            StringBuilder builder = new StringBuilder();
            // The MSR length is sent as two bytes, low byte first, so 300 bytes gives "2C01" after
            // the "DFEE1D00" prefix.
            byte highByte = (byte)((MSR.Length >> 8) & 0xff);
            byte lowByte = (byte)(MSR.Length & 0xff);
            builder.Append(lowByte.ToString("X2"));
            builder.Append(highByte.ToString("X2"));
            builder.Append(Common.getHexStringFromBytes(MSR));
            buffer = Common.getByteArray("DFEE1D00" + builder.ToString());
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            IDTechComm comm = Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType, "");
            // A successful injection ends the method with success; otherwise the command is sent,
            // its status checked as in emv_getTerminalID, and its reply passed on to the comm's
            // parser.
            if ((comm != null) && comm.injectEMVCommand(buffer))
            {
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(buffer, ref receiveBuffer, false, "");
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (receiveBuffer[6] != 0)
            {
                if ((receiveBuffer.Length == 8) || (receiveBuffer.Length == 9) || (receiveBuffer.Length == 10))
                {
                    if (receiveBuffer[11] == 2)
                    {
                        return (RETURN_CODE)((receiveBuffer[13] << 8) + receiveBuffer[15]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID;
            }
            // The reply is wrapped by Common.makeCommand; when the result is longer than 0x40
            // bytes and byte 0x3F is 1, byte 0x41 is set to 0xE1 before parsing.
            byte[] dst = Common.makeCommand(receiveBuffer);
            if ((dst.Length > 0x40) && (dst[0x3f] == 1))
            {
                dst[0x41] = 0xe1;
            }
            // parseData handles the reply first, then parserEMVCallback is given the fixed bytes
            // DFEE1E01; both go to the comm for the current device and connection type.
            Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType, "").parseData(dst);
            Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType, "").parserEMVCallback(Common.getByteArray("DFEE1E01"));
            return rt;
        }

        /// <summary>
        /// Sends the authentication step of a transaction started by emv_startTransaction or
        /// emv_activateTransaction, rebuilding the DFEE2201 command from the _forceOnline and
        /// _timeout those methods stored.
        /// </summary>
        public static RETURN_CODE emv_authenticateTransaction(byte[] updatedTLV)
        {
            // When auto-authenticate is on and tags are stored for it, a copy of
            // IDT_Device._autoAuthenticateTags replaces the caller's updatedTLV.
            if (IDT_Device._autoAuthenticate && (IDT_Device._autoAuthenticateTags != null))
            {
                updatedTLV = new byte[IDT_Device._autoAuthenticateTags.Length];
                Array.Copy(IDT_Device._autoAuthenticateTags, updatedTLV, updatedTLV.Length);
            }
            IDTechComm comm = IDTechComm.currentComm("");
            if (comm != null)
            {
                comm.emvEvent = true;
            }
            byte[] receiveBuffer = new byte[0x30];
            byte[] buffer = new byte[0x30];
            IDTechComm comm2 = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), "");
            if (comm2 != null)
            {
                comm2.processingEMV = true;
            }
            if (updatedTLV == null)
            {
                updatedTLV = new byte[0];
            }
            IDTechComm.waitForAdditionalData();
            // Here the optional 01 comes from _forceOnline, whereas emv_startTransaction puts the
            // fallback option in this position.
            string str = IDT_Device._forceOnline ? "01" : "";
            string timeout = Common.getTimeout(IDT_Device._timeout);
            buffer = Common.getByteArray("DFEE2201" + str + timeout + Common.getHexStringFromBytes(updatedTLV));
            // Under the same USB HID profile check as the start methods, DF790272 is appended to
            // the TLV and the command is rebuilt.
            if (Profile.getComm(IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_USB_HID, DEVICE_INTERFACE_Types.INTERFACE_USB_HID, "") != null)
            {
                if (Profile.getComm(IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_USB_HID, DEVICE_INTERFACE_Types.INTERFACE_USB_HID, "").isAlternate == 0)
                {
                    updatedTLV = Common.getByteArray(Common.getHexStringFromBytes(updatedTLV) + ":DF790272");
                    buffer = Common.getByteArray("DFEE2201" + str + timeout + Common.getHexStringFromBytes(updatedTLV));
                }
            }
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            // Listening on the profile comm is paused before the send; it is resumed on the
            // transport-failure path and on the general rejection path below.
            Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType, "").pauseEMVListen();
            IDTechComm.waitForAdditionalData();
            RETURN_CODE rtr = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            if (rtr != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                if (comm2 != null)
                {
                    comm2.processingEMV = false;
                }
                Profile.resumeListen(comm);
                return rtr;
            }
            emvStart = DateTime.Now;
            // On rejection, an ERROR callback is sent with the decoded code, or with
            // RETURN_CODE_INVALID_PARAMETER, and the transaction is cancelled through
            // emv_cancelTransaction. The code is byte 16 high and byte 17 low when a 12, 13 or 15
            // byte reply has byte 14 equal to 2.
            if (receiveBuffer[6] != 0)
            {
                if ((receiveBuffer.Length == 12) || (receiveBuffer.Length == 13) || (receiveBuffer.Length == 15))
                {
                    if (receiveBuffer[14] == 2)
                    {
                        IDT_Device.sendCallback(DeviceState.ERROR, null, null, null, (RETURN_CODE)((receiveBuffer[16] << 8) + receiveBuffer[17]), "");
                        emv_cancelTransaction();
                        return (RETURN_CODE)((receiveBuffer[16] << 8) + receiveBuffer[17]);
                    }
                }
                IDT_Device.sendCallback(DeviceState.ERROR, null, null, null, RETURN_CODE.RETURN_CODE_INVALID_PARAMETER, "");
                emv_cancelTransaction();
                // If an LED was lit, card-removal listening starts on a long-running task so this
                // call can return without waiting for the card.
                if (IDT_Device._ledStatus > 0)
                {
                    Task.Factory.StartNew(delegate {
                        IDT_Device.sharedController.device_listenForCardRemoval();
                    }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                }
                if (comm2 != null)
                {
                    comm2.processingEMV = false;
                }
                Profile.resumeListen(comm);
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;
            }
            if (comm != null)
            {
                comm.emvEvent = false;
            }
            return rtr;
        }

        /// <summary>
        /// Cancels the current transaction through the shared controller's device_cancelTransaction
        /// with an empty string.
        /// </summary>
        public static RETURN_CODE emv_cancelTransaction()
        {
            return IDT_Device.sharedController.device_cancelTransaction("");
        }

        /// <summary>
        /// Sends the host's authorization result to finish a transaction. With commError the result
        /// is 00 and authCode, iad and tlvScripts are dropped; otherwise the result is 01 and those
        /// parts are included.
        /// </summary>
        public static RETURN_CODE emv_completeTransaction(bool commError, byte[] authCode, byte[] iad, byte[] tlvScripts, byte[] tlv)
        {
            byte[] receiveBuffer = new byte[0x30];
            byte[] buffer = new byte[0x30];
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), "");
            if (comm != null)
            {
                comm.processingEMV = true;
            }
            string result = commError ? "00" : "01";
            string tlvHex = "";
            string authCodeHex = "";
            string iadHex = "";
            string scriptsHex = "";
            if (!commError)
            {
                if (authCode != null)
                {
                    // authCode is prefixed by 0A and its length as two hex digits, so the two
                    // bytes 30 30 give "0A023030". iad is framed with 8C the same way, and
                    // tlvScripts are appended as raw hex.
                    authCodeHex = "0A" + authCode.Length.ToString("X2") + Common.getHexStringFromBytes(authCode);
                }
                if (iad != null)
                {
                    iadHex = "8C" + iad.Length.ToString("X2") + Common.getHexStringFromBytes(iad);
                }
                if (tlvScripts != null)
                {
                    scriptsHex = Common.getHexStringFromBytes(tlvScripts);
                }
            }
            if (tlv != null)
            {
                // Uppercasing makes the marker test below independent of the letter case
                // getHexStringFromBytes produces.
                tlvHex = Common.getHexStringFromBytes(tlv).ToUpper();
            }
            // When the fixed marker string appears in the TLV, IDT_Device._bypassCompletion is set
            // and the marker is removed before sending.
            if (tlvHex.Contains("5F20002020481002C10048402237646F6E6F74616C6C6F77"))
            {
                IDT_Device._bypassCompletion = true;
                tlvHex = tlvHex.Replace("5F20002020481002C10048402237646F6E6F74616C6C6F77", "");
            }
            // The command is "010D2201", the result byte, then the auth code, iad, scripts and
            // TLV; empty parts add nothing.
            string[] strArray = new string[] { "010D2201", result, authCodeHex, iadHex, scriptsHex, tlvHex };
            buffer = Common.getByteArray(string.Concat(strArray));
            if (Profile.getComm(IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_USB_HID, DEVICE_INTERFACE_Types.INTERFACE_USB_HID, "") != null)
            {
                if (Profile.getComm(IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_USB_HID, DEVICE_INTERFACE_Types.INTERFACE_USB_HID, "").isAlternate == 0)
                {
                    tlvHex = tlvHex + ":DF790272";
                    string[] strArray2 = new string[] { "010D2201", result, authCodeHex, iadHex, scriptsHex, tlvHex };
                    buffer = Common.getByteArray(string.Concat(strArray2));
                }
            }
            if (buffer.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_PARSE_ERROR;
            }
            // Listening is paused before the send, as in emv_authenticateTransaction.
            Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType, "").pauseEMVListen();
            IDTechComm.waitForAdditionalData();
            RETURN_CODE rtr = IDTechComm.sendCommand(buffer, ref receiveBuffer, false);
            // comm2 is the current comm looked up after the send. It is resumed on failure and has
            // emvEvent cleared on success, while comm from Profile only has processingEMV changed.
            IDTechComm comm2 = IDTechComm.currentComm("");
            if (rtr != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                if (comm != null)
                {
                    comm.processingEMV = false;
                }
                Profile.resumeListen(comm2);
                return rtr;
            }
            emvStart = DateTime.Now;
            // On rejection, card-removal listening starts on a background task if an LED was lit.
            // A 12, 13 or 15 byte reply with byte 14 equal to 2 then returns (byte 16 << 8) + byte
            // 17; otherwise processingEMV is cleared and RETURN_CODE_INVALID_PARAMETER is
            // returned.
            if (receiveBuffer[6] != 0)
            {
                if (IDT_Device._ledStatus > 0)
                {
                    Task.Factory.StartNew(delegate {
                        IDT_Device.sharedController.device_listenForCardRemoval();
                    }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                }
                if ((receiveBuffer.Length == 12) || (receiveBuffer.Length == 13) || (receiveBuffer.Length == 15))
                {
                    if (receiveBuffer[14] == 2)
                    {
                        return (RETURN_CODE)((receiveBuffer[16] << 8) + receiveBuffer[17]);
                    }
                }
                if (comm != null)
                {
                    comm.processingEMV = false;
                }
                Profile.resumeListen(comm2);
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;
            }
            // On success only emvEvent is cleared, and the processingEMV flag set at entry is left
            // as it is.
            if (comm2 != null)
            {
                comm2.emvEvent = false;
            }
            return rtr;
        }
    }
}
