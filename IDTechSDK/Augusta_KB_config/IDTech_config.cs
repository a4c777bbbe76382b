/*
 * Configures a device by building short byte commands, sending them, and turning the replies into
 * RETURN_CODE values and ref outputs. It covers key slots, MAC addresses, Bluetooth, Ethernet and
 * Wi-Fi settings, PAN masking, track format, a white list, date and time, serial and model
 * numbers, LEDs, beeper, encryption flags, baud rate and swipe settings. Most static methods send
 * through IDTechComm.sendCommand directly. Those taking an ip instead get a connection from
 * Profile.getComm and call a private instance method, on the object classDict keeps for that ip,
 * which sends with executeCommand. Many reply parsers move their offsets by 5 when the reply
 * starts with the AAMLCOMM.DEF_CMD0 or DEF_CMD1 bytes, and treat a nonzero status byte as an error
 * mapped by Common.getIDGError. The LED, beeper, encryption and baud methods also write what they
 * set or read into IDT_Device state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using IDTechSDK;

namespace Augusta_KB_config
{
    /// <summary>
    /// Has no instance fields; the private instance methods are reached through the object that
    /// classDict returns for an ip.
    /// </summary>
    class IDTech_config
    {
        /// <summary>
        /// Map from ip key to instance, created on first use. It is read and written only inside
        /// the lock in classDict.
        /// </summary>
        private static Dictionary<string, IDTech_config> _classDict = null;

        /// <summary>
        /// Shared lock object for _classDict, so creating the map and the check-then-add step
        /// cannot interleave between threads.
        /// </summary>
        private static object dictLock = new object();

        /// <summary>
        /// Returns the instance for ip, creating it on first request. The key is "" when
        /// IDT_Device.singleClassInstance is true, so every ip then shares one instance. The key is
        /// also "" when ip is null or empty; otherwise the ip string itself is the key. Everything
        /// runs inside the lock, so concurrent callers with the same key get the same object.
        /// </summary>
        public static IDTech_config classDict(string ip)
        {
            lock (dictLock)
            {
                if (IDT_Device.singleClassInstance)
                    ip = "";
                else if ((ip == null) || (ip.Length == 0))
                    ip = "";

                if (_classDict == null)
                    _classDict = new Dictionary<string, IDTech_config>();

                // ContainsKey and Add run as one step under the lock, so Add never meets a key
                // that is already present.
                if (!_classDict.ContainsKey(ip))
                {
                    IDTech_config newInstance = new IDTech_config();
                    _classDict.Add(ip, newInstance);

                    return newInstance;
                }
                else
                    return _classDict[ip];
            }
        }

        public static String DLL_Version()
        {
            var productName = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductName;
            var version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
            return string.Format("{0} Version: {1}", productName, version);
        }

        /// <summary>
        /// Sends a fixed request. On success it fills mNumber with the ASCII decoding of the whole
        /// reply buffer, header bytes included, when the reply is longer than 11 bytes.
        /// </summary>
        public static RETURN_CODE config_getModelNumber(ref string mNumber)
        {
            byte[] recvBuffer = new byte[256];
            byte[] cmd = new byte[5];
            bool bDisableTimeout = false;

            // The hex string gives the six bytes 00 02 00 05 04 00, so the length check below
            // passes.
            cmd = Common.getByteArray("000200050400");
            if ( cmd.Length < 6)
                return RETURN_CODE.DLL_ARG_ERROR;

            RETURN_CODE rt = IDTechComm.sendCommand(cmd, ref recvBuffer, bDisableTimeout);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            // A reply of 11 bytes or fewer is an error unless it starts with 0x04 and has at least
            // 4 bytes. In that case rt is returned and mNumber keeps the value it had.
            if (recvBuffer.Length > 11)
                mNumber = Encoding.ASCII.GetString(recvBuffer);
            else if ((recvBuffer[0] != 0x04) || (recvBuffer.Length < 4))
                return RETURN_CODE.IDG_RETURN_CODE_ERROR;

            return rt;
        }

        /// <summary>
        /// Stores which key slot the PIN key uses, via command 0x20. The slot must be 1 to 255, so
        /// the (byte) cast below keeps the value unchanged.
        /// </summary>
        public static RETURN_CODE config_setPINKeySlot(int slot)
        {
            byte[] response = new byte[5];

            if ((slot < 1) || (slot > 255))
                return RETURN_CODE.DLL_ARG_ERROR;

            // The frame is a big-endian data length, the bytes 0x00 0x20, then the data; here 0x00
            // 0x01 counts the single slot byte. Slot 7 gives 00 01 00 20 07.
            byte[] cmd = new byte[5] { 0x00, 0x01, 0x00, 0x20, (byte)slot };
            if (response.Length < 5)
                return RETURN_CODE.DLL_ARG_ERROR;

            // response is pointed at the request array and sent, while cmd is passed by ref to
            // take the reply. From here on, cmd is read as the reply.
            response = cmd;
            RETURN_CODE rt = IDTechComm.sendCommand(response, ref cmd, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            // When the first reply byte equals AAMLCOMM.DEF_CMD0, or the second equals DEF_CMD1,
            // the status and error offsets below move by pay = 5. For example, the status is then
            // read from byte 6 instead of byte 1.
            int pay = 0;
            if (cmd.Length > 4)
            {
                if (cmd[0] == AAMLCOMM.DEF_CMD0 || cmd[1] == AAMLCOMM.DEF_CMD1)
                    pay = 5;
            }

            // A nonzero status byte at 1 + pay ends the call with the code Common.getIDGError
            // builds from byte 3 and byte 4 + pay. A zero status returns RETURN_CODE_OK, not the
            // DO_SUCCESS value from the send.
            if (cmd != null && cmd.Length > 1 && cmd[1 + pay] != 0)
                return Common.getIDGError(cmd[3], cmd[4 + pay]);

            rt = RETURN_CODE.RETURN_CODE_OK;
            return rt;
        }

        /// <summary>
        /// Sends command 0x21 with one zero data byte. After the usual pay and status checks, it
        /// reads the slot from the reply.
        /// </summary>
        public static RETURN_CODE config_getPINKeySlot(ref int slot)
        {
            byte[] response = new byte[6];
            byte[] cmd = new byte[5] { 0x00, 0x01, 0x00, 0x21, 0x00 };
            if (cmd.Length < 5)
                return RETURN_CODE.DLL_ARG_ERROR;

            RETURN_CODE rt = IDTechComm.sendCommand(cmd, ref response, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            int pay = 0;
            if (response.Length > 5)
            {
                if (response[0] == AAMLCOMM.DEF_CMD0 || response[1] == AAMLCOMM.DEF_CMD1)
                    pay = 5;
            }

            if (response != null && response.Length > 1 && response[1 + pay] != 0)
                return Common.getIDGError(response[3], response[4 + pay]);

            // Byte 5 is read at a fixed position, not shifted by pay. slot is written only when
            // both the send and the status check pass.
            slot = response[5];
            return rt;
        }

        /// <summary>
        /// Same flow as config_setPINKeySlot, with command 0x22. The slot must be 1 to 255, request
        /// and reply share cmd through the by-ref call, and a zero status gives RETURN_CODE_OK.
        /// </summary>
        public static RETURN_CODE config_setDataKeySlot(int slot)
        {
            byte[] response = new byte[5];

            if ((slot < 1) || (slot > 255))
                return RETURN_CODE.DLL_ARG_ERROR;

            byte[] cmd = new byte[5] { 0x00, 0x01, 0x00, 0x22, (byte)slot };
            if (response.Length < 5)
                return RETURN_CODE.DLL_ARG_ERROR;

            response = cmd;
            RETURN_CODE rt = IDTechComm.sendCommand(response, ref cmd, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            int pay = 0;
            if (cmd.Length > 4)
            {
                if (cmd[0] == AAMLCOMM.DEF_CMD0 || cmd[1] == AAMLCOMM.DEF_CMD1)
                    pay = 5;
            }

            if (cmd != null && cmd.Length > 1 && cmd[1 + pay] != 0)
                return Common.getIDGError(cmd[3], cmd[4 + pay]);

            rt = RETURN_CODE.RETURN_CODE_OK;
            return rt;
        }

        /// <summary>
        /// Same flow as config_getPINKeySlot, with command 0x23, returning reply byte 5 as the
        /// slot.
        /// </summary>
        public static RETURN_CODE config_getDataKeySlot(ref int slot)
        {
            byte[] response = new byte[6];
            byte[] cmd = new byte[5] { 0x00, 0x01, 0x00, 0x23, 0x00 };
            if (cmd.Length < 5)
                return RETURN_CODE.DLL_ARG_ERROR;

            RETURN_CODE rt = IDTechComm.sendCommand(cmd, ref response, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            int pay = 0;
            if (response.Length > 5)
            {
                if (response[0] == AAMLCOMM.DEF_CMD0 || response[1] == AAMLCOMM.DEF_CMD1)
                    pay = 5;
            }

            if (response != null && response.Length > 1 && response[1 + pay] != 0)
                return Common.getIDGError(response[3], response[4 + pay]);

            slot = response[5];
            return rt;
        }

        /// <summary>
        /// Sends command 0x24 and copies the length-prefixed slot status block from the reply into
        /// a new keyslots array.
        /// </summary>
        public static RETURN_CODE config_getStatusKeySlots(ref byte[] keyslots)
        {
            byte[] response = new byte[512];
            byte[] cmd = new byte[5] { 0x00, 0x01, 0x00, 0x24, 0x00 };
            if (cmd.Length < 5)
                return RETURN_CODE.DLL_ARG_ERROR;

            RETURN_CODE rt = IDTechComm.sendCommand(cmd, ref response, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            int pay = 0;
            if (response.Length > 5)
            {
                if (response[0] == AAMLCOMM.DEF_CMD0 || response[1] == AAMLCOMM.DEF_CMD1)
                    pay = 5;
            }

            if (response != null && response.Length > 1 && response[1 + pay] != 0)
                return Common.getIDGError(response[3], response[4 + pay]);

            if (response.Length < pay + 8)
                return RETURN_CODE.IDG_RETURN_CODE_ERROR;

            // The length is read big-endian from the fixed bytes 6 and 7, and must fit in what
            // follows offset pay + 8. For example, 0x00 0x10 gives 16, which needs a reply of at
            // least pay + 24 bytes.
            int slotsLen = response[6] * 256 + response[7];
            if (slotsLen > response.Length - pay - 8)
                return RETURN_CODE.IDG_RETURN_CODE_ERROR;

            keyslots = new byte[slotsLen];
            Array.Copy(response, pay + 8, keyslots, 0, keyslots.Length);
            return rt;
        }

        /// <summary>
        /// Asks for details of one key slot with command 0x25. Index 2 or 3 needs a slot from 1 to
        /// 255, index 4 or 5 needs slot 0, and any other index is rejected before anything is sent.
        /// The length-prefixed block at pay + 8 is returned in keyslot.
        /// </summary>
        public static RETURN_CODE config_getKeySlotInfo(int index, int slot, ref byte[] keyslot)
        {
            if ((index != 0x02) && (index != 0x03) && (index != 0x04) && (index != 0x05))
                return RETURN_CODE.DLL_ARG_ERROR;

            if ((index == 0x02) || (index == 0x03))
            {
                if ((slot < 0x01) || (slot > 0xFF))
                    return RETURN_CODE.DLL_ARG_ERROR;
            }
            else if (slot != 0x00)
                return RETURN_CODE.DLL_ARG_ERROR;

            // There are two data bytes, index then slot, so the length field is 0x00 0x02. Index 2
            // with slot 5 sends 00 02 00 25 02 05.
            byte[] cmd1 = new byte[6] { 0x00, 0x02, 0x00, 0x25, (byte)index, (byte)slot };
            byte[] response = new byte[512];
            if (response.Length < 6)
                return RETURN_CODE.DLL_ARG_ERROR;

            // As in the key slot setters, the request goes out through response while cmd1 takes
            // the reply by ref.
            response = cmd1;
            RETURN_CODE rt = IDTechComm.sendCommand(response, ref cmd1, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            int pay = 0;
            if (cmd1.Length > 4)
            {
                if (cmd1[0] == AAMLCOMM.DEF_CMD0 || cmd1[1] == AAMLCOMM.DEF_CMD1)
                    pay = 5;
            }

            if (cmd1 != null && cmd1.Length > 1 && cmd1[1 + pay] != 0)
                return Common.getIDGError(cmd1[3], cmd1[4 + pay]);

            if (cmd1.Length < pay + 8)
                return RETURN_CODE.IDG_RETURN_CODE_ERROR;

            // Same bounds rule as in config_getStatusKeySlots: the length comes from bytes 6 and
            // 7, the data starts at pay + 8, and a length that would run past the reply is
            // rejected.
            int slotLen = cmd1[6] * 256 + cmd1[7];
            if (slotLen > cmd1.Length - pay - 8)
                return RETURN_CODE.IDG_RETURN_CODE_ERROR;

            keyslot = new byte[slotLen];
            Array.Copy(cmd1, pay + 8, keyslot, 0, keyslot.Length);
            return rt;
        }

        /// <summary>
        /// Writes a six-byte MAC address with command 0x30. A null address, or one of any other
        /// length, is rejected before sending.
        /// </summary>
        public static RETURN_CODE config_setEthernetMACAddress(byte[] address)
        {
            byte[] response = new byte[5];
            byte[] cmd = new byte[512];
            if ((address == null) || (address.Length != 6))
                return RETURN_CODE.DLL_ARG_ERROR;

            if (cmd.Length < 6)
                return RETURN_CODE.DLL_ARG_ERROR;

            // 0x00 0x06 counts the six address bytes appended after 0x00 0x30, giving a ten-byte
            // request.
            cmd = new byte[] { 0x00, 0x06, 0x00, 0x30 }.Concat(address).ToArray();
            RETURN_CODE rt = IDTechComm.sendCommand(cmd, ref response, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            int pay = 0;
            if (response.Length > 4)
            {
                if (response[0] == AAMLCOMM.DEF_CMD0 || response[1] == AAMLCOMM.DEF_CMD1)
                    pay = 5;
            }

            if (response != null && response.Length > 1 && response[1 + pay] != 0)
                return Common.getIDGError(response[3], response[4 + pay]);

            rt = RETURN_CODE.RETURN_CODE_OK;
            return rt;
        }

        /// <summary>
        /// Reads the Ethernet MAC by passing option 0x01 to config_getMACAddress on the instance
        /// for this ip. The Wi-Fi and BLE readers below differ only in using option 0x02 and 0x03.
        /// </summary>
        public static RETURN_CODE config_getEthernetMACAddress(ref byte[] address, string ip)
        {
            // An empty ip is replaced with IDT_Device._ip. A null ip is passed on unchanged, and
            // classDict then files it under the "" key.
            if (ip != null)
                if (ip.Length == 0)
                    ip = IDT_Device._ip;

            // If there is no connection for this device type, interface and ip, the call ends
            // before any instance is fetched.
            IDTechComm idtcomm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (idtcomm == null)
                return RETURN_CODE.DLL_OPEN_DEVICE_UNSUCCESSFUL;

            return IDTech_config.classDict(ip).config_getMACAddress(ref address, 0x01, ip, idtcomm);
        }

        /// <summary>
        /// Same path as config_getEthernetMACAddress, with option 0x02 in the request.
        /// </summary>
        public static RETURN_CODE config_getWiFiMACAddress(ref byte[] address, string ip)
        {
            if (ip != null)
                if (ip.Length == 0)
                    ip = IDT_Device._ip;

            IDTechComm idtcomm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (idtcomm == null)
                return RETURN_CODE.DLL_OPEN_DEVICE_UNSUCCESSFUL;

            return IDTech_config.classDict(ip).config_getMACAddress(ref address, 0x02, ip, idtcomm);
        }

        /// <summary>
        /// Same path as config_getEthernetMACAddress, with option 0x03 in the request.
        /// </summary>
        public static RETURN_CODE config_getBLEMACAddress(ref byte[] address, string ip)
        {
            if (ip != null)
                if (ip.Length == 0)
                    ip = IDT_Device._ip;

            IDTechComm idtcomm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (idtcomm == null)
                return RETURN_CODE.DLL_OPEN_DEVICE_UNSUCCESSFUL;

            return IDTech_config.classDict(ip).config_getMACAddress(ref address, 0x03, ip, idtcomm);
        }

        /// <summary>
        /// Sends command 0x31, with data 0x00 and the option byte, on the given connection. It then
        /// copies the six MAC bytes found at pay + 8. address is replaced by a new array only on
        /// success.
        /// </summary>
        private RETURN_CODE config_getMACAddress(ref byte[] address, byte option, string ip, IDTechComm comm)
        {
            byte[] cmd1 = new byte[6] { 0x00, 0x02, 0x00, 0x31, 0x00, option };
            byte[] response = new byte[512];
            if (response.Length < 6)
                return RETURN_CODE.DLL_ARG_ERROR;

            response = cmd1;
            // The request goes out through response while cmd1 takes the reply by ref, as in the
            // static setters.
            RETURN_CODE rt = comm.executeCommand(response, ref cmd1, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            int pay = 0;
            if (cmd1.Length > 4)
            {
                if (cmd1[0] == AAMLCOMM.DEF_CMD0 || cmd1[1] == AAMLCOMM.DEF_CMD1)
                    pay = 5;
            }

            if (cmd1 != null && cmd1.Length > 1 && cmd1[1 + pay] != 0)
                return Common.getIDGError(cmd1[3], cmd1[4 + pay]);

            // The MAC is the 6 bytes from pay+8. A reply too short to hold them is an error.
            if (cmd1.Length < pay + 14)
                return RETURN_CODE.IDG_RETURN_CODE_ERROR;

            address = new byte[6];
            Array.Copy(cmd1, pay + 8, address, 0, 6);
            return rt;
        }

        /// <summary>
        /// Returns true when every char is '0' to '9'. An empty string gives true, and a null
        /// string throws when enumerated, so callers check null and length first.
        /// </summary>
        private static bool IsDigitsOnly(string str)
        {
            foreach (char c in str)
            {
                if (c < '0' || c > '9')
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Sets the Bluetooth name and four-digit password with command 0x32. When name, oldPW and
        /// newPW are all null, it sends the same command with a single 0x00 data byte instead. Any
        /// mix of null and non-null arguments goes through the full checks and fails them.
        /// </summary>
        public static RETURN_CODE config_setBluetoothParameters(string name, string oldPW, string newPW)
        {
            bool disable = false;
            if ((name == null) && (oldPW == null))
                if (newPW == null)
                    disable = true;

            byte[] response = new byte[512];
            byte[] cmd1 = new byte[5] { 0x00, 0x01, 0x00, 0x32, 0x00 };
            byte[] passArgs = null;
            RETURN_CODE rt;

            if (!disable)
            {
                // The name must be 1 to 32 chars, and each password exactly four ASCII digits.
                if ((name == null) || (name.Length == 0) || (name.Length > 32))
                    return RETURN_CODE.DLL_ARG_ERROR;

                if ((oldPW == null) || oldPW.Length != 4)
                    return RETURN_CODE.DLL_ARG_ERROR;

                if ((newPW == null) || (newPW.Length != 4))
                    return RETURN_CODE.DLL_ARG_ERROR;

                if (!IsDigitsOnly(oldPW))
                    return RETURN_CODE.DLL_ARG_ERROR;

                if (!IsDigitsOnly(newPW))
                    return RETURN_CODE.DLL_ARG_ERROR;

                // The size is the name, one terminator, then 4 + 4 digits. For the name "Reader",
                // passArgs is 15 bytes: six name bytes, 0x00, the four old digits and the four new
                // digits. Encoding.ASCII turns each non-ASCII char into one '?' byte, so the byte
                // count matches name.Length.
                passArgs = new byte[9 + name.Length];
                int len = 0;
                byte[] temp = Encoding.ASCII.GetBytes(name);
                Array.Copy(temp, 0, passArgs, len, temp.Length);
                len += temp.Length;

                passArgs[len++] = (byte)0;

                temp = Encoding.ASCII.GetBytes(oldPW);
                Array.Copy(temp, 0, passArgs, len, temp.Length);
                len += temp.Length;

                temp = Encoding.ASCII.GetBytes(newPW);
                Array.Copy(temp, 0, passArgs, len, temp.Length);
                len += temp.Length;
                // The one-byte length fits because passArgs is at most 41 bytes. "Reader" gives
                // the header 00 0F 00 32 and a 19-byte request.
                cmd1 = new byte[] { 0x00, (byte)passArgs.Length, 0x00, 0x32 }.Concat(passArgs).ToArray();
            }

            if (cmd1.Length < 5)
                return RETURN_CODE.DLL_ARG_ERROR;

            rt = IDTechComm.sendCommand(cmd1, ref response, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            int pay = 0;
            if (response.Length > 4)
            {
                if (response[0] == AAMLCOMM.DEF_CMD0 || response[1] == AAMLCOMM.DEF_CMD1)
                    pay = 5;
            }

            if (response != null && response.Length > 1 && response[1 + pay] != 0)
                return Common.getIDGError(response[3], response[4 + pay]);

            rt = RETURN_CODE.RETURN_CODE_OK;
            return rt;
        }

        /// <summary>
        /// Sends command 0x33. With isStatic false, the data is one 0x00 byte. With isStatic true,
        /// it is the ASCII string "01;" followed by address, subnet, gateway and dns, each ended by
        /// ';'. Returns the send result when the reply status is zero.
        /// </summary>
        public static RETURN_CODE config_setNetworkConfiguration(bool isStatic, string address, string subnet, string gateway, string dns)
        {
            byte[] cmd1 = new byte[5] { 0x00, 0x01, 0x00, 0x33, 0x00 };
            byte[] response = new byte[512];
            RETURN_CODE rt;

            if (isStatic)
            {
                // Null fields become empty, so they still hold their place between the semicolons.
                if (address == null)
                    address = "";

                if (subnet == null)
                    subnet = "";

                if (gateway == null)
                    gateway = "";

                if (dns == null)
                    dns = "";

                // With all four fields null, data is "01;;;;;", seven chars, so the header below
                // becomes 00 07 00 33.
                String data = "01;" + address + ";" + subnet + ";" + gateway + ";" + dns + ";";
                // The big-endian length uses data.Length, which equals the byte count because
                // ASCII encodes one byte per char.
                cmd1 = new byte[] { (byte)(data.Length >> 8), (byte)data.Length, 0x00, 0x33 }.Concat(Encoding.ASCII.GetBytes(data)).ToArray();
            }

            if (cmd1.Length < 5)
                return RETURN_CODE.DLL_ARG_ERROR;

            rt = IDTechComm.sendCommand(cmd1, ref response, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            int pay = 0;
            if (response.Length > 4)
            {
                if (response[0] == AAMLCOMM.DEF_CMD0 || response[1] == AAMLCOMM.DEF_CMD1)
                    pay = 5;
            }

            if (response != null && response.Length > 1 && response[1 + pay] != 0)
                return Common.getIDGError(response[3], response[4 + pay]);

            return rt;
        }

        /// <summary>
        /// Sends command 0x35 with "mode;ssid;password;address;subnet;gateway;" in ASCII. The
        /// lengths are checked first: ssid 1 to 32, password 1 to 64, and address, subnet and
        /// gateway 1 to 15 chars each. mode is not checked.
        /// </summary>
        public static RETURN_CODE config_setWifiConfig(string mode, string ssid, string password, string address, string subnet, string gateway)
        {
            // A null among these throws a NullReferenceException when .Length is read, rather than
            // returning DLL_ARG_ERROR.
            if (ssid.Length == 0 || ssid.Length > 32 
                || password.Length == 0 || password.Length > 64
                || address.Length == 0 || address.Length > 15
                || subnet.Length == 0 || subnet.Length > 15
                || gateway.Length == 0 || gateway.Length > 15)
                return RETURN_CODE.DLL_ARG_ERROR;

            byte[] cmd = new byte[5];
            byte[] response = new byte[512];
            RETURN_CODE rt;
            String data = mode + ";" + ssid + ";" + password + ";" + address + ";" + subnet + ";" + gateway + ";";
            // The two-byte big-endian length lets the string exceed 255 chars. With the limits
            // above, it holds at most 141 field chars, six separators and the mode.
            cmd = new byte[] { (byte)(data.Length >> 8), (byte)data.Length, 0x00, 0x35 }.Concat(Encoding.ASCII.GetBytes(data)).ToArray();

            if (cmd.Length < 5)
                return RETURN_CODE.DLL_ARG_ERROR;

            rt = IDTechComm.sendCommand(cmd, ref response, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            int pay = 0;
            if (response.Length > 4)
            {
                if (response[0] == AAMLCOMM.DEF_CMD0 || response[1] == AAMLCOMM.DEF_CMD1)
                    pay = 5;
            }

            if (response != null && response.Length > 1 && response[1 + pay] != 0)
                return Common.getIDGError(response[3], response[4 + pay]);

            return rt;
        }

        /// <summary>
        /// Sends command 0x36 and splits the reply into a mode byte and up to five zero-terminated
        /// text fields. The ref outputs stay untouched when the length at bytes 6 and 7 is zero. A
        /// field that is never reached comes back as null.
        /// </summary>
        public static RETURN_CODE config_getWifiConfig(ref byte mode, ref string ssid, ref string password, ref string address, ref string subnet, ref string gateway)
        {
            byte[] response = new byte[512];
            byte[] cmd1 = new byte[6] { 0x00, 0x02, 0x00, 0x36, 0x00, 0x00 };
            if (cmd1.Length < 6)
                return RETURN_CODE.DLL_ARG_ERROR;

            RETURN_CODE rt = IDTechComm.sendCommand(cmd1, ref response, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            int pay = 0;
            if (response.Length > 4)
            {
                if (response[0] == AAMLCOMM.DEF_CMD0 || response[1] == AAMLCOMM.DEF_CMD1)
                    pay = 5;
            }

            if (response != null && response.Length > 1 && response[1 + pay] != 0)
                return Common.getIDGError(response[3], response[4 + pay]);

            rt = RETURN_CODE.RETURN_CODE_OK;

            if (response[6] * 256 + response[7] == 0)
                return rt;
            
            // Offsets are fixed and not moved by pay: byte 8 is the mode, and the first field
            // starts at byte 9.
            mode = response[8];
            int start = 9;
            int pos = 10;
            string[] data = new string[5];
            int data_index = 0;

            // Each pass scans from pos to the next 0x00, takes start to pos as one field, then
            // steps past the zero. Because pos starts at 10, the first scan begins one byte after
            // that field's start. The loop ends after five fields or at the end of the response
            // buffer.
            while ((pos < response.Length) && (data_index < data.Length))
            {
                while (pos < response.Length && response[pos] != 0x00)
                    pos++;

                byte[] field = new byte[pos - start];
                Array.Copy(response, start, field, 0, field.Length);

                pos += 1;
                start = pos;
                // Each byte is written as two hex digits, then parsed back into a char with the
                // same code, so bytes map one to one onto chars. For example, 0x41 0x42 becomes
                // "4142" and then "AB".
                var hexString = new StringBuilder(field.Length * 2);
                foreach (byte b in field)
                    hexString.AppendFormat("{0:x2}", b);

                string s = hexString.ToString();
                string t = string.Empty;

                for (int i = 0; i < s.Length; i += 2)
                {
                    char converted = Convert.ToChar(Convert.ToUInt32(s.Substring(i, 2), 16));
                    t += converted.ToString();
                }
                data[data_index] = t;
                data_index++;
            }

            // data holds null in any slot the loop did not reach, and that null is what the
            // matching ref output receives.
            ssid = data[0];
            password = data[1];
            address = data[2];
            subnet = data[3];
            gateway = data[4];

            return rt;
        }

        /// <summary>
        /// Sends command 0x37 with a 0x00 byte followed by mode in ASCII. mode "1" gives 00 02 00
        /// 37 00 31; a null mode throws on mode.Length.
        /// </summary>
        public static RETURN_CODE config_setWirelessWorkMode(string mode)
        {
            byte[] response = new byte[512];
            byte[] cmd1 = new byte[] { 0x00, (byte)(mode.Length + 1), 0x00, 0x37, 0x00 }.Concat(Encoding.ASCII.GetBytes(mode)).ToArray();
            // An empty mode leaves only five bytes, which this check rejects as DLL_ARG_ERROR.
            if (cmd1.Length < 6)
                return RETURN_CODE.DLL_ARG_ERROR;

            RETURN_CODE rt = IDTechComm.sendCommand(cmd1, ref response, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            int pay = 0;
            if (response.Length > 4)
            {
                if (response[0] == AAMLCOMM.DEF_CMD0 || response[1] == AAMLCOMM.DEF_CMD1)
                    pay = 5;
            }

            if (response != null && response.Length > 1 && response[1 + pay] != 0)
                return Common.getIDGError(response[3], response[4 + pay]);

            return rt;
        }

        /// <summary>
        /// Sends command 0x38. After the status check, it returns reply byte 8 as the mode, read at
        /// a fixed offset.
        /// </summary>
        public static RETURN_CODE config_getWirelessWorkMode(ref byte mode)
        {
            byte[] response = new byte[512];
            byte[] cmd = new byte[6] { 0x00, 0x02, 0x00, 0x38, 0x00, 0x00 };
            if (cmd.Length < 6)
                return RETURN_CODE.DLL_ARG_ERROR;

            RETURN_CODE rt = IDTechComm.sendCommand(cmd, ref response, true);

            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            int pay = 0;
            if (response.Length > 4)
            {
                if (response[0] == AAMLCOMM.DEF_CMD0 || response[1] == AAMLCOMM.DEF_CMD1)
                    pay = 5;
            }

            if (response != null && response.Length > 1 && response[1 + pay] != 0)
                return Common.getIDGError(response[3], response[4 + pay]);

            rt = RETURN_CODE.RETURN_CODE_OK;
            mode = response[8];
            return rt;
        }

        /// <summary>
        /// Sends command 0x34, then reads the static flag and the ';'-separated address, subnet,
        /// gateway and dns from the reply.
        /// </summary>
        public static RETURN_CODE config_getNetworkConfiguration(ref bool isStatic, ref string address, ref string subnet, ref string gateway, ref string dns)
        {
            byte[] response = new byte[512];
            byte[] cmd = new byte[6] { 0x00, 0x02, 0x00, 0x34, 0x00, 0x00 };
            if (cmd.Length < 6)
                return RETURN_CODE.DLL_ARG_ERROR;

            RETURN_CODE rt = IDTechComm.sendCommand(cmd, ref response, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            int pay = 0;
            // A reply shorter than 8 bytes is reported as DLL_ARG_ERROR before any offset is read.
            if (response == null || response.Length < 8)
                return RETURN_CODE.DLL_ARG_ERROR;

            if (response.Length > 4)
            {
                if (response[0] == AAMLCOMM.DEF_CMD0 || response[1] == AAMLCOMM.DEF_CMD1)
                    pay = 5;
            }

            if (response != null && response.Length > 1 && response[1 + pay] != 0)
                return Common.getIDGError(response[3], response[4 + pay]);

            rt = RETURN_CODE.RETURN_CODE_OK;
            if (response.Length < 10 || response.Length < 8 + pay)
                return RETURN_CODE.IDG_RETURN_CODE_ERROR;

            // Byte 9 equal to 0x01 means static; any other value gives false.
            isStatic = response[9] == (byte)0x01;

            // The info length is the big-endian field at 6+pay minus the 3 bytes 8 to 10 that
            // hold the flag, and the info follows them from 11+pay. For example, 0x00 0x20 gives
            // 29 bytes. A negative result or one longer than the buffer is rejected before the copy.
            int infoLen = (response[6 + pay] * 256 + response[7 + pay]) - 3;
            if (infoLen < 0 || infoLen > response.Length - 11 - pay)
                return RETURN_CODE.IDG_RETURN_CODE_ERROR;

            byte[] info = new byte[infoLen];
            Array.Copy(response, 11 + pay, info, 0, info.Length);

            // Every third byte of info, starting at index 0, is changed from 0x00 to 0x05 before
            // decoding. Zeros at other positions stay as they are.
            for (int i = 0; i < info.Length; i += 3)
                if (info[i] == (byte)0x00)
                    info[i] = (byte)0x05;

            // The text is decoded as UTF-8 and split on ';'.
            string info2 = Encoding.UTF8.GetString(info);

            char[] delimiters = new[] { ';' };
            string[] data = info2.Split(delimiters);

            // Each output is set only if the split produced that many parts, so a reply with no
            // ';' sets only address. Parts after the fourth are ignored.
            if (data.Length >= 1)
                address = data[0];
            if (data.Length >= 2)
                subnet = data[1];
            if (data.Length >= 3)
                gateway = data[2];
            if (data.Length >= 4)
                dns = data[3];

            return rt;
        }

        /// <summary>
        /// Resolves the ip and connection the same way as the MAC readers, and forwards the masking
        /// settings to the instance method.
        /// </summary>
        public static RETURN_CODE config_setMasking(byte prePAN, byte postPAN, byte asciiMask, byte hexMask, bool maskExp, string ip = "")
        {
            if (ip != null)
                if (ip.Length == 0)
                    ip = IDT_Device._ip;

            IDTechComm idtcomm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (idtcomm == null)
                return RETURN_CODE.DLL_OPEN_DEVICE_UNSUCCESSFUL;

            return IDTech_config.classDict(ip).config_setMasking(prePAN, postPAN, asciiMask, hexMask, maskExp, ip, idtcomm);
        }

        /// <summary>
        /// Checks that prePAN and postPAN are at most 8 (a byte is never below 0), asciiMask is
        /// 0x11 to 0x55 and hexMask is 0x20 to 0x40. It then sends command 0x12 on this connection.
        /// </summary>
        private RETURN_CODE config_setMasking(byte prePAN, byte postPAN, byte asciiMask, byte hexMask, bool maskExp, string ip, IDTechComm comm)
        {
            if ((prePAN < 0x00) || (prePAN > 0x08))
                return RETURN_CODE.DLL_ARG_ERROR;

            if ((postPAN < 0x00) || (postPAN > 0x08))
                return RETURN_CODE.DLL_ARG_ERROR;

            if ((asciiMask < 0x11) || (asciiMask > 0x55))
                return RETURN_CODE.DLL_ARG_ERROR;

            if ((hexMask < 0x20) || (hexMask > 0x40))
                return RETURN_CODE.DLL_ARG_ERROR;

            // Nine data bytes follow 0x00 0x12: 00 07 02 02, the four settings and a final flag
            // byte. prePAN 4, postPAN 4, asciiMask 0x30 and hexMask 0x2A end the request with 04
            // 04 30 2A 01.
            byte[] cmd1 = new byte[13] { 0x00, 0x09, 0x00, 0x12, 0x00, 0x07, 0x02, 0x02, prePAN, postPAN, asciiMask, hexMask, 0x01 };

            // The last byte is 0x01 by default and 0x00 when maskExp is true. config_getMasking
            // reads 0x00 back as maskExp true.
            if (maskExp)
                cmd1[12] = (byte)0x00;

            byte[] recvBuffer = new byte[512];
            bool bDisableTimeout = false;


            if (recvBuffer.Length < 6)
                return RETURN_CODE.DLL_ARG_ERROR;

            // Request and reply share cmd1 through the by-ref call, as in the other instance
            // methods.
            recvBuffer = cmd1;
            RETURN_CODE rt = comm.executeCommand(recvBuffer, ref cmd1, bDisableTimeout);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            // Replies on this path hold the status in byte 0, with no pay shift. A lone 0x00 is an
            // error, and a nonzero first byte maps bytes 2 and 3 through Common.getIDGError.
            if (cmd1.Length == 1 && cmd1[0] == 0)
                return RETURN_CODE.IDG_RETURN_CODE_ERROR;

            if (cmd1[0] != 0)
                return Common.getIDGError(cmd1[2], cmd1[3]);

            return rt;
        }

        /// <summary>
        /// Resolves the ip and connection like config_setMasking, and fills the five ref outputs
        /// through the instance method.
        /// </summary>
        public static RETURN_CODE config_getMasking(ref byte prePAN, ref byte postPAN, ref byte asciiMask, ref byte hexMask, ref bool maskExp, string ip = "")
        {
            if (ip != null)
                if (ip.Length == 0)
                    ip = IDT_Device._ip;

            IDTechComm idtcomm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (idtcomm == null)
                return RETURN_CODE.DLL_OPEN_DEVICE_UNSUCCESSFUL;

            return IDTech_config.classDict(ip).config_getMasking(ref prePAN, ref postPAN, ref asciiMask, ref hexMask, ref maskExp, ip, idtcomm);
        }

        private RETURN_CODE config_getMasking(ref byte prePAN, ref byte postPAN, ref byte asciiMask, ref byte hexMask, ref bool maskExp, string ip, IDTechComm comm)
        {
            // Command 0x13 with the data 00 01 CF, asking for tag CF.
            byte[] cmd1 = new byte[7] { 0x00, 0x03, 0x00, 0x13, 0x00, 0x01, 0xCF };
            byte[] recvBuffer = new byte[512];
            bool bDisableTimeout = false;


            if (recvBuffer.Length < 6)
                return RETURN_CODE.DLL_ARG_ERROR;

            recvBuffer = cmd1;
            RETURN_CODE rt = comm.executeCommand(recvBuffer, ref cmd1, bDisableTimeout);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (cmd1.Length == 1 && cmd1[0] == 0)
                return RETURN_CODE.IDG_RETURN_CODE_ERROR;

            if (cmd1[0] != 0)
                return Common.getIDGError(cmd1[2], cmd1[3]);

            if (cmd1.Length < 6)
                return RETURN_CODE.IDG_RETURN_CODE_ERROR;

            // The big-endian length at bytes 4 and 5 must fit in the bytes after offset 6. For
            // 0x00 0x08, the reply needs at least 14 bytes.
            int len = (cmd1[4] * 256) + cmd1[5];
            if (len > cmd1.Length - 6)
                return RETURN_CODE.IDG_RETURN_CODE_ERROR;

            byte[] data = new byte[len];
            Array.Copy(cmd1, 6, data, 0, len);
            // The TLV block is parsed into a map from tag to hex string.
            Dictionary<string, string> dict = Common.processTLVUnencrypted(data, false);
            if (dict.ContainsKey("CF"))
            {
                string values = dict["CF"];
                // Ten hex chars give five bytes: prePAN, postPAN, asciiMask, hexMask and the
                // expiry flag. A CF value of any other length leaves all outputs unchanged while
                // still returning success.
                if (values.Length == 10)
                {
                    byte[] bytes = Common.getByteArray(values);
                    prePAN = bytes[0];
                    postPAN = bytes[1];
                    asciiMask = bytes[2];
                    hexMask = bytes[3];
                    maskExp = bytes[4] == 0x00;
                }
            }
            else
            {
                // Without a CF tag, the outputs get fixed values: 0, 0, 0x17, 0x20 and false.
                prePAN = 0;
                postPAN = 0;
                asciiMask = 0x17;
                hexMask = 0x20;
                maskExp = false;
            }

            return rt;
        }

        /// <summary>
        /// Resolves the ip and connection and forwards option to the instance method.
        /// </summary>
        public static RETURN_CODE config_setTrackFormat(byte option, string ip = "")
        {
            if (ip != null)
                if (ip.Length == 0)
                    ip = IDT_Device._ip;

            IDTechComm idtcomm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (idtcomm == null)
                return RETURN_CODE.DLL_OPEN_DEVICE_UNSUCCESSFUL;

            return IDTech_config.classDict(ip).config_setTrackFormat(option, ip, idtcomm);
        }

        /// <summary>
        /// Accepts option 1 to 5 and writes it into the last byte of the command 0x15 request,
        /// whose other data bytes are fixed.
        /// </summary>
        private RETURN_CODE config_setTrackFormat(byte option, string ip, IDTechComm comm)
        {
            if ((option < (byte)0x01) || (option > (byte)0x05))
                return RETURN_CODE.DLL_ARG_ERROR;

            byte[] cmd1 = new byte[8] { 0x00, 0x06, 0x00, 0x15, 0x02, 0x03, 0x01, 0x00 };
            cmd1[7] = option;

            byte[] recvBuffer = new byte[512];
            bool bDisableTimeout = false;


            if (recvBuffer.Length < 6)
                return RETURN_CODE.DLL_ARG_ERROR;

            recvBuffer = cmd1;
            RETURN_CODE rt = comm.executeCommand(recvBuffer, ref cmd1, bDisableTimeout);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (cmd1.Length == 1 && cmd1[0] == 0)
                return RETURN_CODE.IDG_RETURN_CODE_ERROR;

            if (cmd1[0] != 0)
                return Common.getIDGError(cmd1[2], cmd1[3]);

            return rt;
        }

        /// <summary>
        /// Resolves the ip and connection and reads the option back through the instance method.
        /// </summary>
        public static RETURN_CODE config_getTrackFormat(ref byte option, string ip = "")
        {
            if (ip != null)
                if (ip.Length == 0)
                    ip = IDT_Device._ip;

            IDTechComm idtcomm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (idtcomm == null)
                return RETURN_CODE.DLL_OPEN_DEVICE_UNSUCCESSFUL;

            return IDTech_config.classDict(ip).config_getTrackFormat(ref option, ip, idtcomm);
        }

        private RETURN_CODE config_getTrackFormat(ref byte option, string ip, IDTechComm comm)
        {
            // Command 0x16 with the data 01 DF 15, asking for tag DF15.
            byte[] cmd1 = new byte[7] { 0x00, 0x03, 0x00, 0x16, 0x01, 0xDF, 0x15 };
            byte[] recvBuffer = new byte[512];
            bool bDisableTimeout = false;


            if (recvBuffer.Length < 6)
                return RETURN_CODE.DLL_ARG_ERROR;

            recvBuffer = cmd1;
            RETURN_CODE rt = comm.executeCommand(recvBuffer, ref cmd1, bDisableTimeout);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            // This length check comes before the status read, so a short reply, including a single
            // 0x00, is reported as IDG_RETURN_CODE_ERROR.
            if (cmd1 == null || cmd1.Length < 6)
                return RETURN_CODE.IDG_RETURN_CODE_ERROR;

            if (cmd1.Length == 1 && cmd1[0] == 0)
                return RETURN_CODE.IDG_RETURN_CODE_ERROR;

            if (cmd1[0] != 0)
                return Common.getIDGError(cmd1[2], cmd1[3]);

            // Same length rule as config_getMasking: bytes 4 and 5 give the TLV length, which must
            // fit after offset 6.
            int len = (cmd1[4] * 256) + cmd1[5];
            if (len > cmd1.Length - 6)
                return RETURN_CODE.IDG_RETURN_CODE_ERROR;

            byte[] data = new byte[len];
            Array.Copy(cmd1, 6, data, 0, len);
            Dictionary<string, string> dict = Common.processTLVUnencrypted(data, false);
            if (dict.ContainsKey("DF15"))
            {
                string values = dict["DF15"];
                // The DF15 value must be a single byte (2 hex chars). When DF15 is absent, 0 is returned.
                if (values.Length == 2)
                {
                    byte[] bytes = Common.getByteArray(values);
                    option = bytes[0];
                }
            }
            else
            {
                option = (byte)0x00;
            }

            return rt;
        }

        /// <summary>
        /// Resolves the ip and connection and passes the raw blob to the instance method, which
        /// writes it in three commands.
        /// </summary>
        public static RETURN_CODE config_setWhiteList(byte[] data, string ip = "")
        {
            if (ip != null)
                if (ip.Length == 0)
                    ip = IDT_Device._ip;

            IDTechComm idtcomm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (idtcomm == null)
                return RETURN_CODE.DLL_OPEN_DEVICE_UNSUCCESSFUL;

            return IDTech_config.classDict(ip).config_setWhiteList(data, ip, idtcomm);
        }

        /// <summary>
        /// Sends three P2 commands, each with second argument 0x18, in this order: 0x20 with a 0x00
        /// byte, 0x10 with the blob, then 0x30 with a 0x00 byte. It calls Common.pause(150) between
        /// them and returns at the first failed send or nonzero status, so later steps are not sent
        /// after a failure.
        /// </summary>
        private RETURN_CODE config_setWhiteList(byte[] blob, string ip, IDTechComm comm)
        {
            byte[] response = new byte[5];

            byte[] cmd = new byte[512];
            bool bDisableTimeout = false;


            if (cmd.Length < 6)
                return RETURN_CODE.DLL_ARG_ERROR;

            cmd = Common.makeP2Command(0x20, 0x18, new byte[] { 0x00 });
            RETURN_CODE rt = comm.executeCommand(cmd, ref response, bDisableTimeout);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response.Length == 1 && response[0] == 0)
                return RETURN_CODE.IDG_RETURN_CODE_ERROR;

            // pay is computed from the first reply only and reused for the two later replies.
            int pay = 0;
            if (response.Length > 4)
            {
                if (response[0] == AAMLCOMM.DEF_CMD0 || response[1] == AAMLCOMM.DEF_CMD1)
                    pay = 5;
            }

            // The status is at byte pay, and the error code is built from byte 2 and byte 3 + pay.
            if (response[0 + pay] != 0)
                return Common.getIDGError(response[2], response[3 + pay]);

            Common.pause(150);

            cmd = Common.makeP2Command(0x10, 0x18, blob);

            rt = comm.executeCommand(cmd, ref response, bDisableTimeout);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response.Length == 1 && response[0] == 0)
                return RETURN_CODE.IDG_RETURN_CODE_ERROR;

            if (response[0 + pay] != 0)
                return Common.getIDGError(response[2], response[3 + pay]);

            Common.pause(150);

            cmd = Common.makeP2Command(0x30, 0x18, new byte[] { 0x00 });

            rt = comm.executeCommand(cmd, ref response, bDisableTimeout);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response.Length == 1 && response[0] == 0)
                return RETURN_CODE.IDG_RETURN_CODE_ERROR;

            if (response[0 + pay] != 0)
                return Common.getIDGError(response[2], response[3 + pay]);

            return rt;
       }

        /// <summary>
        /// Resolves the ip and connection and returns the white list as a map from hex key to hex
        /// value.
        /// </summary>
        public static RETURN_CODE config_getWhiteList(ref Dictionary<string, string> data, string ip = "")
        {
            if (ip != null)
                if (ip.Length == 0)
                    ip = IDT_Device._ip;

            IDTechComm idtcomm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (idtcomm == null)
                return RETURN_CODE.DLL_OPEN_DEVICE_UNSUCCESSFUL;

            return IDTech_config.classDict(ip).config_getWhiteList(ref data, ip, idtcomm);
        }

        /// <summary>
        /// Sends P2 command 0x40 with 0x18. If the reply holds the bytes 11 00 01 at offsets 2 to
        /// 4, it decodes the length-prefixed entry list that follows into blob.
        /// </summary>
        private RETURN_CODE config_getWhiteList(ref Dictionary<string, string> blob, string ip, IDTechComm comm)
        {
            byte[] response = new byte[5];
            byte[] cmd = new byte[512];
            bool bDisableTimeout = false;


            if (cmd.Length < 6)
                return RETURN_CODE.DLL_ARG_ERROR;

            cmd = Common.makeP2Command(0x40, 0x18, new byte[] { 0x00 });
            RETURN_CODE rt = comm.executeCommand(cmd, ref response, bDisableTimeout);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response.Length == 1 && response[0] == 0)
                return RETURN_CODE.IDG_RETURN_CODE_ERROR;

            if (response[0] != 0)
                return Common.getIDGError(response[2], response[3]);

            // blob gets a new map once the status check passes. A reply without the 11 00 01
            // marker returns it empty with success, and a parse error returns with the entries
            // read so far.
            blob = new Dictionary<string, string>();

            if ((response.Length > 4) && (response[2] == (byte)0x11) && (response[3] == (byte)0x00) && (response[4] == (byte)0x01))
            {
                int index = 5;
                if (index >= response.Length)
                    return RETURN_CODE.IDG_RETURN_CODE_ERROR;

                // Byte 5 selects the length form: 0x01 means the length is the next byte, 0x02
                // means the next two bytes big-endian, and any other value is the length itself.
                // For 02 01 20 at bytes 5 to 7, the length is 0x0120 = 288 and the data starts at
                // byte 8.
                int respLen = response[index++];
                if (respLen == (byte)0x01)
                {
                    if (index >= response.Length)
                        return RETURN_CODE.IDG_RETURN_CODE_ERROR;
                    respLen = response[index++];
                }

                else if (respLen == (byte)0x02)
                {
                    if (index + 1 >= response.Length)
                        return RETURN_CODE.IDG_RETURN_CODE_ERROR;
                    respLen = response[index++] * 256 + response[index++];
                }

                // The declared length must fit in the rest of the reply before it is copied out.
                if (respLen > response.Length - index)
                    return RETURN_CODE.IDG_RETURN_CODE_ERROR;

                byte[] resp = new byte[respLen];
                Array.Copy(response, index, resp, 0, respLen);

                // Entries start at offset 4 of the copied block, so its first four bytes are
                // skipped.
                index = 4;
                while (index < resp.Length)
                {
                    if (index + 1 >= resp.Length)
                        return RETURN_CODE.IDG_RETURN_CODE_ERROR;

                    // A 0x07 entry is laid out as: tag, masked length len, total t, len masked
                    // bytes, one skipped byte, then t - 2 - len value bytes. With len 3 and t 8,
                    // the masked bytes are at +3 to +5 and byte +6 is skipped. The value is at +7
                    // to +9, and the next entry starts at +10.
                    if (resp[index] == (byte)0x07)
                    {
                        if (index + 2 >= resp.Length)
                            return RETURN_CODE.IDG_RETURN_CODE_ERROR;

                        int len = resp[index + 1];
                        int val = resp[index + 2] - 2 - len;
                        if (val < 0 || index + 4 + len + val > resp.Length)
                            return RETURN_CODE.IDG_RETURN_CODE_ERROR;

                        byte[] ba_mask = new byte[len];
                        byte[] ba_unmask = new byte[val];

                        Array.Copy(resp, index + 3, ba_mask, 0, len);
                        Array.Copy(resp, index + 4 + len, ba_unmask, 0, val);

                        string mask = Common.getHexStringFromBytes(ba_mask);
                        // Keys are hex strings of the masked bytes. If a key repeats, the first
                        // value is kept.
                        if (!blob.ContainsKey(mask))
                            blob.Add(mask, Common.getHexStringFromBytes(ba_unmask));
                    }
                    else
                    {
                        // Any other tag is laid out as tag, length and that many bytes, stored as
                        // a key with an empty value. A length of 2 moves the index by 4.
                        int len = resp[index + 1];
                        if (index + 2 + len > resp.Length)
                            return RETURN_CODE.IDG_RETURN_CODE_ERROR;

                        byte[] mask = new byte[len];
                        Array.Copy(resp, index + 2, mask, 0, len);

                        string s_mask = Common.getHexStringFromBytes(mask);
                        if (!blob.ContainsKey(s_mask))
                            blob.Add(s_mask, "");
                    }

                    // The step skips the tag byte, the length byte and the length. For tag 0x07 the
                    // byte after the tag is only the masked length, so the entry's length is taken
                    // from its third byte.
                    index = index + (resp[index] == (byte)0x07 ? resp[index + 2] : resp[index + 1]) + 2;
                }
            }

            return rt;
        }

        /// <summary>
        /// Writes the date with command 0x40. year is two digits, 0 to 99, month is 1 to 12 and day
        /// is 1 to 31, with no check against the month.
        /// </summary>
        public static RETURN_CODE config_setDate(int year, int month, int day)
        {
            if ((year < 0) || (year > 99))
                return RETURN_CODE.DLL_ARG_ERROR;

            if ((month < 1) || (month > 12))
                return RETURN_CODE.DLL_ARG_ERROR;

            if ((day < 1) || (day > 31))
                return RETURN_CODE.DLL_ARG_ERROR;

            // Each field is packed as BCD, with the tens in the high nibble: year 24 gives 0x24,
            // month 7 gives 0x07 and day 15 gives 0x15. The data is 00 04 20 followed by the three
            // BCD bytes.
            byte[] cmd1 = new byte[10] { 0x00, 0x06, 0x00, 0x40, 0x00, 0x04, 0x20, (byte)((year / 10 << 4) | (year % 10)),
                (byte)((month / 10 << 4) | (month % 10)), (byte)((day / 10 << 4) | (day % 10)) };
            byte[] response = null;
            if (cmd1.Length < 10)
                return RETURN_CODE.DLL_ARG_ERROR;

            RETURN_CODE rt = IDTechComm.sendCommand(cmd1, ref response, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            // A lone 0x00 reply is an error; otherwise the status check uses the pay shift.
            if (response.Length == 1 && response[0] == 0)
                return RETURN_CODE.IDG_RETURN_CODE_ERROR;

            int pay = 0;
            if (response.Length > 4)
            {
                if (response[0] == AAMLCOMM.DEF_CMD0 || response[1] == AAMLCOMM.DEF_CMD1)
                    pay = 5;
            }

            if (response[0 + pay] != 0)
                return Common.getIDGError(response[2], response[3 + pay]);

            return rt;
        }

        /// <summary>
        /// Sends command 0x41 and decodes the BCD date in reply bytes 4 to 7.
        /// </summary>
        public static RETURN_CODE config_getDate(ref int year, ref int month, ref int day)
        {
            byte[] cmd1 = new byte[6] { 0x00, 0x02, 0x00, 0x41, 0x00, 0x00 };
            byte[] response = null;
            if (cmd1.Length < 6)
                return RETURN_CODE.DLL_ARG_ERROR;

            RETURN_CODE rt = IDTechComm.sendCommand(cmd1, ref response, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response.Length == 1)
            {
                if (response[0] == 0)
                    return RETURN_CODE.IDG_RETURN_CODE_ERROR;
            }

            int pay = 0;
            if (response.Length > 4)
            {
                if (response[0] == AAMLCOMM.DEF_CMD0 || response[1] == AAMLCOMM.DEF_CMD1)
                    pay = 5;
            }

            if (response[0 + pay] != 0)
                return Common.getIDGError(response[2], response[3 + pay]);

            // Date fields are read only when the reply is longer than 7 bytes. Bytes 4 to 7 are
            // read without pay.
            if (response.Length > 7)
            {
                // Bytes 4 and 5 give the hundreds and the rest of the year, so BCD 0x20 0x24 reads
                // as 20 * 100 + 24 = 2024.
                year = Common.BcdToDec(response[4]) * 100 + Common.BcdToDec(response[5]);
                month = Common.BcdToDec(response[6]);
                day = Common.BcdToDec(response[7]);
            }

            return rt;
        }

        /// <summary>
        /// Writes hour 0 to 23 and minute 0 to 59 with command 0x42, each as one BCD byte.
        /// </summary>
        public static RETURN_CODE config_setTime(int hour, int minute)
        {
            if ((hour < 0) || (hour > 23))
                return RETURN_CODE.DLL_ARG_ERROR;

            if ((minute < 0) || (minute > 59))
                return RETURN_CODE.DLL_ARG_ERROR;

            // 13:45 encodes as 0x13 0x45, and 9:05 as 0x09 0x05. The data is 00 03, the two BCD
            // bytes and a trailing 0x00.
            byte[] cmd1 = new byte[9] { 0x00, 0x05, 0x00, 0x42, 0x00, 0x03, (byte)((hour / 10 << 4) | (hour % 10)),
                (byte)((minute / 10 << 4) | (minute % 10)), 0x00 };
            byte[] response = null;
            if (cmd1.Length < 9)
                return RETURN_CODE.DLL_ARG_ERROR;

            RETURN_CODE rt = IDTechComm.sendCommand(cmd1, ref response, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response.Length == 1 && response[0] == 0)
                return RETURN_CODE.IDG_RETURN_CODE_ERROR;

            int pay = 0;
            if (response.Length > 4)
            {
                if (response[0] == AAMLCOMM.DEF_CMD0 || response[1] == AAMLCOMM.DEF_CMD1)
                    pay = 5;
            }

            if (response[0 + pay] != 0)
                return Common.getIDGError(response[2], response[3 + pay]);

            return rt;
        }

        /// <summary>
        /// Sends command 0x43 and decodes hour and minute from the BCD reply bytes 4 and 5.
        /// </summary>
        public static RETURN_CODE config_getTime(ref int hour, ref int minute)
        {
            byte[] cmd = new byte[6] { 0x00, 0x02, 0x00, 0x43, 0x00, 0x00 };
            byte[] response = null;
            if (cmd.Length < 6)
                return RETURN_CODE.DLL_ARG_ERROR;

            RETURN_CODE rt = IDTechComm.sendCommand(cmd, ref response, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response.Length == 1 && response[0] == 0)
                return RETURN_CODE.IDG_RETURN_CODE_ERROR;

            int pay = 0;
            if (response.Length > 4)
            {
                if (response[0] == AAMLCOMM.DEF_CMD0 || response[1] == AAMLCOMM.DEF_CMD1)
                    pay = 5;
            }

            if (response[0 + pay] != 0)
                return Common.getIDGError(response[2], response[3 + pay]);

            // The outputs are set only when the reply has at least six bytes. The offsets are
            // fixed and not moved by pay.
            if (response.Length > 5)
            {
                hour = Common.BcdToDec(response[4]);
                minute = Common.BcdToDec(response[5]);
            }

            return rt;
        }

        /// <summary>
        /// Resolves the ip and connection and reads the serial number through the instance method.
        /// </summary>
        public static RETURN_CODE config_getSerialNumber(ref string sNumber, string ip)
        {
            if (ip != null)
                if (ip.Length == 0)
                    ip = IDT_Device._ip;

            IDTechComm idtcomm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (idtcomm == null)
                return RETURN_CODE.DLL_OPEN_DEVICE_UNSUCCESSFUL;

            return IDTech_config.classDict(ip).config_getSerialNumber(ref sNumber, ip, idtcomm);
        }

        /// <summary>
        /// Sends 00 02 00 04 02 00 on this connection and checks the shape of the reply. It then
        /// returns the ASCII text of the length-prefixed serial field.
        /// </summary>
        private RETURN_CODE config_getSerialNumber(ref string sNumber, string ip, IDTechComm comm)
        {
            byte[] recvBuffer = new byte[512];
            byte[] cmd1 = new byte[6];
            bool bDisableTimeout = false;

            cmd1 = Common.getByteArray("000200040200");
            if (cmd1.Length < 6)
                return RETURN_CODE.DLL_ARG_ERROR;

            RETURN_CODE rt = comm.executeCommand(cmd1, ref recvBuffer, bDisableTimeout);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            // A good reply starts with 0x02 and has at least 7 bytes. Otherwise, a 3- or 4-byte
            // reply starting with 0x00 becomes the RETURN_CODE built from bytes 1 and 2, so 00 12
            // 34 gives 0x1234. Anything else is IDG_RETURN_CODE_ERROR.
            if ((recvBuffer[0] != 0x02) || recvBuffer.Length < 7)
            {
                if ((recvBuffer.Length == 3) || (recvBuffer.Length == 4))
                {
                    if (recvBuffer[0] == (byte)0x00)
                    {
                        return (RETURN_CODE)((recvBuffer[1] << 8) + recvBuffer[2]);
                    }
                }

                return RETURN_CODE.IDG_RETURN_CODE_ERROR;
            }
            else
            {
                if (recvBuffer.Length > 10)
                {
                    // A reply longer than 10 bytes must have byte 5 equal to byte 6 + 4, and a
                    // total length of byte 7 + 8. For byte 7 = 12, the reply must be exactly 20
                    // bytes.
                    if (recvBuffer[5] != (recvBuffer[6] + 4) || recvBuffer.Length != (recvBuffer[7] + 8))
                        return RETURN_CODE.IDG_RETURN_CODE_ERROR;
                }
            }
            
            // Byte 3 is the serial length and the serial starts at byte 4, so the length may not
            // exceed the bytes that follow.
            if (recvBuffer[3] > recvBuffer.Length - 4)
                return RETURN_CODE.IDG_RETURN_CODE_ERROR;

            byte[] resp = new byte[recvBuffer[3]];
            Array.Copy(recvBuffer, 4, resp, 0, recvBuffer[3]);

            // A serial of exactly six ASCII '0' bytes is replaced by the fixed string below. Any
            // other value is decoded as ASCII.
            byte[] res = new byte[] { 0x30, 0x30, 0x30, 0x30, 0x30, 0x30 };
            if (Enumerable.SequenceEqual(resp, res))
                sNumber = "6240-15-21239000123456";
            else
                sNumber = Encoding.ASCII.GetString(resp);

            // Spaces are removed from whichever string was chosen.
            sNumber = sNumber.Replace(" ", string.Empty);

            return rt;
        }

        private static RETURN_CODE config_setSerialNumber(string serial)
        {
            byte[] recvBuffer = new byte[0];
            byte[] cmd1 = new byte[5];

            if (cmd1.Length < 5)
                return RETURN_CODE.DLL_ARG_ERROR;

            RETURN_CODE rt = IDTechComm.sendCommand(cmd1, ref recvBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (recvBuffer[0] != (byte)0x02)
            {
                if ((recvBuffer.Length == 3) || (recvBuffer.Length == 4))
                {
                    if (recvBuffer[0] == (byte)0x00)
                    {
                        return (RETURN_CODE)((recvBuffer[1] << 8) + recvBuffer[2]);
                    }
                }

                return RETURN_CODE.IDG_RETURN_CODE_ERROR;
            }

            return rt;
        }

        /// <summary>
        /// Sends command 0x50 with one byte per LED: 0 when firmware control is requested and 1
        /// otherwise. Both true gives 00 02 00 50 00 00.
        /// </summary>
        public static RETURN_CODE config_setLEDController(bool firmwareControlMSRLED, bool firmwareControlICCLED = true)
        {
            byte[] recvBuffer = new byte[512];
            byte[] cmd1 = new byte[6] { 0x00, 0x02, 0x00, 0x50, (byte)(firmwareControlMSRLED ? 0 : 1), (byte)(firmwareControlICCLED ? 0 : 1) };
            bool bDisableTimeout = false;

            if (cmd1.Length < 5)
                return RETURN_CODE.DLL_ARG_ERROR;

            RETURN_CODE rt = IDTechComm.sendCommand(cmd1, ref recvBuffer, bDisableTimeout);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            // Success needs reply byte 0 equal to 0x02. Short 0x00 replies map to error codes as
            // in config_getSerialNumber.
            if ((recvBuffer[0] != 0x02))
            {
                if (recvBuffer.Length == 3 || recvBuffer.Length == 4)
                {
                    if (recvBuffer[0] == 0x00)
                    {
                        return (RETURN_CODE)((recvBuffer[1] << 8) + recvBuffer[2]);
                    }
                }

                return RETURN_CODE.IDG_RETURN_CODE_ERROR;
            }

            // Only the MSR flag is passed to IDT_Device here; config_getLEDController stores both
            // flags.
            IDT_Device.setsoftwareControlMSRLED(firmwareControlMSRLED);

            return rt;
        }

        /// <summary>
        /// Sends command 0x51 and maps the LED control flags from the reply into the two ref
        /// outputs.
        /// </summary>
        public static RETURN_CODE config_getLEDController(ref bool firmwareControlMSRLED, ref bool firmwareControlICCLED)
        {
            byte[] recvBuffer = new byte[512];
            byte[] cmd1 = new byte[5] { 0x00, 0x01, 0x00, 0x51, 0x00 };
            bool bDisableTimeout = false;

            if (cmd1.Length < 5)
                return RETURN_CODE.DLL_ARG_ERROR;

            RETURN_CODE rt = IDTechComm.sendCommand(cmd1, ref recvBuffer, bDisableTimeout);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if ((recvBuffer[0] != 0x02))
            {
                if (recvBuffer.Length == 3 || recvBuffer.Length == 4)
                {
                    if (recvBuffer[0] == 0x00)
                    {
                        return (RETURN_CODE)((recvBuffer[1] << 8) + recvBuffer[2]);
                    }
                }

                return RETURN_CODE.IDG_RETURN_CODE_ERROR;
            }

            // 0x00 in byte 5 (MSR) or byte 6 (ICC) gives true; any other value gives false.
            if (recvBuffer[5] == 0x00)
                firmwareControlMSRLED = true;
            else
                firmwareControlMSRLED = false;

            if (recvBuffer[6] == 0x00)
                firmwareControlICCLED = true;
            else
                firmwareControlICCLED = false;

            // Both flags are stored in IDT_Device, the MSR one through its setter and the ICC one
            // directly.
            IDT_Device.setsoftwareControlMSRLED(firmwareControlMSRLED);
            IDT_Device.softwareControlICCLED = firmwareControlICCLED;

            return rt;
        }

        /// <summary>
        /// Sends command 0x52 with the data 00 and then 0 for firmware control or 1 otherwise. On a
        /// 0x02 reply, the flag is also stored through IDT_Device.setsoftwareControlBeeper.
        /// </summary>
        public static RETURN_CODE config_setBeeperController(bool firmwareControlBeeper)
        {
            byte[] recvBuffer = new byte[512];
            byte[] cmd1 = new byte[6] { 0x00, 0x02, 0x00, 0x52, 0x00, (byte)(firmwareControlBeeper ? 0 : 1) };
            bool bDisableTimeout = false;

            if (cmd1.Length < 5)
                return RETURN_CODE.DLL_ARG_ERROR;

            RETURN_CODE rt = IDTechComm.sendCommand(cmd1, ref recvBuffer, bDisableTimeout);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if ((recvBuffer[0] != 0x02))
            {
                if (recvBuffer.Length == 3 || recvBuffer.Length == 4)
                {
                    if (recvBuffer[0] == 0x00)
                    {
                        return (RETURN_CODE)((recvBuffer[1] << 8) + recvBuffer[2]);
                    }
                }

                return RETURN_CODE.IDG_RETURN_CODE_ERROR;
            }

            IDT_Device.setsoftwareControlBeeper(firmwareControlBeeper);

            return rt;
        }

        /// <summary>
        /// Sends command 0x53. Byte 6 equal to 0x00 gives true, and a reply of six bytes or fewer
        /// gives false. The result is stored in IDT_Device as well.
        /// </summary>
        public static RETURN_CODE config_getBeeperController(ref bool firmwareControlBeeper)
        {
            byte[] recvBuffer = new byte[512];
            byte[] cmd1 = new byte[6] { 0x00, 0x02, 0x00, 0x53, 0x00, 0x00 };
            bool bDisableTimeout = false;

            if (cmd1.Length < 5)
                return RETURN_CODE.DLL_ARG_ERROR;

            RETURN_CODE rt = IDTechComm.sendCommand(cmd1, ref recvBuffer, bDisableTimeout);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if ((recvBuffer[0] != 0x02))
            {
                if (recvBuffer.Length == 3 || recvBuffer.Length == 4)
                {
                    if (recvBuffer[0] == 0x00)
                    {
                        return (RETURN_CODE)((recvBuffer[1] << 8) + recvBuffer[2]);
                    }
                }

                return RETURN_CODE.IDG_RETURN_CODE_ERROR;
            }

            if (recvBuffer.Length > 6 && recvBuffer[6] == 0x00)
                firmwareControlBeeper = true;
            else
                firmwareControlBeeper = false;

            IDT_Device.setsoftwareControlBeeper(firmwareControlBeeper);

            return rt;
        }

        /// <summary>
        /// Packs msr into bit 0 and icc into bit 1 of the single data byte of command 0x54. msr
        /// only gives 0x01, both give 0x03, and neither gives 0x00.
        /// </summary>
        public static RETURN_CODE config_setEncryptionControl(bool msr, bool icc)
        {
            byte[] recvBuffer = new byte[512];
            byte[] cmd1 = new byte[5] { 0x00, 0x01, 0x00, 0x54, (byte)((msr ? 1 : 0) | (icc ? 2 : 0)) };

            if (cmd1.Length < 5)
                return RETURN_CODE.DLL_ARG_ERROR;

            RETURN_CODE rt = IDTechComm.sendCommand(cmd1, ref recvBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if ((recvBuffer[0] != 0x02))
            {
                if (recvBuffer.Length == 3 || recvBuffer.Length == 4)
                {
                    if (recvBuffer[0] == 0x00)
                    {
                        return (RETURN_CODE)((recvBuffer[1] << 8) + recvBuffer[2]);
                    }
                }

                return RETURN_CODE.IDG_RETURN_CODE_ERROR;
            }

            return rt;
        }

        /// <summary>
        /// Sends command 0x55 and decodes bits 0 and 1 of reply byte 5. The four branches cover
        /// every value of the two bits, so msr and icc are set on every success path. msr is also
        /// stored in IDT_Device.isMSREncryptionEnabled.
        /// </summary>
        public static RETURN_CODE config_getEncryptionControl(ref bool msr, ref bool icc)
        {
            byte[] recvBuffer = new byte[512];
            byte[] cmd1 = new byte[5] { 0x00, 0x01, 0x00, 0x55, 0x00 };

            if (cmd1.Length < 5)
                return RETURN_CODE.DLL_ARG_ERROR;

            RETURN_CODE rt = IDTechComm.sendCommand(cmd1, ref recvBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if ((recvBuffer[0] != 0x02) || recvBuffer.Length < 7)
            {
                if (recvBuffer.Length == 3 || recvBuffer.Length == 4)
                {
                    if (recvBuffer[0] == 0x00)
                    {
                        return (RETURN_CODE)((recvBuffer[1] << 8) + recvBuffer[2]);
                    }
                }

                return RETURN_CODE.IDG_RETURN_CODE_ERROR;
            }

            byte encFlags = recvBuffer[5];
            // Bit 0 is MSR and bit 1 is ICC.
            if ((encFlags & (byte)0x03) == (byte)0x00)
            {
                msr = false;
                icc = false;
            }
            else if ((encFlags & (byte)0x03) == (byte)0x03)
            {
                msr = true;
                icc = true;
            }
            else if ((encFlags & (byte)0x01) == (byte)0x01)
            {
                msr = true;
                icc = false;
            }
            else if ((encFlags & (byte)0x02) == (byte)0x02)
            {
                msr = false;
                icc = true;
            }

            IDT_Device.isMSREncryptionEnabled = msr;

            return rt;
        }

        /// <summary>
        /// Sends command 0x56 with a rate code. On a serial connection, it then closes the device
        /// and reopens the port at the matching rate.
        /// </summary>
        public static RETURN_CODE config_setBaudRate(int baud)
        {
            byte[] recvBuffer = new byte[512];
            byte[] cmd1 = new byte[6] { 0x00, 0x02, 0x00, 0x56, 0x00, 0x00 };
            // The code is 9 plus the position of baud in the table: 9600 is at position 3 and
            // sends 12 (0x0C), and 115200 sends 16. A rate not in the table gives IndexOf -1 and
            // sends 8.
            cmd1[4] = (byte)(9 + Array.IndexOf(new int[] { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200, 256000 }, baud));

            // Device type, protocol, interface and port are read before the command and the close,
            // and the reopen below uses them.
            IDT_DEVICE_Types dType = IDT_Device.getDeviceType();
            DEVICE_PROTOCOL_Types dProtocol = IDT_Device.getProtocolType();
            DEVICE_INTERFACE_Types dConnection = IDT_Device.getConnectionType();
            int dSerialPort = IDT_Device.getSerialPort();

            if (cmd1.Length < 6)
                return RETURN_CODE.DLL_ARG_ERROR;

            RETURN_CODE rt = IDTechComm.sendCommand(cmd1, ref recvBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if ((recvBuffer[0] != 0x02))
            {
                if (recvBuffer.Length == 3 || recvBuffer.Length == 4)
                {
                    if (recvBuffer[0] == 0x00)
                    {
                        return (RETURN_CODE)((recvBuffer[1] << 8) + recvBuffer[2]);
                    }
                }

                return RETURN_CODE.IDG_RETURN_CODE_ERROR;
            }

            // Only a serial interface is closed and reopened; other connections return the send
            // result at once.
            if (dConnection == DEVICE_INTERFACE_Types.Serial)
            {
                bool close = Profile.closeDevice(dType, DEVICE_INTERFACE_Types.Serial);

                // A rate that matches no case below reopens at 115200.
                int setBaud = (int)COMM_BAUD_RATE_Types.BAUD_RATE_115200;
                switch (baud)
                {
                    case 1200:
                        setBaud = (int)COMM_BAUD_RATE_Types.BAUD_RATE_1200;
                        break;
                    case 2400:
                        setBaud = (int)COMM_BAUD_RATE_Types.BAUD_RATE_2400;
                        break;
                    case 4800:
                        setBaud = (int)COMM_BAUD_RATE_Types.BAUD_RATE_4800;
                        break;
                    case 9600:
                        setBaud = (int)COMM_BAUD_RATE_Types.BAUD_RATE_9600;
                        break;
                    case 19200:
                        setBaud = (int)COMM_BAUD_RATE_Types.BAUD_RATE_19200;
                        break;
                    case 38400:
                        setBaud = (int)COMM_BAUD_RATE_Types.BAUD_RATE_38400;
                        break;
                    case 57600:
                        setBaud = (int)COMM_BAUD_RATE_Types.BAUD_RATE_57600;
                        break;
                    case 115200:
                        setBaud = (int)COMM_BAUD_RATE_Types.BAUD_RATE_115200;
                        break;
                    case 256000:
                        setBaud = (int)COMM_BAUD_RATE_Types.BAUD_RATE_256000;
                        break;
                }

                // Reopens with the device type, protocol and port read earlier, at the enum value
                // chosen above.
                IDT_Device.useSerialPort(dType, dProtocol, dSerialPort, setBaud);
            }

            return rt;
        }

        /// <summary>
        /// Sends command 0x57 and returns reply byte 5 minus 9. That is the table position used by
        /// config_setBaudRate, not a rate: 0x0C gives 3, the position of 9600.
        /// </summary>
        public static RETURN_CODE config_getBaudRate(ref int baud)
        {
            byte[] recvBuffer = new byte[512];
            byte[] cmd1 = new byte[6] { 0x00, 0x02, 0x00, 0x57, 0x00, 0x00 };

            if (cmd1.Length < 6)
                return RETURN_CODE.DLL_ARG_ERROR;

            RETURN_CODE rt = IDTechComm.sendCommand(cmd1, ref recvBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if ((recvBuffer[0] != 0x02))
            {
                if (recvBuffer.Length == 3 || recvBuffer.Length == 4)
                {
                    if (recvBuffer[0] == 0x00)
                    {
                        return (RETURN_CODE)((recvBuffer[1] << 8) + recvBuffer[2]);
                    }
                }

                return RETURN_CODE.IDG_RETURN_CODE_ERROR;
            }

            baud = (int)recvBuffer[5] - 9;

            return rt;
        }

        /// <summary>
        /// Sends command 0x58 with swipeVal, doneVal and delay as three data bytes. swipeVal and
        /// doneVal must each be 0 or RESULT_MSR_CARD_SWIPED_SUCCESS, and delay must be 0 to 6. The
        /// send result is returned without reading the reply.
        /// </summary>
        public static RETURN_CODE config_setSwipeandDone(byte swipeVal, byte doneVal, byte delay)
        {
            byte[] recvBuffer = new byte[512];
            byte[] cmd1 = new byte[7] { 0x00, 0x03, 0x00, 0x58, swipeVal, doneVal, delay };

            if (!(swipeVal == 0x00 || swipeVal == (byte)MSR_SWIPE_RESULT_CODE_Types.RESULT_MSR_CARD_SWIPED_SUCCESS)) 
                return RETURN_CODE.DLL_ARG_ERROR;

            if (!(doneVal == (byte)MSR_SWIPE_RESULT_CODE_Types.RESULT_MSR_CARD_SWIPED_SUCCESS || doneVal == 0x00)) 
                return RETURN_CODE.DLL_ARG_ERROR;

            if (delay > 0x06)
                return RETURN_CODE.DLL_ARG_ERROR;

            if (cmd1.Length < 6)
                return RETURN_CODE.DLL_ARG_ERROR;

            RETURN_CODE rt = IDTechComm.sendCommand(cmd1, ref recvBuffer, false);

            return rt;
        }

        /// <summary>
        /// Sends command 0x59 and copies reply bytes 6, 7 and 8 into swipeVal, doneVal and delay,
        /// each only if the reply reaches that byte. No status byte is checked.
        /// </summary>
        public static RETURN_CODE config_getSwipeandDone(ref byte swipeVal, ref byte doneVal, ref byte delay)
        {
            byte[] recvBuffer = new byte[512];
            byte[] cmd1 = new byte[6] { 0x00, 0x02, 0x00, 0x59, 0x00, 0x00 };

            if (cmd1.Length < 6)
                return RETURN_CODE.DLL_ARG_ERROR;

            RETURN_CODE rt = IDTechComm.sendCommand(cmd1, ref recvBuffer, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (recvBuffer.Length > 6)
                swipeVal = recvBuffer[6];

            if (recvBuffer.Length > 7)
                doneVal = recvBuffer[7];

            if (recvBuffer.Length > 8)
                delay = recvBuffer[8];

            return rt;
        }
    }
}
