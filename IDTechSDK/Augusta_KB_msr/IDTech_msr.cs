/*
 * Wraps magnetic-stripe reader operations as static methods that build fixed hex command frames,
 * send them to the device, and turn the replies into RETURN_CODE values and ref outputs. Swipe
 * start, swipe cancel and track get/set first resolve a connection through Profile.getComm, then
 * run on a per-ip IDTech_msr instance obtained from classDict. Every other call goes through
 * IDTechComm.sendCommand with an empty ip. Starting a swipe may store the reader's prior mode in
 * comm._lastMSRSetting, and cancelling sends it back, so cancel has to follow start on the same
 * connection for that restore to happen. Many calls share one reply check that maps an error
 * reply's bytes 8 and 9 to a code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using IDTechSDK;

namespace Augusta_KB_msr {
    /// <summary>
    /// Instances carry no state of their own. They only serve as per-ip targets, so the instance
    /// overloads of the swipe and track methods run on an object chosen by classDict.
    /// </summary>
    class IDTech_msr {
        /// <summary>
        /// Maps an ip key to its IDTech_msr instance. It is created lazily on the first classDict
        /// call and never cleared here, so each distinct key keeps its instance for the process
        /// lifetime.
        /// </summary>
        private static Dictionary<string, IDTech_msr> _classDict = null;

        public IDTech_msr() {
        }

        /// <summary>
        /// Guards every read and write of _classDict, so two threads asking for the same new key
        /// cannot both reach Add, which would throw on the duplicate.
        /// </summary>
        private static object dictLock = new Object();
        /// <summary>
        /// Returns the instance for ip, creating and storing it on first use. With
        /// IDT_Device.singleClassInstance true, every ip collapses to "none", so ip strings "a" and
        /// "b" share one instance. Otherwise null and "" both become "none", and any other string
        /// is its own key.
        /// </summary>
        public static IDTech_msr classDict(string ip) {
          lock (dictLock) {
            // Clearing ip here makes the next check map it to "none"; this only works because the
            // empty-string test comes after it.
            if (IDT_Device.singleClassInstance == true)
                ip = "";

            if (ip == null || ip.Length == 0)
                ip = "none";

            if (_classDict == null)
                _classDict = new Dictionary<string, IDTech_msr>();
            // ContainsKey and Add run inside the lock. The first caller for a key gets the newly
            // added instance, and later callers get the stored one.
            if(!_classDict.ContainsKey(ip)) {
                IDTech_msr instance = new IDTech_msr();
                _classDict.Add(ip, instance);
                return instance;
            } else
                return _classDict[ip];
          }
        }

        /// <summary>
        /// Formats the executing assembly's product name and file version as "name - version", both
        /// read from the file's version resource through its on-disk Location.
        /// </summary>
        public static String DLL_Version() {
            string productName = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName;
            string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            return String.Format("{0} - {1}", productName, version);
        }

        #region MSR FUNCTIONS
        /// <summary>
        /// Public entry for starting a swipe. An empty ip is replaced by the current device ip,
        /// while null is passed on unchanged to getComm and to classDict, where it becomes the key
        /// "none". Returns DEV_NULL when no connection is found; otherwise the instance overload
        /// does the work with that comm.
        /// </summary>
        public static RETURN_CODE msr_startMSRSwipe(int timeout, string ip, SwipeCallback cb, TimeoutCallback tcb, FailureCallback decb) {
            
            if (ip != null && ip.Length == 0)
                ip = IDT_Device._ip;

            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.DEV_NULL;

            return classDict(ip).msr_startMSRSwipe(timeout, ip, cb, tcb, decb, comm);
        }
        /// <summary>
        /// Runs the swipe sequence. It installs the three callbacks on comm and queries the reader
        /// mode. When the mode is not 1, it switches the mode and keeps the old value in
        /// comm._lastMSRSetting. It then sends the swipe command and waits for its reply. The saved
        /// setting stays on comm afterwards so msr_cancelMSRSwipe can send it back.
        /// </summary>
        RETURN_CODE msr_startMSRSwipe(int timeout, string ip, SwipeCallback cb, TimeoutCallback tcb, FailureCallback decb, IDTechComm comm) {

            if (comm != null) {
                // The callbacks are stored on the shared comm object, so a later swipe on the same
                // connection replaces these.
                comm.msrCallback = cb;
                comm.msrDecodeErrorCallback = decb;
                comm.msrTimeoutCallback = tcb;
                
                // Cleared here so the check after the mode query only sees a value saved by this
                // call, not one left by an earlier swipe.
                comm._lastMSRSetting = null;
            }

            byte[] recData = new byte[50];
            byte[] sendData = new byte[50];
            bool checksum = false;

            // timeout is in seconds and converted to milliseconds, e.g. 20 becomes 20000.
            comm._setListenTimeout(timeout * 1000);
            
            // Same 10-byte query that msr_getFunctionStatus sends; byte 8 of its reply is read as
            // the current mode value.
            sendData = Common.getByteArray("23 23 40 00 02 01 0C 01 46 48");

            // recData is passed by ref, so the call may swap in a reply array of another length or
            // null; the checks below read whatever comes back.
            RETURN_CODE retCode = comm.executeCommand(sendData, ref recData, checksum, 1);
            // All three nested conditions must hold: a non-null, exactly 10-byte reply whose byte
            // 8 is not 1. For example, byte 8 of 3 stores 3 as a hex string and loads the
            // mode-change frame. Byte 8 of 1 leaves _lastMSRSetting null and sendData unchanged,
            // so the next block is skipped.
            if(recData != null)
            if (recData.Length == 10) 
            if (recData[8] != 1) {

                    comm._lastMSRSetting = Common.getHexStringFromBytes(new byte[] { recData[8] });

                // One-second pause between the query reply and the mode-change frame that follows.
                Common.pause(1000);
                // Same 12-byte frame that msr_captureMode sends for buffer mode. Its first seven
                // bytes match the prefix msr_cancelMSRSwipe uses when sending the saved value
                // back.
                sendData = Common.getByteArray("23 23 40 00 03 14 0A 00 04 00 2e 47");
            }
            // True only when the branch above saved a mode, because _lastMSRSetting was cleared at
            // the start of this call whenever comm was not null.
            if (comm._lastMSRSetting != null) {

                retCode = comm.executeCommand(sendData, ref recData, checksum, 2);
                // A failed mode change returns here, before the swipe command. _lastMSRSetting
                // stays set, so a later successful cancel still sends it back.
                if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                    return retCode;
                }

                // Three-second wait after a successful mode change, before the swipe command is
                // built.
                Common.pause(3000);
            }

            {
                // cardSwiped is reset before the swipe so a flag left by an earlier card does not
                // count for this one.
                if (comm != null)
                    comm.cardSwiped = false;
            }

            // Swipe command frame; it parses to 23 bytes.
            sendData = Common.getByteArray("23 23 40 00 0D 4D 0A 00 05 01 14 00 00 00 00 00 00 00 00 00 00 67 4D");
            // Runs before the swipe frame is sent. msr_cancelMSRSwipe later calls
            // c_cancelWaitForAdditionalData on the same comm.
            comm.c_waitForAdditionalData(false);

            // The string above always parses to 23 bytes, so this return only happens if that
            // string is shortened.
            if (sendData.Length < 23) {
                return RETURN_CODE.BAD_DATA;     
            }

            // The swipe itself. The retCode from this call is what the method returns, and nothing
            // below turns a failure into an early return.
            retCode = comm.executeCommand(sendData, ref recData, checksum, 3);

            byte[] data = new byte[1];
            data[0] = (byte)CARD_ACTION.CARD_ACTION_NONE;
            // Raised after every swipe command, success or not, with a one-byte CARD_ACTION_NONE
            // payload and RETURN_CODE_MSR_TIMEOUT, addressed by ip.
            IDT_Device.sendCallback(DeviceState.CALLBACK_DEVICE_RESPONSE, data, null, null, RETURN_CODE.RETURN_CODE_MSR_TIMEOUT, ip);

            if (comm != null) {
                // Reset again so the flag does not carry into the next swipe on this comm.
                comm.cardSwiped = false;
            }
            return retCode;
        }

        /// <summary>
        /// Puts the reader into buffer mode, using the same 12-byte frame the swipe start uses, or
        /// sends the real-time frame from AGKMsrHelper. It then checks the reply.
        /// </summary>
        public static RETURN_CODE msr_captureMode(bool isBufferMode, bool withNotification = false) {

            byte[] recData = new byte[50];
            byte[] sendData = new byte[50];
            bool checksum = false;
            if (isBufferMode)
                sendData = Common.getByteArray("23 23 40 00 03 14 0A 00 04 00 2e 47");
            else
                sendData = Common.getByteArray(AGKMsrHelper.getHexString(AGKMsrHelper.MSR_MODE_REALTIME_ENABLE_RESP));

             // A helper frame shorter than 8 bytes is rejected before anything is sent; the
             // 12-byte buffer-mode literal always passes.
             if (sendData.Length < 8) {
                return RETURN_CODE.BAD_DATA;                 
            }
            // An empty ip is passed to sendCommand; this method does not substitute IDT_Device._ip
            // the way the swipe wrappers do.
            RETURN_CODE retCode = IDTechComm.sendCommand(sendData, ref recData, checksum, "");
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return retCode;
            }

            // Compares reply byte 5 with the high byte of the success code. On a mismatch, an 11-
            // or 12-byte reply whose byte 7 is 0 yields bytes 8 and 9 as a big-endian code, e.g.
            // 0x12 and 0x34 give 0x1234 cast to RETURN_CODE. Any other mismatch is UNKNOWN_ERROR.
            if (recData[5] != (byte)((int)retCode >> 8)) {
				if ((recData.Length == 11) || (recData.Length == 12))
                {
					if (recData[7] == 0)
						return (RETURN_CODE)((recData[8] << 8) + recData[9]);
				}

                return RETURN_CODE.UNKNOWN_ERROR;
            }

            return retCode;
        }

        /// <summary>
        /// Sends the disable frame from AGKMsrHelper and applies the same reply check as
        /// msr_captureMode.
        /// </summary>
        public static RETURN_CODE msr_disable() {

            byte[] recData = new byte[50];
            byte[] sendData = new byte[50];
            bool checksum = false;

			sendData = Common.getByteArray(AGKMsrHelper.getHexString(AGKMsrHelper.MSR_MODE_MSR_DISABLE_RESP));

            if (sendData.Length < 8) {
                return RETURN_CODE.BAD_DATA;
            }

			RETURN_CODE retCode = IDTechComm.sendCommand(sendData, ref recData, checksum, "");
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return retCode;
            }

            // Same check as msr_captureMode: an 11- or 12-byte error reply with byte 7 zero
            // returns bytes 8 and 9 as the code.
            if (recData[5] != (byte)((int)retCode >> 8)) {
				if ((recData.Length == 11) || (recData.Length == 12))
                {
					if (recData[7] == 0)
						return (RETURN_CODE)((recData[8] << 8) + recData[9]);
				}

                return RETURN_CODE.UNKNOWN_ERROR;
            }

            return retCode;
        }
        /// <summary>
        /// Reads the reader mode with the 10-byte query also used by swipe start, and sets the ref
        /// flags from reply byte 8. Unlisted values, and replies under 9 bytes, leave all three
        /// flags as the caller passed them while still returning success.
        /// </summary>
        public static RETURN_CODE msr_getFunctionStatus(ref bool enable, ref bool isBufferMode, ref bool withNotification) {
            byte[] recData = new byte[50];
            byte[] sendData = new byte[50];
            bool checksum = false;
            sendData = Common.getByteArray("23 23 40 00 02 01 0C 01 46 48");
            if (sendData.Length < 8) {
                return RETURN_CODE.BAD_DATA;
            }

            RETURN_CODE retCode = IDTechComm.sendCommand(sendData, ref recData, checksum, "");
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return retCode;
            }
            if (recData.Length >= 9) {
                // Accepts a reply whose byte 5 is 2, or one that is exactly 10 bytes long.
                // Mapping: 1 clears enable only; 2 is enabled, not buffered, with notification; 3
                // is buffered without notification; 5 or 10 is buffered with notification.
                if (recData[5] == 2 || recData.Length == 10) {
                    byte data = recData[8];
                    if (data == 1)
                        enable = false;
                    else if (data == 2)
                    {
                        enable = true;
                        isBufferMode = false;
                        withNotification = true;
                    }
                    else if (data == 3)
                    {
                        enable = true;
                        isBufferMode = true;
                        withNotification = false;
                    } else if (data == 5 || data == 10)
                    {
                        enable = true;
                        isBufferMode = true;
                        withNotification = true;
                    }
                }
            }
            return retCode;
        }
        /// <summary>
        /// Sends an 8-byte frame and returns sendCommand's code without inspecting the reply.
        /// </summary>
        public static RETURN_CODE msr_flushTrackData() {
            byte[] recData = new byte[50];
            byte[] sendData = Common.getByteArray("23 23 40 00 03 17 0A 00");
            // sendData always has 8 bytes here, so this check never returns BAD_DATA.
            if (sendData.Length < 8) {
                return RETURN_CODE.BAD_DATA;     
            }
            RETURN_CODE retCode = IDTechComm.sendCommand(sendData, ref recData, false, "");
            return retCode;
        }

        /// <summary>
        /// Switches the reader's USB interface. After a successful send it closes USB connections
        /// for several device types, then runs the disconnect and connect checks with short pauses
        /// between them.
        /// </summary>
        public static RETURN_CODE msr_switchUSBInterfaceMode(bool bIsUSBKeyboardMode) {
            byte[] recData = new byte[50];
            byte[] sendData = new byte[50];
            bool checksum = false;

            // Looked up with the IDTECH_CUSTOM type regardless of the current device type.
            IDTechComm comm = Profile.getComm(IDTechSDK.IDT_DEVICE_Types.IDTECH_CUSTOM, IDTechSDK.IDT_Device.getConnectionType(), "");
            // The if-else below is the whole body of this if, so when no comm is found both
            // parameter checks are skipped and the frame is sent anyway.
            if (comm != null)
            if (bIsUSBKeyboardMode) {
                // Keyboard mode is refused when isAlternate is 2 or 4, and the other mode is
                // refused unless it is 2 or 4. For example, keyboard mode with isAlternate 2 gives
                // INVALID_PARAMETER, and so does the other mode with isAlternate 0.
                if (comm.isAlternate == 2 || comm.isAlternate == 4)
                    return RETURN_CODE.INVALID_PARAMETER;
            } else {
                if (comm.isAlternate != 2 && comm.isAlternate != 4)
                    return RETURN_CODE.INVALID_PARAMETER;
            }

            // The keyboard frame is built first and is replaced by the CDC frame when
            // bIsUSBKeyboardMode is false.
            sendData = Common.getByteArray(AGKMsrHelper.getHexString(AGKMsrHelper.MSR_MODE_SWITCH_USB_INTERFACE_RESP));
            if (!bIsUSBKeyboardMode)
                sendData = Common.getByteArray(AGKMsrHelper.getHexString(AGKMsrHelper.MSR_MODE_SWITCH_USB_CDC_INTERFACE_RESP));

            if (sendData.Length < 8) {
                return RETURN_CODE.BAD_DATA;     
            }

            RETURN_CODE retCode = IDTechComm.sendCommand(sendData, ref recData, checksum, "");

            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return retCode;
            }

            bool isClosed;
            // The IDTECH_CUSTOM connection is closed only when reply byte 5 differs from the
            // success code's high byte. The three closes below run after every successful send.
            if(recData[5] != (byte)((int)retCode >> 8))
                isClosed = Profile.closeDevice(IDT_DEVICE_Types.IDTECH_CUSTOM, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, "");

            isClosed = Profile.closeDevice(IDT_DEVICE_Types.IDTECH_AUGUSTA, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, "");
            isClosed = Profile.closeDevice(IDT_DEVICE_Types.IDTECH_BT35A, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, "");
            isClosed = Profile.closeDevice(IDT_DEVICE_Types.IDTECH_BT35, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, "");
            // A 500 ms wait comes before the disconnect check, and 100 ms before the connect
            // check.
            Common.pause(500);
            IDTechComm.checkForDisconect();
            Common.pause(100);
            IDTechComm.checkForConnect();

            return retCode;
        }

        /// <summary>
        /// Public entry for cancelling a swipe. Its ip handling and DEV_NULL result match
        /// msr_startMSRSwipe, and the work runs on the classDict instance for ip.
        /// </summary>
        public static RETURN_CODE msr_cancelMSRSwipe(string ip) {

            if (ip != null && ip.Length == 0)
                ip = IDT_Device._ip;

            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.DEV_NULL;

            return classDict(ip).msr_cancelMSRSwipe(ip, comm);
        }
        /// <summary>
        /// Stops a pending swipe. It resets SDK status, changes comm's waiting and listen flags,
        /// sends the cancel frame, then sends back the mode saved by msr_startMSRSwipe. In buffer
        /// mode, the default unless comm.manual is set, it waits three seconds before returning.
        /// </summary>
        RETURN_CODE msr_cancelMSRSwipe(string ip, IDTechComm comm) {

            bool isBufferMode = true;

            if (comm != null) {
                if (comm.manual)
                    isBufferMode = false;
            }

            if (comm != null) {
                // Reset with the same ip used for the lookup, which is null when the caller passed
                // null.
                IDT_Device.resetSDKStatus(ip);

                comm.timeoutValid = false;
            }

            // Counterpart of the c_waitForAdditionalData(false) call in msr_startMSRSwipe. It runs
            // before the 100 ms pause and the cancel frame.
            comm.c_cancelWaitForAdditionalData();

            Common.pause(100);

            byte[] recData = new byte[50];
            byte[] sendData = new byte[50];
            bool checksum = false;

            // Both comm flags are changed before the cancel frame goes out.
            comm._cancelListenForDataLoop = true;

            comm._waitForAdditionalData_BufferMode = false;

            // Cancel frame; it parses to 18 bytes.
            sendData = Common.getByteArray("23 23 40 00 08 4D 0D 00 05 01 15 00 00 00 00 00 67 4D");

            if (sendData.Length < 8) {
                return RETURN_CODE.BAD_DATA;                 
            }

            RETURN_CODE retCode = comm.executeCommand(sendData, ref recData, checksum, 3);
            // Any failure from here on returns before the restore below, leaving _lastMSRSetting
            // set.
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return retCode;
            }

            // Same error-reply check as msr_captureMode.
            if (recData[5] != (byte)((int)retCode >> 8)) {
				if ((recData.Length == 11) || (recData.Length == 12))
                {
					if (recData[7] == 0)
						return (RETURN_CODE)((recData[8] << 8) + recData[9]);
				}
                return RETURN_CODE.UNKNOWN_ERROR;
            }

            // Sends back the mode saved by msr_startMSRSwipe by appending the saved hex byte to
            // the seven-byte prefix, and ignores the result. The field is then cleared so a second
            // cancel does not send it again.
            if (comm._lastMSRSetting != null) {
                byte[] restoreData = Common.getByteArray("23 23 40 00 03 14 0A" + comm._lastMSRSetting);
                byte[] restoreRecData = new byte[50];

                comm.executeCommand(restoreData, ref restoreRecData, false, 4);
                comm._lastMSRSetting = null;
            }

            if (comm != null) {
                comm.cardSwiped = false;
            }

            // The three-second pause applies only when comm.manual was false or comm was null.
            if (isBufferMode)
                Common.pause(3000);

            return retCode;
        }

        /// <summary>
        /// An empty ip becomes the current device ip. val is sent as one byte.
        /// </summary>
        public static RETURN_CODE msr_setMSRTrack(int val, string ip) {
            if (ip != null && ip.Length == 0)
                ip = IDT_Device._ip;

            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.DEV_NULL;

            return classDict(ip).msr_setMSRTrack(val, ip, comm);
        }
        /// <summary>
        /// Sends an 8-byte frame ending in val and decodes the reply. Only the low byte is kept, so
        /// val 261 (0x105) is sent as 05.
        /// </summary>
        RETURN_CODE msr_setMSRTrack(int val, string ip, IDTechComm comm) {

            byte[] recData = new byte[50];
            byte[] sendData = Common.getByteArray("23 23 40 00 03 16 0A " + ((byte)val).ToString("X2"));
            bool checksum = false;

            if (sendData.Length < 8) {
                return RETURN_CODE.BAD_DATA;
            }

            RETURN_CODE retCode = comm.executeCommand(sendData, ref recData, checksum, 3);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return retCode;
            }

            // An 11-byte reply whose byte 8 is 0 returns MSR_NO_CONFIGURATION_ERR before the
            // longer checks run.
            if (recData.Length == 11 && recData[8] == 0) {
                return RETURN_CODE.MSR_NO_CONFIGURATION_ERR;
            }
            // For replies over 13 bytes, byte 9 of 0xD2 or byte 10 of 0x03 shifts the status and
            // error bytes three places: status is read from byte 12 instead of 9, and the error
            // from byte 13 instead of 10.
            int offset = 0;
            if (recData.Length > 13) {
                if (recData[9] == 0xD2 || recData[10] == 0x03) {
                    offset = 3;
                }
            }

            // A non-zero status byte is turned into an error through Common.getIDGError, fed reply
            // byte 8 and the error byte. Replies of 12 bytes or fewer skip this and return
            // success.
            if (recData != null && recData.Length > 12 && recData[9+offset] != 0) {
                return Common.getIDGError(recData[8], recData[10+offset]);
            }

            return retCode;
        }

        public static RETURN_CODE msr_getMSRTrack(ref int val, string ip) {
            if (ip != null && ip.Length == 0)
                ip = IDT_Device._ip;

            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null) {
                return RETURN_CODE.DEV_NULL;
            }

            return classDict(ip).msr_getMSRTrack(ref val, ip, comm);
        }
        /// <summary>
        /// Sends an 8-byte query and decodes the reply with the same rules as msr_setMSRTrack
        /// before reading the value.
        /// </summary>
        RETURN_CODE msr_getMSRTrack(ref int val, string ip, IDTechComm comm) {

            byte[] recData = new byte[50];
            byte[] sendData = Common.getByteArray("23 23 40 00 02 01 0D 01");
            bool checksum = false;

            if (sendData.Length < 8) {
                return RETURN_CODE.BAD_DATA;                 
            }

            RETURN_CODE retCode = comm.executeCommand(sendData, ref recData, checksum, 3);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return retCode;
            }

            if (recData.Length == 11 && recData[8] == 0) {
                return RETURN_CODE.MSR_NO_CONFIGURATION_ERR;
            }
            int offset = 0;
            if (recData.Length > 13) {
                if (recData[9] == 0xD2 || recData[10] == 0x03) {
                    offset = 3;
                }
            }

            if (recData != null && recData.Length > 12 && recData[9+offset] != 0) {
                return Common.getIDGError(recData[8], recData[10+offset]);
            }

            // val comes from reply byte 9 and is set only for replies over 13 bytes; shorter
            // successful replies leave val as passed in.
            if (recData.Length > 13) {
                val = recData[9];
            }

            return retCode;
        }

        /// <summary>
        /// Reads the whitelist into value. The reply carries a two-byte big-endian length at bytes
        /// 8 and 9, followed by that many data bytes starting at byte 10.
        /// </summary>
        public static RETURN_CODE msr_RetrieveWhiteList(ref byte[] value) {

            // A 500-byte initial buffer here, larger than the 50 bytes most other calls use.
            byte[] recData = new byte[500];
            byte[] sendData = new byte[50];

            bool checksum = false;

            sendData = Common.getByteArray("23 32 40 00 05 5C 00 01 00 5D 4D");
            
            if (sendData.Length < 8) {
                return RETURN_CODE.BAD_DATA;                 
            }
            RETURN_CODE retCode = IDTechComm.sendCommand(sendData, ref recData, checksum, "");
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return retCode;
            }
            if (recData.Length >= 10)
            {
                // Example: bytes 8 and 9 of 0x01 and 0x02 give 258, so the reply must be at least
                // 268 bytes long or UNKNOWN_ERROR is returned.
                int len = (recData[8] * 256) + recData[9];
                if (recData.Length < 10 + len)
                    return RETURN_CODE.UNKNOWN_ERROR;
                // A zero length returns success and leaves value as passed in, possibly null.
                if (len > 0)
                {
                    value = new byte[len];
                    Buffer.BlockCopy(recData, 10, value, 0, len);
                }
            }
            else
            {
                return RETURN_CODE.UNKNOWN_ERROR;
            }
            return retCode;
        }

        /// <summary>
        /// A null whitelist, or no connection, returns DEV_NULL. A null MAC becomes six zero
        /// bytes, but neither MAC nor macLen is added to the command.
        /// </summary>
        public static RETURN_CODE msr_setWhiteList(byte[] val, byte[] MAC) {

            byte[] recData = new byte[50];
            byte[] sendData = new byte[500];

            bool checksum = false;
            if (val == null)
                return RETURN_CODE.DEV_NULL;
            if (MAC == null)
                MAC = new byte[6];
            int len = val.Length;
            int macLen = MAC.Length;

            // Uses IDT_Device._deviceType and _connectionType directly with an empty ip, instead
            // of the getters the swipe wrappers call.
            IDTechComm comm = Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType, "");
            if (comm == null)
                return RETURN_CODE.DEV_NULL;
            // On an SRED comm the frame is the 4-byte head, the length field from
            // Common.getDataLength, then the whitelist bytes. Otherwise a fixed 7-byte tail
            // follows the whitelist.
            if (comm.isSRED)
            {
                sendData = Common.getByteArray("23 32 40 00" + Common.getDataLength(len) +
                                                    Common.getHexStringFromBytes(val));
            }
            else
            {
                sendData = Common.getByteArray("23 32 40 00" + Common.getDataLength(len) +
                                                    Common.getHexStringFromBytes(val) + "0581D601003D4D");
            }
            if (sendData.Length < 8) {
                return RETURN_CODE.BAD_DATA;                 
            }
            RETURN_CODE retCode = IDTechComm.sendCommand(sendData, ref recData, checksum, "");
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return retCode;
            }

            // Same error-reply check as msr_captureMode, except here the error form is recognised
            // in 10- or 11-byte replies rather than 11 or 12.
            if (recData[5] != (byte)((int)retCode >> 8)) {
                if (recData.Length == 10 || recData.Length == 11) {
                    if (recData[7] == 0)
                        return (RETURN_CODE)((recData[8] << 8) + recData[9]);
                }

                return RETURN_CODE.UNKNOWN_ERROR;
            }

            return retCode;
        }

        /// <summary>
        /// Reads one setting byte. The frame is a 9-byte query ending in setting, and reply byte 9
        /// is copied into value.
        /// </summary>
        public static RETURN_CODE msr_getSetting(byte setting, ref byte value) {

            byte[] recData = new byte[50];
            byte[] sendData = new byte[50];
            bool checksum = false;

            sendData = Common.getByteArray("23 32 40 00 05 5C 00 01 " + setting.ToString("X2"));
            
            if (sendData.Length < 8) {
                return RETURN_CODE.BAD_DATA;                 
            }
            RETURN_CODE retCode = IDTechComm.sendCommand(sendData, ref recData, checksum, "");
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return retCode;
            }
            // A reply of 9 bytes or more is accepted when byte 8 echoes setting or the reply is
            // exactly 10 bytes; otherwise the result is UNKNOWN_ERROR. Replies under 9 bytes
            // return success with value unchanged.
            if (recData.Length >= 9) {
                if (recData[8] == setting || recData.Length == 10) {
                    value = recData[9];
                }
                else {
                    return RETURN_CODE.UNKNOWN_ERROR;
                }
            }
            return retCode;
        }
        /// <summary>
        /// Reads a multi-byte setting into value, using the same 9-byte query as msr_getSetting.
        /// </summary>
        public static RETURN_CODE msr_getSettings(byte setting, ref byte[] value) {

            byte[] recData = new byte[500];
            byte[] sendData = new byte[50];
            bool checksum = false;

            sendData = Common.getByteArray("23 32 40 00 05 5C 00 01 " + setting.ToString("X2"));
            
            if (sendData.Length < 8) {
                return RETURN_CODE.BAD_DATA;                 
            }
            RETURN_CODE retCode = IDTechComm.sendCommand(sendData, ref recData, checksum, "");
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return retCode;
            }
            if (recData.Length >= 9) {
                // Any reply of 10 bytes or more passes whatever byte 8 holds; a 9-byte reply needs
                // byte 8 to equal setting. After that, at least 13 bytes are required.
                if (recData[8] == setting || recData.Length >= 10) {
                    if (recData.Length < 13)
                        return RETURN_CODE.UNKNOWN_ERROR;
                    // Data is copied only when byte 11 is non-zero and byte 10 equals byte 11 plus
                    // one. Byte 12 gives the count, and copying starts at byte 13. Example: bytes
                    // 10 to 12 of 4, 3, 2 copy bytes 13 and 14, which needs a 15-byte reply. A
                    // failed length pair returns success with value unchanged.
                    if (recData[11] > 0 && recData[10] == recData[11] + 1) {
                        if (recData.Length < 13 + recData[12])
                            return RETURN_CODE.UNKNOWN_ERROR;
                        value = new byte[recData[12]];
                        Buffer.BlockCopy(recData, 13, value, 0, recData[12]);
                    }
                }
                else {
                    return RETURN_CODE.UNKNOWN_ERROR;
                }
            }
            return retCode;
        }
        /// <summary>
        /// Same read as msr_getSetting with setting fixed at 0x0E; the 11-byte frame carries two
        /// more bytes after the setting.
        /// </summary>
        public static RETURN_CODE msr_getClearPANID(ref byte value) {

			byte[] recData = new byte[50];
            byte[] sendData = new byte[50];
            bool checksum = false;

            sendData = Common.getByteArray("23 32 40 00 05 5C 00 01 0E 59 4D");

            
            if (sendData.Length < 8) {
                return RETURN_CODE.BAD_DATA;                 
            }
            RETURN_CODE retCode = IDTechComm.sendCommand(sendData, ref recData, checksum, "");
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return retCode;
            }
            if (recData.Length >= 9) {
                if (recData[8] == 0x0E || recData.Length == 10) {
                    value = recData[9];
                }
                else {
                    return RETURN_CODE.UNKNOWN_ERROR;
                }
            }
            return retCode;
        }
        /// <summary>
        /// msr_getSetting logic with setting byte 0x0F and a fixed 11-byte frame.
        /// </summary>
        public static RETURN_CODE msr_getExpirationMask(ref byte value) {

			byte[] recData = new byte[50];
            byte[] sendData = new byte[50];
            bool checksum = false;

            sendData = Common.getByteArray("23 32 40 00 05 5C 00 01 0F 5A 4D");
            
            if (sendData.Length < 8) {
                return RETURN_CODE.BAD_DATA;                 
            }
            RETURN_CODE retCode = IDTechComm.sendCommand(sendData, ref recData, checksum, "");
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return retCode;
            }
            if (recData.Length >= 9) {
                if (recData[8] == 0x0F || recData.Length == 10) {
                    value = recData[9];
                }
                else {
                    return RETURN_CODE.UNKNOWN_ERROR;
                }
            }
            return retCode;
        }
        /// <summary>
        /// msr_getSetting logic with setting byte 0x10 and a fixed 11-byte frame.
        /// </summary>
        public static RETURN_CODE msr_getSwipeEncryption(ref byte encryption) {

			byte[] recData = new byte[50];
            byte[] sendData = new byte[50];
            bool checksum = false;

            sendData = Common.getByteArray("23 32 40 00 05 5C 00 01 10 5D 4D");

            
            if (sendData.Length < 8) {
                return RETURN_CODE.BAD_DATA;                 
            }
            RETURN_CODE retCode = IDTechComm.sendCommand(sendData, ref recData, checksum, "");
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return retCode;
            }
            if (recData.Length >= 9) {
                if (recData[8] == 0x10 || recData.Length == 10) {
                    encryption = recData[9];
                }
                else {
                    return RETURN_CODE.UNKNOWN_ERROR;
                }
            }
            return retCode;
        }
        /// <summary>
        /// msr_getSetting logic with setting byte 0x1A and a fixed 11-byte frame.
        /// </summary>
        public static RETURN_CODE msr_getSwipeForcedEncryptionOption(ref byte option) {

			byte[] recData = new byte[50];
            byte[] sendData = new byte[50];
            bool checksum = false;

            sendData = Common.getByteArray("23 32 40 00 05 5C 00 01 1A 52 4D");

            
            if (sendData.Length < 8) {
                return RETURN_CODE.BAD_DATA;                 
            }
            RETURN_CODE retCode = IDTechComm.sendCommand(sendData, ref recData, checksum, "");
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return retCode;
            }
            if (recData.Length >= 9) {
                if (recData[8] == 0x1A || recData.Length == 10) {
                    option = recData[9];
                }
                else {
                    return RETURN_CODE.UNKNOWN_ERROR;
                }
            }
            return retCode;
        }
        /// <summary>
        /// msr_getSetting logic with setting byte 0x1B and a fixed 11-byte frame.
        /// </summary>
        public static RETURN_CODE msr_getSwipeMaskOption(ref byte option) {

			byte[] recData = new byte[50];
            byte[] sendData = new byte[50];
            bool checksum = false;

            sendData = Common.getByteArray("23 32 40 00 05 5C 00 01 1B 53 4D");

            
            if (sendData.Length < 8) {
                return RETURN_CODE.BAD_DATA;                 
            }
            RETURN_CODE retCode = IDTechComm.sendCommand(sendData, ref recData, checksum, "");
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return retCode;
            }
            if (recData.Length >= 9) {
                if (recData[8] == 0x1B || recData.Length == 10) {
                    option = recData[9];
                }
                else {
                    return RETURN_CODE.UNKNOWN_ERROR;
                }
            }
            return retCode;
        }

        /// <summary>
        /// Writes one value byte to a setting with a 10-byte frame: setting, then val, each as two
        /// hex digits. For example, setting 0x0E with val 1 ends the frame with 0E 01.
        /// </summary>
        public static RETURN_CODE msr_setSetting(byte setting, byte val) {

            byte[] recData = new byte[50];
            byte[] sendData = new byte[50];
            bool checksum = false;
 
            sendData = Common.getByteArray("23 32 40 00 06 5C 01 02 " +
            
            setting.ToString("X2") + " " + val.ToString("X2"));         

            if (sendData.Length < 8) {
                return RETURN_CODE.BAD_DATA;                 
            }

            RETURN_CODE retCode = IDTechComm.sendCommand(sendData, ref recData, checksum, "");
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return retCode;
            }

            if (recData[5] != (byte)((int)retCode >> 8)) {
                if (recData.Length == 10 || recData.Length == 11) {
                    if (recData[7] == 0)
                        return (RETURN_CODE)((recData[8] << 8) + recData[9]);
                }

                return RETURN_CODE.UNKNOWN_ERROR;
            }
            return retCode;
        }
        /// <summary>
        /// Writes a byte-array setting. The frame carries setting, then len + 1, then len, then the
        /// bytes; a 3-byte val adds 04 03 followed by those three bytes. A null val returns
        /// DEV_NULL before anything is sent.
        /// </summary>
        public static RETURN_CODE msr_setSetting(byte setting, byte[] val) {

            byte[] recData = new byte[50];
            byte[] sendData = new byte[50];
            bool checksum = false;
            if (val == null)
                return RETURN_CODE.DEV_NULL;
            int len = val.Length;
            sendData = Common.getByteArray("23 32 40 00 06 5C 01 02 " + setting.ToString("X2") + (len + 1).ToString("X2") +
                len.ToString("X2") + Common.getHexStringFromBytes(val));         

            if (sendData.Length < 8) {
                return RETURN_CODE.BAD_DATA;                 
            }

            RETURN_CODE retCode = IDTechComm.sendCommand(sendData, ref recData, checksum, "");
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return retCode;
            }

            if (recData[5] != (byte)((int)retCode >> 8)) {
                if (recData.Length == 10 || recData.Length == 11) {
                    if (recData[7] == 0)
                        return (RETURN_CODE)((recData[8] << 8) + recData[9]);
                }

                return RETURN_CODE.UNKNOWN_ERROR;
            }
            return retCode;
        }
        /// <summary>
        /// Same frame as msr_setSetting with setting 0x0E and val as the value byte.
        /// </summary>
        public static RETURN_CODE msr_setClearPANID(byte val) {

			byte[] recData = new byte[50];
            byte[] sendData = new byte[50];
            bool checksum = false;

            sendData = Common.getByteArray("23 32 40 00 06 5C 01 02 0E" + val.ToString("X2"));         
                 

            if (sendData.Length < 8) {
                return RETURN_CODE.BAD_DATA;                 
            }

            RETURN_CODE retCode = IDTechComm.sendCommand(sendData, ref recData, checksum, "");
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return retCode;
            }

            if (recData[5] != (byte)((int)retCode >> 8)) {
                if (recData.Length == 10 || recData.Length == 11) {
                    if (recData[7] == 0)
                        return (RETURN_CODE)((recData[8] << 8) + recData[9]);
                }

                return RETURN_CODE.UNKNOWN_ERROR;
            }
            return retCode;
        }
        /// <summary>
        /// true is sent as 0x02 and false as 0x01, after setting byte 0x0F.
        /// </summary>
        public static RETURN_CODE msr_setExpirationMask(bool mask) {

			byte[] recData = new byte[50];
            byte[] sendData = new byte[50];
            bool checksum = false;

            byte bMask = (byte)(mask ? 0x02 : 0x01);
            sendData = Common.getByteArray("23 32 40 00 06 5C 01 02 0F" + bMask.ToString("X2"));

            
            if (sendData.Length < 8) {
                return RETURN_CODE.BAD_DATA;                 
            }

            RETURN_CODE retCode = IDTechComm.sendCommand(sendData, ref recData, checksum, "");
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return retCode;
            }

            if (recData[5] != (byte)((int)retCode >> 8)) {
                if (recData.Length == 10 || recData.Length == 11) {
                    if (recData[7] == 0)
                        return (RETURN_CODE)((recData[8] << 8) + recData[9]);
                }

                return RETURN_CODE.UNKNOWN_ERROR;
            }
            return retCode;
        }
        public static RETURN_CODE msr_setSwipeEncryption(byte encryption) {

			byte[] recData = new byte[50];
            byte[] sendData = new byte[50];
            bool checksum = false;

            // The caller's value is raised by one before sending, e.g. 0 is sent as 01 and 2 as
            // 03.
            byte bEncryption = (byte)(0x01 + encryption);
            sendData = Common.getByteArray("23 32 40 00 06 5C 01 02 10" + bEncryption.ToString("X2"));

            
            if (sendData.Length < 8) {
                return RETURN_CODE.BAD_DATA;                 
            }

            RETURN_CODE retCode = IDTechComm.sendCommand(sendData, ref recData, checksum, "");
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return retCode;
            }

            if (recData[5] != (byte)((int)retCode >> 8)) {
                if (recData.Length == 10 || recData.Length == 11) {
                    if (recData[7] == 0)
                        return (RETURN_CODE)((recData[8] << 8) + recData[9]);
                }

                return RETURN_CODE.UNKNOWN_ERROR;
            }
            return retCode;
        }
        public static RETURN_CODE msr_setSwipeForcedEncryptionOption(bool track1, bool track2, bool track3, bool track3card0) {

			byte[] recData = new byte[50];
            byte[] sendData = new byte[50];
            bool checksum = false;

            // Each flag picks one of two amounts, added onto 0x08 rather than OR-ed, so sums can
            // carry into higher bits. All true gives 0x08+0x10+0x08+0x02+0x04 = 0x26; all false
            // gives 0x08+0x20+0x04+0x01+0x03 = 0x30. The result is sent after setting byte 0x1A.
            byte bOption = 0x08;
            bOption += (byte)(track1 ? 0x10 : 0x20);
            bOption += (byte)(track2 ? 0x08 : 0x04);
            bOption += (byte)(track3 ? 0x02 : 0x01);
            bOption += (byte)(track3card0 ? 0x04 : 0x03);

            sendData = Common.getByteArray("23 32 40 00 06 5C 01 02 1A" + bOption.ToString("X2"));

            
            if (sendData.Length < 8) {
                return RETURN_CODE.BAD_DATA;                 
            }

            RETURN_CODE retCode = IDTechComm.sendCommand(sendData, ref recData, checksum, "");
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return retCode;
            }

            if (recData[5] != (byte)((int)retCode >> 8)) {
                if (recData.Length == 10 || recData.Length == 11) {
                    if (recData[7] == 0)
                        return (RETURN_CODE)((recData[8] << 8) + recData[9]);
                }

                return RETURN_CODE.UNKNOWN_ERROR;
            }
            return retCode;
        }
        public static RETURN_CODE msr_setSwipeMaskOption(bool track1, bool track2, bool track3) {

			byte[] recData = new byte[50];
            byte[] sendData = new byte[50];
            bool checksum = false;

            // Same additive scheme without the fourth flag: all true gives 0x22 and all false
            // 0x2D. The result is sent after setting byte 0x1B.
            byte bOption = 0x08;
            bOption += (byte)(track1 ? 0x10 : 0x20);
            bOption += (byte)(track2 ? 0x08 : 0x04);
            bOption += (byte)(track3 ? 0x02 : 0x01);

            sendData = Common.getByteArray("23 32 40 00 06 5C 01 02 1B" + bOption.ToString("X2"));

            
            if (sendData.Length < 8) {
                return RETURN_CODE.BAD_DATA;                 
            }

            RETURN_CODE retCode = IDTechComm.sendCommand(sendData, ref recData, checksum, "");
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return retCode;
            }

            if (recData[5] != (byte)((int)retCode >> 8)) {
                if (recData.Length == 10 || recData.Length == 11) {
                    if (recData[7] == 0)
                        return (RETURN_CODE)((recData[8] << 8) + recData[9]);
                }

                return RETURN_CODE.UNKNOWN_ERROR;
            }
            return retCode;
        }

        /// <summary>
        /// Fetches stored card data with an 8-byte query and checks the reply like the setters do.
        /// It then parses the reply into a new IDTTransactionData, which replaces whatever card
        /// referred to.
        /// </summary>
        public static RETURN_CODE msr_getMSRData(ref IDTTransactionData card) {
            // A 320-byte initial buffer for the card reply.
            byte[] recData = new byte[320];
            byte[] sendData = Common.getByteArray("23 23 40 00 02 01 0E 01");
            bool checksum = false;
            if (sendData.Length < 8) {
                return RETURN_CODE.BAD_DATA;
            }
            RETURN_CODE retCode = IDTechComm.sendCommand(sendData, ref recData, checksum, "");
            // A null reply leads to one retry of the same frame; a second null returns
            // DATA_SND_OR_RECV_NULL.
            if (recData == null)
                retCode = IDTechComm.sendCommand(sendData, ref recData, checksum, "");

            if (recData == null)
                return RETURN_CODE.DATA_SND_OR_RECV_NULL;
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return retCode;
            }
            if (recData[5] != (byte)((int)retCode >> 8)) {
                if (recData.Length == 10 || recData.Length == 11) {
                    if (recData[7] == 0)
                        return (RETURN_CODE)((recData[8] << 8) + recData[9]);
                }

                return RETURN_CODE.UNKNOWN_ERROR;
            }

            card = new IDTTransactionData(null);

            // When allowEncrypt is set, the lowest bit of each even-indexed byte is flipped before
            // the frame is cut out, header included. For example, 0x41 becomes 0x40 and 0x40
            // becomes 0x41; odd-indexed bytes are unchanged.
            if (IDT_Device.allowEncrypt == true) {
                for (int i = 0; i < recData.Length; i = i + 2) {
                    recData[i] = (byte)(recData[i] ^ 1);
                }
            }

            // The card frame follows the 8-byte head (23 23 40 00 02 <status> 0E 01).
            byte[] frame = new byte[recData.Length - 8];
            // Example: a 100-byte reply gives a 92-byte frame starting at reply byte 8. It is
            // passed to the parser with false as its last argument.
            Buffer.BlockCopy(recData, 8, frame, 0, frame.Length);
            Common.parserEnhancedEncryptionMSRFormat(card, frame, false);

            return retCode;
        }

        /// <summary>
        /// Sends an 8-byte frame and applies the same error-reply check as msr_captureMode, with
        /// the error form recognised in 10- or 11-byte replies.
        /// </summary>
        public static RETURN_CODE msr_clearMSRData() {
            byte[] sendData = Common.getByteArray("23 23 40 00 03 18 0A 00");
            byte[] recData = new byte[50];
            bool checksum = false;
            if (sendData.Length < 8) {
                return RETURN_CODE.BAD_DATA;                 
            }
            RETURN_CODE retCode = IDTechComm.sendCommand(sendData, ref recData, checksum, "");
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return retCode;
            }
            if (recData[5] != (byte)((int)retCode >> 8)) {
                if (recData.Length == 10 || recData.Length == 11) {
                    if (recData[7] == 0)
                        return (RETURN_CODE)((recData[8] << 8) + recData[9]);
                }

                return RETURN_CODE.UNKNOWN_ERROR;
            }
            return retCode;
        }
        #endregion
    }
}
