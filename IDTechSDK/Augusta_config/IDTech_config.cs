/*
 * Wraps a set of reader configuration commands, each as a static method that builds a request,
 * sends it and turns the reply into a RETURN_CODE plus any decoded out values. Most methods call
 * the static sendCommand directly. Some public wrappers first resolve an IP, get a comm object
 * from Profile.getComm, and forward to an instance method on the object that classDict keeps for
 * that IP. Replies are read by fixed byte offsets. Many of them shift the status offset by three
 * when marker bytes appear at positions 8 or 9. Some getters and setters also copy the flags they
 * read or set into IDT_Device state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Linq;

using IDTechSDK;


namespace Augusta_config
{
    /// <summary>
    /// Holds no instance fields. Instances exist only so the IP-based wrappers can call the
    /// non-static command methods through classDict, which keeps one per IP key.
    /// </summary>
    class IDTech_config
    {

        //-- singleton method - begin ------------------------------------------
        
        static Dictionary<string, IDTech_config> _classDict;

        /// <summary>
        /// Guards creation of and lookups in _classDict so that threads asking for the same key at
        /// the same time get one shared instance.
        /// </summary>
        static Object dictLock = new Object();
        /// <summary>
        /// Returns the instance stored for an IP key, creating the dictionary and the entry on
        /// first use. The key is rewritten before lookup, so different callers can share one
        /// instance. When single-instance mode is on, every IP maps to one key. A null or empty IP
        /// maps to another fixed key. For example, with single-instance mode off, both
        /// classDict(null) and classDict("") return the same object.
        /// </summary>
        public static IDTech_config classDict(string ip)
        {
            lock (dictLock)
            {
                // if internet connection, fix ip used for dictionary key
                if (IDT_Device.singleClassInstance)
                {
                    // Single-instance mode takes priority over the empty check below, so even a
                    // null IP ends up under this key.
                    ip = "singleIP";
                }

                // print or usb ip address set to empty string
                if (ip == null || ip.Length == 0)
                {
                    // Without this, a null key would make the dictionary calls throw, and empty
                    // and null would give two different instances.
                    ip = "noIP";
                }

                // create new object
                if (_classDict == null)
                {
                    // Lazy creation is done inside the lock, so two first callers cannot each
                    // build their own dictionary.
                    _classDict = new Dictionary<string, IDTech_config>();
                } 

                // create new object for ip key
                if (_classDict.ContainsKey(ip) == false)
                {
                    // A new key gets a fresh instance, which is stored before it is returned.
                    // Later calls with the same key then get this same object back.
                    IDTech_config newInstance = new IDTech_config();
                    _classDict.Add(ip, newInstance);
                    return newInstance;
                }

                // return single instance for ip key
                return _classDict[ip];
            }
        }

        //-- singleton method - end ------------------------------------------


        // DLL version
        public static string DLL_Version()
        {
            string prodn = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName;
            string fvers = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            return String.Format("{0}-{1}", prodn, fvers);
        }


        /// <summary>
        /// Sends a fixed two-byte request and returns the ASCII text that follows the eight-byte
        /// reply header. The error path decodes a device return code from the reply.
        /// </summary>
        public static RETURN_CODE config_getModelNumber(ref string mNumber)
        {
            // Through the ref call below, sendCommand replaces this buffer. The length read later
            // is the length of the reply actually received.
            byte[] response = new byte[14];
            byte[] command = new byte[8];
            bool reportError = true;

            command = Common.getByteArray("4400");

            // getByteArray turns the hex literal into bytes. The guard returns an error instead of
            // sending a request that is too short.
            if (command.Length < 2)
            {
                // error with command
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(command, ref response, reportError, "");

            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            // A reply counts as success only when byte 6 is zero and at least 14 bytes came back.
            // Anything else goes to the error decoding below.
            if (!((response[6] == 0x00) && response.Length >= 14))
            {
                // BLE and serial mode
                if (response.Length == 26 || response.Length == 28)
                {
                    // In a 26- or 28-byte error reply, byte 5 must echo the first request byte
                    // (0x44) before bytes 9 and 10 are trusted as an error code.
                    if (response[5] == 0x44)
                    {
                        // The code is big-endian: bytes 0x01 and 0x02 give 0x0102, which is 258,
                        // cast to RETURN_CODE.
                        return (RETURN_CODE)((response[9] << 8) + response[10]);
                    }
                }

                return RETURN_CODE.SDK_UNKNOWN;
            }
            else
            {
                // Everything from byte 8 to the end is taken as the model text. A 14-byte reply
                // yields 6 characters.
                byte[] iMachineType = new byte[(response.Length - 8)];
                for (int i = 0; i < iMachineType.Length; i++)
                {
                    iMachineType[i] = response[i + 8];
                }
                mNumber = Encoding.ASCII.GetString(iMachineType);
            }

            return rt;
        }


        /// <summary>
        /// Sends a one-byte slot number with the 0x80/0x01 sub-command. Values 10 to 34 inclusive
        /// are accepted; anything else is rejected before any traffic.
        /// </summary>
        public static RETURN_CODE config_setPINKeySlot(int slot)
        {
            byte[] response = new byte[10];

            if (slot < 10 || slot > 34)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            byte[] data = { (byte)slot };
            // The slot array is reused as the ref reply buffer. After sendCommand returns, command
            // holds the reply, not the request.
            byte[] command = data;

            if (response.Length < 2)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(Common.makeP2Command(0x80, 0x01, data), ref command, true, 60000, "");

            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            // The status byte normally sits at index 17 (10 + 7). When byte 8 is 0xFF or byte 9 is
            // 0x01, the offset becomes 10 and the status byte moves to index 20.
            int rPos = 7;

            if (command.Length > 8)
            {
                if ((command[8] == 0xFF || command[9] == 0x01))
                {
                    rPos = 10;
                }
            }

            // A non-zero status byte turns into an error built from byte 8 and the byte just
            // before the status. Replies of 10 bytes or fewer skip this check and count as OK.
            if (command != null && command.Length > 10 && command[10 + rPos] != 0x00)
            {
                return Common.getIDGError((byte)(command[8]), command[9 + rPos]);          
            }
            else
            {
                rt = RETURN_CODE.SDK_OK;
            }

            return rt;
        }


        /// <summary>
        /// Reads the currently selected slot back with sub-command 0x80/0x02. It uses the same
        /// status and offset checks as the setter.
        /// </summary>
        public static RETURN_CODE config_getPINKeySlot(ref int slot)
        {
            byte[] response = new byte[12];
            byte[] command = Common.makeP2Command(0x80, 0x02);
            bool reportError = true;

            if (command.Length < 2)
            {
                // error with command
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            // This overload adds a 60000 timeout argument. The reply replaces the 12-byte
            // placeholder.
            RETURN_CODE rt = IDTechComm.sendCommand(command, ref response, reportError, 60000, "");

            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            int rPos = 7;

            if (response.Length > 8)
            {
                if ((response[8] == 0xFF || response[9] == 0x01))
                {
                    rPos = 10;
                }
            }

            if (response != null && response.Length > 10 && response[10 + rPos] != 0x00)
            {
                return Common.getIDGError((byte)(response[8]), response[9 + rPos]);  
            }

            // The slot is read from fixed index 11. It is copied straight into the int, so a byte
            // of 0x16 gives 22.
            slot = response[11];

            return rt;
        }


        /// <summary>
        /// Same flow as the PIN slot setter but with sub-command 0x80/0x03. The accepted slot range
        /// is again 10 to 34.
        /// </summary>
        public static RETURN_CODE config_setDataKeySlot(int slot)
        {
            byte[] response = new byte[10];

            if (slot < 10 || slot > 34)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            // The slot byte also serves as the initial reply buffer, which the ref argument then
            // replaces.
            byte[] data = { (byte)slot };
            byte[] command = data;

            if (response.Length < 2)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(Common.makeP2Command(0x80, 0x03, data), ref command, true, 60000, "");

            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            int rPos = 7;

            if (command != null && command.Length > 8)
            {
                if ((command[8] == 0xFF || command[9] == 0x01))
                {
                    rPos = 10;
                }
            }
            if (command != null && command.Length > 10 && command[10 + rPos] != 0x00)
            {
                return Common.getIDGError((byte)(command[8]), command[9 + rPos]);
            }
            else
            {
                rt = RETURN_CODE.SDK_OK;
            }

            return rt;
        }


        /// <summary>
        /// Reads the data key slot with sub-command 0x80/0x04. The result is the byte at index 11
        /// of the reply.
        /// </summary>
        public static RETURN_CODE config_getDataKeySlot(ref int slot)
        {
            byte[] response = new byte[12];
            byte[] command = Common.makeP2Command(0x80, 0x04);
            bool reportError = true;

            if (command.Length < 2)
            {
                // error with command
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(command, ref response, reportError, 60000, "");

            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            int rPos = 7;

            if (response.Length > 8)
            {
                if ((response[8] == 0xFF || response[9] == 0x01))
                {
                    rPos = 10;
                }
            }
            if (response != null && response.Length > 10 && response[10 + rPos] != 0x00)
            {
                return Common.getIDGError((byte)(response[8]), response[9 + rPos]);  
            }

            slot = response[11];

            return rt;
        }


        /// <summary>
        /// Returns the raw key slot status bytes. The length comes from a two-byte big-endian
        /// field, and the data is copied from just after the status block.
        /// </summary>
        public static RETURN_CODE config_getStatusKeySlots(ref byte[] keyslots)
        {
            byte[] response = new byte[51];
            byte[] command = Common.makeP2Command(0x80, 0x05);
            bool reportError = true;

            if (command.Length < 2)
            {
                // error with command
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(command, ref response, reportError, 60000, "");

            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            // x plays the same role as rPos in the other methods: 7 normally, 10 when the marker
            // bytes are present.
            int x = 7;

            if (response.Length > 8)
            {
                // for bt and spp
                if ((response[8] == 0xFF || response[9] == 0x01))
                {
                    x = 10;
                }
            }

            if (response != null && response.Length > 10 && response[10 + x] != 0x00)
            {
                return Common.getIDGError((byte)(response[8]), response[9 + x]);
            }

            // This rejects replies that are shorter than the header, or whose declared length
            // would run past the buffer end. Without it, Array.Copy would throw. Example: with x =
            // 7 and length bytes 0x00, 0x14, 20 bytes are needed from index 20 on, so the reply
            // must be at least 40 bytes long.
            if (response.Length < 13 + x ||
                (response[11] * 256) + response[12] > response.Length - (13 + x))
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            // The length is bytes 11 and 12 read as high and low byte, so 0x01, 0x02 means 258
            // bytes.
            keyslots = new byte[((response[11] * 256) + response[12])];

            Array.Copy(response, 13 + x, keyslots, 0, keyslots.Length);  

            return rt;
        }


        /// <summary>
        /// Queries one key slot entry. The index must be 0x03 to 0x06, and indexes 0x03 and 0x04
        /// also require slot 0. Index and slot are sent as two raw bytes, and the payload is taken
        /// from the reply's length field.
        /// </summary>
        public static RETURN_CODE config_getKeySlotInfo(int index, int slot, ref byte[] keyslot)
        {
            // Combined with the inner test, only 3, 4, 5 and 6 pass. For example, index 7 fails
            // both conditions and is rejected.
            if (index != 0x03)
            {
                if (index != 0x04 && index != 0x05 && index != 0x06)
                {
                    return RETURN_CODE.SDK_REQUEST_INVALID;
                }
            }
            if (index == 0x03 || index == 0x04)
            {
                if (slot != 0)
                {
                    // only slot 0 is valid for options 0x03 and 0x04
                    return RETURN_CODE.SDK_REQUEST_INVALID;
                }
            }

            byte[] data = { (byte)index, (byte)slot };
            byte[] command = data;
            byte[] response = new byte[10];
            if (response.Length < 2)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(Common.makeP2Command(0x80, 0x06, data), ref command, true, 60000, "");

            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            int rPos = 7;

            if (command.Length > 8)
            {
                if ((command[8] == 0xFF || command[9] == 0x01))
                {
                    rPos = 10;
                }
            }

            if (command != null && command.Length > 10 && command[10 + rPos] != 0x00)
            {
                return Common.getIDGError((byte)(command[8]), command[9 + rPos]);  
            }

            // Same bounds rule as the status query: the declared length must fit between offset 13
            // + rPos and the end of the reply.
            if (command == null || command.Length < 13 + rPos ||
                (command[11] * 256) + command[12] > command.Length - (13 + rPos))
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            keyslot = new byte[(command[11] * 256) + command[12]];

            Array.Copy(command, 13 + rPos, keyslot, 0, keyslot.Length);  

            return rt;
        }


        /// <summary>
        /// Sends exactly six address bytes with sub-command 0x80/0x07. A null array or any other
        /// length is rejected before sending.
        /// </summary>
        public static RETURN_CODE config_setEthernetMACAddress(byte[] address)
        {
            // This empty array is only the ref target. sendCommand fills it with the reply, which
            // the offset and status checks then read.
            var data = new Byte[] { };
            byte[] response = new byte[6];

            if (address == null || address.Length != 6)
            {
                return RETURN_CODE.SDK_PARMS_INVALID;
            }

            if (response.Length < 2)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(Common.makeP2Command(0x80, 0x07, address), ref data, true, 60000, "");

            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            int p = 7;

            if (data.Length > 8)
            {
                // for bt and spp
                if ((data[8] == 0xFF || data[9] == 0x01))
                {
                    p = 10;
                }
            }

            if (data != null && data.Length > 10 && data[10 + p] != 0x00)
            {
                return Common.getIDGError((byte)(data[8]), data[9 + p]);  
            }
            else
            {
                rt = RETURN_CODE.SDK_OK;
            }

            return rt;
        }


        /// <summary>
        /// Resolves an empty IP to the device's current IP, gets the comm object for the current
        /// device and connection type, and reads MAC option 0x00 through the per-IP instance.
        /// </summary>
        public static RETURN_CODE config_getEthernetMACAddress(ref byte[] address, string ip)
        {
            // fix empty value
            if (ip != null && ip.Length == 0)
            {
                // Only an empty string is replaced. A null IP passes through, and classDict later
                // files it under its shared no-IP key.
                ip = IDT_Device._ip;
            }

            // get current profile to setup Common Comm object
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(),
                                              IDT_Device.getConnectionType(), ip);

            // check for valid configuration
            if (comm == null)
            {
                // With no comm object for this device and connection, nothing is sent and the
                // caller gets OPER_FAILED.
                return RETURN_CODE.SDK_OPER_FAILED;
            }

            return classDict(ip).config_getMACAddress(ref address, 0x00, ip, comm);
        }


        /// <summary>
        /// Same flow as the Ethernet query but with option 0x01.
        /// </summary>
        public static RETURN_CODE config_getWiFiMACAddress(ref byte[] address, string ip)
        {
            // fix empty value
            if (ip != null && ip.Length == 0)
            {
                ip = IDT_Device._ip;
            }

            // get current profile to setup Common Comm object
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(),
                                              IDT_Device.getConnectionType(), ip);

            // check for valid configuration
            if (comm == null)
            {
                return RETURN_CODE.SDK_OPER_FAILED;
            }

            return classDict(ip).config_getMACAddress(ref address, 0x01, ip, comm);
        }


        /// <summary>
        /// Same flow as the Ethernet query but with option 0x02.
        /// </summary>
        public static RETURN_CODE config_getBLEMACAddress(ref byte[] address, string ip)
        {
            // fix empty value
            if (ip != null && ip.Length == 0)
            {
                ip = IDT_Device._ip;
            }

            // get current profile to setup Common Comm object
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(),
                                              IDT_Device.getConnectionType(), ip);

            // check for valid configuration
            if (comm == null)
            {
                return RETURN_CODE.SDK_OPER_FAILED;
            }

            return classDict(ip).config_getMACAddress(ref address, 0x02, ip, comm);
        }


        /// <summary>
        /// Shared MAC reader. The single option byte picks which interface is asked about. The six
        /// address bytes are copied from offset 11 + p, which is indexes 18 to 23 when p is 7.
        /// </summary>
        RETURN_CODE config_getMACAddress(ref byte[] address, byte option, string ip, IDTechComm comm)
        {
            byte[] data = { option };
            byte[] command = data;
            byte[] response = new byte[24];
            if (response.Length < 2)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            // This uses the comm object's executeCommand instead of the static sendCommand, so the
            // request goes over the connection that Profile.getComm returned.
            RETURN_CODE rt = comm.executeCommand(Common.makeP2Command(0x80, 0x08, data), ref command, true, 60000);

            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            int p = 7;

            if (command.Length > 8)
            {
                // for bt and spp
                if ((command[8] == 0xFF || command[9] == 0x01))
                {
                    p = 10;
                }
            }

            if (command != null && command.Length > 10 && command[10 + p] != 0x00)
            {
                return Common.getIDGError((byte)(command[8]), command[9 + p]);  
            }

            // The output is allocated only after the status check passes, so on any error the
            // caller's array is left untouched.
            address = new byte[6];

            Array.Copy(command, 11 + p, address, 0, 6);  

            return rt;
        }


        /// <summary>
        /// Tests each char against '0' to '9' by code value, so other Unicode digits fail. An empty
        /// string returns true. A null string throws in foreach, which is why callers check for
        /// null first.
        /// </summary>
        static bool IsDigitsOnly(string str)
        { 
            foreach (char c in str)
            { 
                if (c < '0' || c > '9') 
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Sets the Bluetooth name and password. If all three arguments are null, the request is
        /// sent with no payload. Otherwise all three must be valid, so a single null argument is
        /// rejected.
        /// </summary>
        public static RETURN_CODE config_setBluetoothParameters(string name, string oldPW, string newPW)
        {
            bool cancelOperation = false;

            if (name == null && oldPW == null && newPW == null)
            {
                // no parameters to update
                cancelOperation = true;
            }

            byte[] response = new byte[26];
            byte[] command = new byte[2];
            byte[] data = null;

            if (!cancelOperation)
            {
                // input checking
                if (name == null || name.Length == 0 || name.Length > 15)
                {
                    return RETURN_CODE.SDK_PARMS_INVALID;
                }
                 
                if (oldPW == null || oldPW.Length != 6)
                {
                    return RETURN_CODE.SDK_PARMS_INVALID;
                }

                if (newPW == null || newPW.Length != 6)
                {
                    return RETURN_CODE.SDK_PARMS_INVALID;
                }

                if (IsDigitsOnly(oldPW) != true)
                {
                    return RETURN_CODE.SDK_PARMS_INVALID;
                }

                if (IsDigitsOnly(newPW) != true)
                {
                    return RETURN_CODE.SDK_PARMS_INVALID;
                }

                //form command
                data = new Byte[13 + name.Length];
                int i = 0;

                // ASCII encoding yields one byte per char, so the byte count matches the character
                // count that was checked above.
                byte[] nameArray = Encoding.ASCII.GetBytes(name);
                Array.Copy(nameArray, 0, data, i, nameArray.Length);
                i += nameArray.Length;

                data[i++] = 0xAA; // seperate data fields

                byte[] oldPWArray = Encoding.ASCII.GetBytes(oldPW);
                Array.Copy(oldPWArray, 0, data, i, oldPWArray.Length);
                i += oldPWArray.Length;

                byte[] newPWArray = Encoding.ASCII.GetBytes(newPW);
                Array.Copy(newPWArray, 0, data, i, newPWArray.Length);
                i += newPWArray.Length;
            }

            // When the operation was cancelled, data is still null at this point, and the command
            // is built with no payload bytes.
            command = Common.makeP2Command(0x80, 0x09, data);

            if (command.Length < 2)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(command, ref response, true, 60000, "");
            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            int rPos = 7;

            if (response != null && response.Length > 8)
            {
                if ((response[8] == 0xFF || response[9] == 0x01))
                {
                    rPos = 10;
                }
            }

            if (response != null && response.Length > 10 && response[10 + rPos] != 0x00)
            {
                return Common.getIDGError((byte)(response[8]), response[9 + rPos]);  
            }
            else
            {
                rt = RETURN_CODE.SDK_OK;
            }

            return rt;
        }


        // Set Network Configuration
        // UPP only on device
        public static RETURN_CODE config_setNetworkConfiguration(bool isStatic,
                                                                 string address, string subnet, 
                                                                 string gateway, string dns)
        {
            byte[] response = new byte[10];
            // The default payload is a single 0x00 byte. That is what gets sent whenever isStatic
            // is false, and the address arguments are then ignored.
            byte[] command = Common.makeP2Command(0x80, 0x0A, new byte[] { 0x00 });

            if (isStatic)
            {
                // Null fields become empty strings, so each one is still sent as just its NUL
                // terminator and the field positions stay fixed.
                if (address == null)
                {
                    address = "";
                }

                if (subnet == null)
                {
                    subnet = "";
                }
            
                if (gateway == null)
                {
                    gateway = "";
                }

                if (dns == null)
                {
                    dns = "";
                }

                //form command
                string s = "\u0001" + address + "\0" +
                           subnet + "\0" +
                           gateway + "\0" +
                           dns + "\0";
                // The static payload is a 0x01 lead byte followed by address, subnet, gateway and
                // DNS, each terminated by NUL. With all four fields empty this is five bytes: 01
                // 00 00 00 00.
                command = Common.makeP2Command(0x80, 0x0A, Encoding.ASCII.GetBytes(s));
            }

            if (command.Length < 2)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(command, ref response, true, 60000, "");
            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            int rPos = 7;

            if (response != null && response.Length > 8)
            {
                if ((response[8] == 0xFF || response[9] == 0x01))
                {
                    rPos = 10;
                }
            }

            if (response != null && response.Length > 10 && response[10 + rPos] != 0x00)
            {
                return Common.getIDGError((byte)(response[8]), response[9 + rPos]);  
            }

            return rt;

        }


        /// <summary>
        /// Sends mode, SSID, password, address, subnet and gateway as NUL-terminated ASCII fields.
        /// Length limits apply to every field except mode. Every string argument must be non-null,
        /// because .Length is read without a null check.
        /// </summary>
        public static RETURN_CODE config_setWifiConfig(string mode, 
                                                       string ssid, string password,
                                                       string address, string subnet, string gateway)
        {
            // SSID, address, subnet and gateway must be 1 to 20 characters and the password 1 to
            // 30. Any empty field rejects the whole call.
            if (ssid.Length == 0 || ssid.Length > 20 ||
                password.Length == 0 || password.Length > 30 ||
                address.Length == 0 || address.Length > 20 ||
                subnet.Length == 0 || subnet.Length > 20 ||
                gateway.Length == 0 || gateway.Length > 20)
            {
                return RETURN_CODE.SDK_PARMS_INVALID;
            }

            byte[] response = new byte[4];
            // mode is appended as text, not converted from hex, so the device receives its
            // characters as they are.
            string cmd = mode + "\0" +
                         ssid + "\0" +
                         password + "\0" +
                         address + "\0" +
                         subnet + "\0" +
                         gateway + "\0";
            byte[] command = Common.makeP2Command(0x80, 0x0C, Encoding.ASCII.GetBytes(cmd));

            if (command.Length < 2)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(command, ref response, true, 60000, "");
            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            int rPos = 7;

            if (response != null && response.Length > 8)
            {
                if ((response[8] == 0xFF || response[9] == 0x01))
                {
                    rPos = 10;
                }
            }

            if (response != null && response.Length > 10 && response[10 + rPos] != 0x00)
            {
                return Common.getIDGError((byte)(response[8]), response[9 + rPos]);  
            }

            return rt;
        }


        /// <summary>
        /// Reads the Wi-Fi settings back. It decodes a mode byte and then up to five NUL-separated
        /// strings into the ref outputs.
        /// </summary>
        public static RETURN_CODE config_getWifiConfig(ref byte mode, ref string ssid, ref string password,
            ref string address, ref string subnet, ref string gateway)
        {
            byte[] response = new byte[117]; // strings may be up to 30
            byte[] command = Common.makeP2Command(0x80, 0x0D);
            bool reportError = true;

            if (command.Length < 2)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(command, ref response, reportError, 60000, "");

            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            int rPos = 7;

            if (response.Length > 8)
            {
                if ((response[8] == 0xFF || response[9] == 0x01))
                {
                    rPos = 10;
                }
            }

            if (response != null && response.Length > 10 && response[10 + rPos] != 0x00)
            {
                return Common.getIDGError((byte)(response[8]), response[9 + rPos]);  
            }
            else
            {
                rt = RETURN_CODE.SDK_OK;
            }

            // A zero two-byte length at bytes 11 to 12 means there is no data. The method returns
            // OK and leaves every ref output as the caller passed it.
            if ((response[11] * 256) + response[12] == 0)
            {
                return rt;
            }

            mode = response[13];

            // s marks the start of the current string and i scans forward. Both begin at offset 11
            // + rPos.
            int s = 11 + rPos, i = s;

            string[] results = new string[5];
            int strLen = 0;

            // Stops after five strings or at the end of the buffer. If fewer than five are found,
            // the remaining results stay null and the matching outputs are set to null.
            while (i < response.Length && strLen < results.Length)
            {
                // Advances to the next NUL. If no NUL remains, the last segment runs to the end of
                // the reply.
                while (i < response.Length && response[i] != 0x00)
                {
                     i++;
                }

                byte[] array1 = new byte[i - s]; // non-NULL bytes
                Array.Copy(response, s, array1, 0, array1.Length);
                // Skips past the NUL, so the next string starts on the following byte.
                i++;
                s = i;

                // convert ASCII byte array string to text
                StringBuilder hex = new StringBuilder(array1.Length * 2);
                foreach (byte bb in array1)
                {
                    hex.AppendFormat("{0:x2}", bb);
                }

                // convert hex to text
                string hexString = hex.ToString();
                string s1 = string.Empty;
                for (int j = 0; j < hexString.Length; j += 2)
                {
                    string result = string.Empty;
                    result += (char)Convert.ToChar(Convert.ToUInt32(hexString.Substring(j, 2), 16));
                    s1 += result.ToString();
                }

                results[strLen] = s1;
                strLen++;
            }

            ssid = results[0];
            password = results[1];
            address = results[2];
            subnet = results[3];
            gateway = results[4];
 
            return rt;
        }


        /// <summary>
        /// Sends the work mode via getByteArray, the same helper used for the hex literals here, so
        /// callers supply the mode in that form. Reply handling is the usual offset and status
        /// check.
        /// </summary>
        public static RETURN_CODE config_setWirelessWorkMode(string mode)
        {
            byte[] command = Common.makeP2Command(0x80, 0x0E, Common.getByteArray(mode));
            byte[] response = new byte[4];

            if (command.Length < 2)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(command, ref response, true, 60000, "");
            if (rt != RETURN_CODE.SDK_OK)
            {
               return rt;
            }

            int rPos = 7;

            if (response != null && response.Length > 8)
            {
                if ((response[8] == 0xFF || response[9] == 0x01))
                {
                    rPos = 10;
                }
            }

            if (response != null && response.Length > 10 && response[10 + rPos] != 0x00)
            {
                return Common.getIDGError((byte)(response[8]), response[9 + rPos]);  
            }

            return rt;
        }


        /// <summary>
        /// Reads the work mode back. The result is the byte at index 11 of the reply.
        /// </summary>
        public static RETURN_CODE config_getWirelessWorkMode(ref byte mode)
        {
            byte[] response = new byte[6];
            byte[] command = Common.makeP2Command(0x80, 0x0F);

            if (command.Length < 2)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(command, ref response, true, 60000, "");

            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            int rPos = 7;

            if (response.Length > 8)
            {
                if ((response[8] == 0xFF || response[9] == 0x01))
                {
                    rPos = 10;
                }
            }

            if (response != null && response.Length > 10 && response[10 + rPos] != 0x00)
            {
                return Common.getIDGError((byte)(response[8]), response[9 + rPos]);  
            }
            else
            {
                rt = RETURN_CODE.SDK_OK;
            }

            mode = response[11];

            return rt;
        }


        // resulting data order is: IP, subnet, gateway, DNS
        public static RETURN_CODE config_getNetworkConfiguration(ref bool isStatic,
            ref string address, ref string subnet, ref string gateway, ref string dns)
        {
            byte[] response = new byte[64];
            byte[] command = Common.makeP2Command(0x80, 0x0B);
            bool reportError = true;

            if (command.Length < 2)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(command, ref response, reportError, 60000, "");

            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            int rPos = 7;

            // Replies shorter than 8 bytes are rejected here, before bytes 8 and 9 are read to
            // choose the offset.
            if (response == null || response.Length < 8)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            if (response.Length > 8)
            {
                if ((response[8] == 0xFF || response[9] == 0x01))
                {
                    rPos = 10;
                }
            }

            if (response != null && response.Length > 10 && response[10 + rPos] != 0x00)
            {
                return Common.getIDGError((byte)(response[8]), response[9 + rPos]);  
            }
            else
            {
                rt = RETURN_CODE.SDK_OK;
            }

            // The two length bytes sit at 12 + rPos and 13 + rPos, and the text starts at 15 +
            // rPos, so shorter replies cannot be parsed.
            if (response.Length < 15 + rPos)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            // Only the value 0x01 means static. Any other byte, zero or not, sets isStatic to
            // false.
            if (response[11] == 0x01)
            {
                isStatic = true;
            }
            else
            {
                isStatic = false;
            }
 
            // The big-endian length minus 3 is the text size. For example, with rPos = 7 and bytes
            // 19 and 20 set to 0x00, 0x20, this gives 29 bytes read from index 22.
            int resultLength = (response[12 + rPos] * 256) + response[13 + rPos] - 3;

            // A declared length under 3 gives a negative size, and too large a length would
            // overrun the buffer. Both are rejected before allocating.
            if (resultLength < 0 || resultLength > response.Length - (15 + rPos))
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            byte[] result = new byte[resultLength]; // non-NULL bytes

            Array.Copy(response, 15 + rPos, result, 0, result.Length);

            string sAddress = Encoding.UTF8.GetString(result);

            char[] delimiterChars = { (char)(0x00) };

            // Splitting on NUL gives one element per field. A trailing NUL adds an empty last
            // element, which is ignored because only indexes 0 to 3 are used.
            String[] s = sAddress.Split(delimiterChars);

            if (s.Length > 0)
            {
                address = s[0];
            }

            if (s.Length > 1)
            {
                subnet = s[1];
            }

            if (s.Length > 2)
            {
                gateway = s[2];
            }

            if (s.Length > 3)
            {
                dns = s[3];
            }

            return rt;
        }


        /// <summary>
        /// The optional IP parameter defaults to empty, which resolves to the device's current IP.
        /// The call is then handed to the per-IP instance with the resolved comm object.
        /// </summary>
        public static RETURN_CODE config_setMasking(byte prePAN, byte postPAN, 
                                                    byte asciiMask, byte hexMask, bool maskExp,
                                                    string ip = "")
        {
            // fix empty value
            if (ip != null && ip.Length == 0)
            {
                ip = IDT_Device._ip;
            }

            // get current profile to setup Common Comm object
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(),
                                              IDT_Device.getConnectionType(), ip);

            // check for valid configuration
            if (comm == null)
            {
                return RETURN_CODE.SDK_OPER_FAILED;
            }

            return 
              classDict(ip).config_setMasking(prePAN, postPAN, asciiMask, hexMask, maskExp, ip, comm);
        }


        /// <summary>
        /// Sends a fixed 17-byte raw request with the five masking values written in. The request
        /// does not go through makeP2Command. The reply is judged by its first byte instead of by
        /// the rPos offsets.
        /// </summary>
        RETURN_CODE config_setMasking(byte prePAN, byte postPAN,
                                      byte asciiMask, byte hexMask, bool maskExp, 
                                      string ip, IDTechComm comm)
        {
            // input checking
            if (prePAN < 0x00 || prePAN > 0x06)
            {
                return RETURN_CODE.SDK_PARMS_INVALID;
            }

            if (postPAN < 0x00 || postPAN > 0x04)
            {
                return RETURN_CODE.SDK_PARMS_INVALID;
            }

            if (asciiMask < 0x01 || asciiMask > 0xFF)
            {
                return RETURN_CODE.SDK_PARMS_INVALID;
            }

            if (hexMask < 0x01 || hexMask > 0xFF)
            {
                return RETURN_CODE.SDK_PARMS_INVALID;
            }

            byte[] data = { 0x00, 0x00, 0x00, 0x00, 0x10, 0x00, 0x00, 0x10,
                            0x08,
                            0x10,
                            0x08,
                            0x10,
                            0x00, 0x10,
                            0x00, 0x10, 0x00 };

            // Only indexes 8, 10, 12, 14 and 16 change. The template's other bytes are sent
            // exactly as written.
            data[8] = prePAN;
            data[10] = postPAN;
            data[12] = asciiMask;
            data[14] = hexMask;

            // When maskExp is false, byte 16 keeps the template value 0x00.
            if (maskExp)
            {
                data[16] = 0xFF;
            }

            byte[] command = data;
            byte[] response = new byte[40];
            bool reportError = true;

            if (response.Length < 2)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            // data is sent, and command, which starts out as the same array, receives the reply.
            RETURN_CODE rt = comm.executeCommand(data, ref command, reportError, 60000);
    
            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }
            // A two-byte reply starting with 0 is treated as unsupported. Any other reply with a
            // non-zero first byte is turned into an error from bytes 1 and 2.
            if (command.Length == 2 && command[0] == 0x00)
            {
                return RETURN_CODE.SDK_OPER_NA;                    
            }
            else if (command[0] != 0x00)
            {
                return Common.getIDGError(command[1], command[2]);  
            }

            return rt;
        }


        /// <summary>
        /// Same IP and comm resolution as the setter, then forwards to the instance reader.
        /// </summary>
        public static RETURN_CODE config_getMasking(ref byte prePAN, ref byte postPAN,
                                                    ref byte asciiMask, ref byte hexMask,
                                                    ref bool maskExp, string ip = "")
        {
            // fix empty value
            if (ip != null && ip.Length == 0)
            {
                ip = IDT_Device._ip;
            }

            // get current profile to setup Common Comm object
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(),
                                              IDT_Device.getConnectionType(), ip);

            // check for valid configuration
            if (comm == null)
            {
                return RETURN_CODE.SDK_OPER_FAILED;
            }

            return 
              classDict(ip).config_getMasking(ref prePAN, ref postPAN, 
                                              ref asciiMask, ref hexMask, ref maskExp, ip, comm);
        }


        /// <summary>
        /// Reads masking settings as TLV data. The value of tag DF803F must be 10 hex characters.
        /// Its five bytes map, in order, to prePAN, postPAN, ASCII mask, hex mask, and an expiry
        /// flag that is true only for 0xFF.
        /// </summary>
        RETURN_CODE config_getMasking(ref byte prePAN, ref byte postPAN,
                                      ref byte asciiMask, ref byte hexMask,
                                      ref bool maskExp, string ip, IDTechComm comm)
        {
            byte[] response = new byte[2];
            byte[] command = Common.getByteArray("0000000010000010");
            bool reportError = true;

            if (command.Length < 2)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = comm.executeCommand(command, ref response, reportError, 60000);

            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            if (response.Length == 2 && response[0] == 0x00)
            {
                return RETURN_CODE.SDK_OPER_NA;       
            }
            else if (response[0] != 0x00)
            {
                return Common.getIDGError(response[1], response[2]);  
            }

            // The TLV length is read from bytes 23 and 24, and the data starts at byte 25, so a
            // reply of 25 bytes is the minimum to parse.
            if (response.Length < 25)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            int len = response[23] * 256 + response[24];

            if (len > response.Length - 25)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }
            byte[] data1 = new byte[len];

            Array.Copy(response, 25, data1, 0, len);

            // parse returned TLV data
            Dictionary<string,string> dictionary = Common.processTLVUnencrypted(data1, true);

            // If the tag is present but its value is not exactly 10 hex characters, no output is
            // written. Only a missing tag resets the outputs to the defaults below.
            if (dictionary.ContainsKey("DF803F") == true)
            {
                string maskingHex = dictionary["DF803F"];
          
                if (maskingHex.Length == 10)
                {
                    byte[] masking = Common.getByteArray(maskingHex);
                    prePAN    = masking[0];
                    postPAN   = masking[1];
                    asciiMask = masking[2];
                    hexMask   = masking[3];

                    maskExp = (masking[4] == 0xFF);
                }
            }
            else
            {
                // set to defaults
                prePAN    = 0x06; 
                // The defaults returned when the tag is absent are prePAN 6, postPAN 4, ASCII mask
                // 0x08, hex mask 0x10, and expiry masking off.
                postPAN   = 0x04; 
                asciiMask = 0x08; 
                hexMask   = 0x10; 
                maskExp   = false; 
            }

            return rt;
        }


        /// <summary>
        /// The optional IP defaults to empty, which resolves to the device's current IP before the
        /// call is forwarded.
        /// </summary>
        public static RETURN_CODE config_setTrackFormat(byte option, string ip = "")
        {
            // fix empty value
            if (ip != null && ip.Length == 0)
            {
                ip = IDT_Device._ip;
            }

            // get current profile to setup Common Comm object
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(),
                                              IDT_Device.getConnectionType(), ip);

            // check for valid configuration
            if (comm == null)
            {
                return RETURN_CODE.SDK_OPER_FAILED;
            }

            return classDict(ip).config_setTrackFormat(option, ip, comm);
        }


        /// <summary>
        /// Writes the option into byte 10 of a fixed 11-byte raw request. Only options 0 to 4 are
        /// accepted. The reply is judged by its first byte, as in the masking setter.
        /// </summary>
        RETURN_CODE config_setTrackFormat(byte option, string ip, IDTechComm comm)
        {
            if (option < 0x00 || option > 0x04)
            {
                return RETURN_CODE.SDK_PARMS_INVALID;
            }

            byte[] data = { 0x00, 0x00, 0x00, 0x00, 0x17, 0x00, 0x00, 0x17, 0x00, 0x17, 0x00 };
            data[10] = option;

            byte[] command = data;
            byte[] response = new byte[12];
            bool reportError = true;

            if (response.Length < 2)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = comm.executeCommand(data, ref command, reportError, 60000);
    
            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            if (command.Length == 2 && command[0] == 0x00)
            {
                return RETURN_CODE.SDK_OPER_NA;       
            }
            else if (command[0] != 0x00)
            {
                return Common.getIDGError(command[1], command[2]);  
            }

            return rt;
        }


        public static RETURN_CODE config_getTrackFormat(ref byte option, string ip = "")
        {
            // fix empty value
            if (ip != null && ip.Length == 0)
            {
                ip = IDT_Device._ip;
            }

            // get current profile to setup Common Comm object
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(),
                                              IDT_Device.getConnectionType(), ip);

            // check for valid configuration
            if (comm == null)
            {
                return RETURN_CODE.SDK_OPER_FAILED;
            }

            return classDict(ip).config_getTrackFormat(ref option, ip, comm);
        }


        /// <summary>
        /// Reads the track format. The TLV length is at bytes 3 and 4 and the data starts at byte
        /// 5. The value of tag DF803F must be two hex characters, which give one byte.
        /// </summary>
        RETURN_CODE config_getTrackFormat(ref byte option, string ip, IDTechComm comm)
        {
            byte[] response = new byte[2];
            byte[] command = Common.getByteArray("0000000017000017");
            bool reportError = true;

            if (command.Length < 2)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = comm.executeCommand(command, ref response, reportError, 60000);

            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            if (response.Length == 2 && response[0] == 0x00)
            {
                return RETURN_CODE.SDK_OPER_NA;       
            }
            else if (response[0] != 0x00)
            {
                return Common.getIDGError(response[1], response[2]);  
            }

            // This check runs after bytes 0 to 2 have already been read, and it makes sure the
            // length field at bytes 3 and 4 is present.
            if (response == null || response.Length < 8)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            int len = response[3] * 256 + response[4];

            if (len > response.Length - 5)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }
            byte[] data1 = new byte[len];

            Array.Copy(response, 5, data1, 0, len);

            // parse returned TLV data
            Dictionary<string,string> dictionary = Common.processTLVUnencrypted(data1, true);

            if (dictionary.ContainsKey("DF803F") == true)
            {
                string formatHex = dictionary["DF803F"];

                if (formatHex.Length == 2)
                {
                    byte[] format = Common.getByteArray(formatHex);
                    option = format[0];
                }
            }
            else
            {
                // A missing tag yields option 0. A present tag with a value of the wrong length
                // leaves option unchanged.
                option = 0x00; // default value
            }

            return rt;
        }


        /// <summary>
        /// The optional IP defaults to empty, which resolves to the device's current IP before the
        /// call is forwarded.
        /// </summary>
        public static RETURN_CODE config_setWhiteList(byte[] data, string ip = "")
        {
            // fix empty value
            if (ip != null && ip.Length == 0)
            {
                ip = IDT_Device._ip;
            }

            // get current profile to setup Common Comm object
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(),
                                              IDT_Device.getConnectionType(), ip);

            // check for valid configuration
            if (comm == null)
            {
                return RETURN_CODE.SDK_OPER_FAILED;
            }

            return classDict(ip).config_setWhiteList(data, ip, comm);
        }


        /// <summary>
        /// Loads the list in three exchanges on the same sub-command 0x00/0xF8: a start request
        /// with five zero bytes, the caller's blob, and a terminator whose last byte is 0x01. There
        /// is a one-second pause between steps. The first failing step ends the method and its code
        /// is returned.
        /// </summary>
        RETURN_CODE config_setWhiteList(byte[] blob, string ip, IDTechComm comm)
        {
            byte[] response = new byte[2];
            byte[] command = Common.makeP2Command(0x00, 0xF8, new byte[5]);
            bool reportError = true;

            //-------------------------------------------------------------------
            if (command.Length < 2)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = comm.executeCommand(command, ref response, reportError, 60000);

            // check response from device
            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            if (response.Length == 2 && response[0] == 0x00)
            {
                return RETURN_CODE.SDK_OPER_NA;
            }

            // rPos is worked out from the first reply only. The status checks after the data and
            // terminator steps reuse that offset.
            int rPos = 7;

            if (response.Length > 8)
            {
                if ((response[8] == 0xFF || response[9] == 0x01))
                {
                    rPos = 10;
                }
            }

            // Unlike the other methods, this reads the status byte without a length guard, so a
            // short reply throws instead of returning a code.
            if (response[10 + rPos] != 0x00)
            {
                return Common.getIDGError(response[8], response[9 + rPos]);  
            }

            // The one-second wait separates the start request from the data transfer, and later
            // the data from the terminator.
            Common.pause(1000);

            //-------------------------------------------------------------------
            // set white list data

            command = Common.makeP2Command(0x00, 0xF8, blob);

            rt = comm.executeCommand(command, ref response, reportError, 60000);

            // check response from device
            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            if (response.Length == 2 && response[0] == 0x00)
            {
                return RETURN_CODE.SDK_OPER_NA;
            }

            if (response[10 + rPos] != 0x00)
            {
                return Common.getIDGError(response[8], response[9 + rPos]);  
            }

            Common.pause(1000);

            //-------------------------------------------------------------------
            // termination

            byte bSet = 0x00;
            byte bCla = 0xF8;
            byte[] data = new byte[5];
            // Only the last byte differs from the start request, which sends five zeros.
            data[4] = 0x01;
            command = Common.makeP2Command(bSet, bCla, data);

            rt = comm.executeCommand(command, ref response, reportError, 60000);

            // check response from device
            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            if (response.Length == 2 && response[0] == 0x00)
            {
                return RETURN_CODE.SDK_OPER_NA;    
            }

            if (response[10 + rPos] != 0x00)
            {
                return Common.getIDGError(response[8], response[9 + rPos]);  
            }

            return rt;
        }


        // read device white list table
        public static RETURN_CODE config_getWhiteList(ref Dictionary<string, string> data, string ip = "")
        {
            // fix empty value
            if (ip != null && ip.Length == 0)
            {
                ip = IDT_Device._ip;
            }

            // get current profile to setup Common Comm object
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(),
                                              IDT_Device.getConnectionType(), ip);

            // check for valid configuration
            if (comm == null)
            {
                return RETURN_CODE.SDK_OPER_FAILED;
            }

            return classDict(ip).config_getWhiteList(ref data, ip, comm);
        }


        // read device white list table
        RETURN_CODE config_getWhiteList(ref Dictionary<string, string> blob, string ip, IDTechComm comm)
        {
            byte[] response = new byte[2];
            byte[] command = Common.makeP2Command(0x00, 0xF9);
            bool reportError = true;

            //-------------------------------------------------------------------
            if (command.Length < 2)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = comm.executeCommand(command,  ref response, reportError, 60000);

            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            if (response.Length == 2 && response[0] == 0x00)
            {
                return RETURN_CODE.SDK_OPER_NA;
            }
            else if (response[0] != 0x00)
            {
                return Common.getIDGError(response[1], response[2]);  
            }

            // The caller's reference is replaced before parsing. If a later bounds check fails,
            // the caller keeps the entries parsed up to that point.
            blob = new Dictionary<string, string>();

            if (response.Length > 5 && response[3] == 0xDF && response[4] == 0x80 && response[5] == 0x50)
            {
                int i = 6;

                if (i >= response.Length)
                {
                    return RETURN_CODE.SDK_REQUEST_INVALID;
                }

                // The length byte follows BER rules. Below 0x81 it is the length itself. 0x81
                // means the next byte is the length. 0x82 means the next two bytes are a
                // big-endian length, so 82 01 10 gives 272.
                int listLength = response[i++];

                if (listLength == 0x81)
                {
                    if (i >= response.Length)
                    {
                        return RETURN_CODE.SDK_REQUEST_INVALID;
                    }

                    listLength = response[i++];
                }
                else if (listLength == 0x82)
                {
                    if (i + 1 >= response.Length)
                    {
                        return RETURN_CODE.SDK_REQUEST_INVALID;
                    }

                    var lengthHigh = response[i++];

                    // TLV length of MKSN data
                    listLength = (lengthHigh * 256) + response[i++];
                }

                // The declared list length must fit in the bytes that remain, so the copy below
                // cannot overrun the buffer.
                if (listLength > response.Length - i)
                {
                    return RETURN_CODE.SDK_REQUEST_INVALID;
                }

                byte[] entries = new byte[listLength];
                Array.Copy(response, i, entries, 0, listLength);

                int pos = 0;

                // Each entry must have at least two bytes. An entry starting with 0xFF also needs
                // a third byte, which holds its total size.
                while (pos < listLength)
                {
                    if (pos + 1 >= listLength)
                    {
                        return RETURN_CODE.SDK_REQUEST_INVALID;
                    }

                    if (entries[pos] == 0xFF)
                    {
                        if (pos + 2 >= listLength)
                        {
                            return RETURN_CODE.SDK_REQUEST_INVALID;
                        }

                        int ksnLength =  entries[pos + 1]; // MKSN
                        // For a 0xFF entry, byte pos+1 gives the key length, and byte pos+2 minus
                        // 3 minus that key length gives the value length. Example FF 04 0B: a
                        // 4-byte key from pos+4, a 4-byte value from pos+10, and the entry spans
                        // 14 bytes.
                        int dataLength = (entries[pos + 2] - 3) - ksnLength; // MKSN

                        if (dataLength < 0 ||
                            pos + 4 + ksnLength > listLength ||
                            pos + 6 + ksnLength + dataLength > listLength)
                        {
                            return RETURN_CODE.SDK_REQUEST_INVALID;
                        }

                        byte[] iGetKsnBuffer = new byte[ksnLength];
                        byte[] iGetHexBuffer = new byte[dataLength];

                        Array.Copy(entries, pos + 4, iGetKsnBuffer, 0, ksnLength);
                        Array.Copy(entries, pos + 6 + ksnLength, iGetHexBuffer, 0, dataLength);

                        string s = Common.getHexStringFromBytes(iGetKsnBuffer);

                        // If a key repeats, the first value is kept and later ones are skipped
                        // without an error.
                        if (!blob.ContainsKey(s))
                        {
                            blob.Add(s, Common.getHexStringFromBytes(iGetHexBuffer));
                        }
                    }
                    else
                    {
                        // A plain entry is a length byte followed by that many bytes. Those bytes,
                        // in hex, become a key with an empty value.
                        int dataLength = entries[pos + 1]; // MKSN

                        if (pos + 2 + dataLength > listLength)
                        {
                            return RETURN_CODE.SDK_REQUEST_INVALID;
                        }

                        byte[] iGetHexBuffer = new byte[dataLength];

                        Array.Copy(entries, pos + 2, iGetHexBuffer, 0, dataLength);

                        string s = Common.getHexStringFromBytes(iGetHexBuffer);
                        if (!blob.ContainsKey(s))
                        {
                            blob.Add(s, "");
                        }
                    }
                    // The step size depends on the entry type: 3 plus byte pos+2 for a 0xFF entry,
                    // or 2 plus byte pos+1 otherwise. In the example above, FF 04 0B advances pos
                    // by 14.
                    pos += entries[pos] == 0xFF ? entries[pos + 2] + 3 : entries[pos + 1] + 2;
                }
            }

            return rt;
        }

          
        /// <summary>
        /// Each field is range-checked on its own: year 0 to 99, month 1 to 12, day 1 to 31. Month
        /// and day are not checked against each other, so day 31 is accepted for any month.
        /// </summary>
        public static RETURN_CODE config_setDate(int year, int month, int day)
        {
            if (year < 0 || year > 99)
            {
                return RETURN_CODE.SDK_PARMS_INVALID;
            }
            
            if (month < 1 || month > 12)
            {
                return RETURN_CODE.SDK_PARMS_INVALID;
            }

            if (day < 1 || day > 31)
            {
                return RETURN_CODE.SDK_PARMS_INVALID;
            }

            // Each value becomes two decimal digits that are then read as hex. The digits end up
            // packed into one byte per field, so month 11 is sent as 0x11.
            byte[] data = Common.makeP2Command(0x80, 0x10, Common.getByteArray(year.ToString("D2") + month.ToString("D2") + day.ToString("D2")));
            byte[] command = null;

            if (data.Length < 2)
            {
                // error with command
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            // Without a timeout argument, this uses the shorter sendCommand overload. command
            // starts out null and is filled with the reply.
            RETURN_CODE rt = IDTechComm.sendCommand(data, ref command, true, "");

            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            if (command.Length == 2 && command[0] == 0x00)
            {
                return RETURN_CODE.SDK_OPER_NA;
            
            }

            int m = 7;

            if (command.Length > 8)
            {
                if ((command[8] == 0xFF || command[9] == 0x01))
                {
                    m = 10;
                }
            }

            // The status byte is read with no length guard, so a reply shorter than 10 + m + 1
            // bytes throws here.
            if (command[10 + m] != 0x00)
            {
                return Common.getIDGError((byte)(command[8]), command[9 + m]);  
            }

            return rt;
        }


        /// <summary>
        /// Reads four BCD bytes for century, year, month and day. The outputs are only written when
        /// the reply is longer than 14 bytes.
        /// </summary>
        public static RETURN_CODE config_getDate(ref int year, ref int month, ref int day)
        {
            byte[] command = Common.makeP2Command(0x80, 0x11);
            byte[] response = null;
            bool reportError = false;  // old devices do not recognize and respond with error

            if (command.Length < 2)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(command, ref response, reportError, "");

            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            if (response.Length == 2 && response[0] == 0x00)
            {
                return RETURN_CODE.SDK_OPER_NA;
            }

            int p = 7;

            if (response.Length > 8)
            {
                if ((response[8] == 0xFF || response[9] == 0x01))
                {
                    p = 10;
                }
            }

            if (response[10 + p] != 0x00)
            {
                return Common.getIDGError(response[8], response[9 + p]);  
            }

            if (response.Length > 14)
            {
                byte bCentury = response[11];
                byte bYear    = response[12];
                byte bMonth   = response[13];
                byte bDay     = response[14];

                // The century is scaled by 100. For example, BCD bytes 0x12 and 0x34 give 12 * 100
                // + 34 = 1234.
                year  = Common.BcdToDec(bCentury) * 100 + Common.BcdToDec(bYear);
                month = Common.BcdToDec(bMonth);
                day   = Common.BcdToDec(bDay);
            }

            return rt;
        }


        /// <summary>
        /// Hour must be 0 to 23 and minute 0 to 59. The pair is sent as packed decimal digits, so
        /// 9:05 becomes "0905" and then bytes 0x09 0x05.
        /// </summary>
        public static RETURN_CODE config_setTime(int hour, int minute)
        {
            if (hour < 0 || hour > 23)
            {
                return RETURN_CODE.SDK_PARMS_INVALID;
            }
            
            if (minute < 0 || minute > 59)
            {
                return RETURN_CODE.SDK_PARMS_INVALID;
            }

            byte[] data = Common.makeP2Command(0x80, 0x12, Common.getByteArray(hour.ToString("D2") + minute.ToString("D2")));
            byte[] command = null;

            if (data.Length < 2)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(data, ref command, true, "");

            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            if (command.Length == 2 && command[0] == 0x00)
            {
                return RETURN_CODE.SDK_OPER_NA;       
            }

            int p = 7;

            if (command.Length > 8)
            {
                if ((command[8] == 0xFF || command[9] == 0x01))
                {
                    p = 10;
                }
            }

            if (command[10 + p] != 0x00)
            {
                return Common.getIDGError((byte)(command[8]), command[9 + p]);  
            }

            return rt;
        }


        /// <summary>
        /// Reads hour and minute as BCD bytes 11 and 12. Bytes 0x23 0x59 decode to 23 and 59.
        /// Shorter replies return OK and leave the outputs untouched.
        /// </summary>
        public static RETURN_CODE config_getTime(ref int hour, ref int minute)
        {
            byte[] command = Common.makeP2Command(0x80, 0x13);
            byte[] response = null;
            bool reportError = false;  // old devices do not recognize and respond with error

            if (command.Length < 2)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(command, ref response, reportError, "");

            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            if (response.Length == 2 && response[0] == 0x00)
            {
                return RETURN_CODE.SDK_OPER_NA;        
            }

            int p = 7;

            if (response.Length > 8)
            {
                if ((response[8] == 0xFF || response[9] == 0x01))
                {
                    p = 10;
                }
            }

            if (response[10 + p] != 0x00)
            {
                return Common.getIDGError(response[8], response[9 + p]);  
            }

            if (response.Length > 12)
            {
                var bhour = response[11];
                var bmin  = response[12];

                hour   = Common.BcdToDec(bhour);
                minute = Common.BcdToDec(bmin);
            }

            return rt;
        }


        /// <summary>
        /// Same IP and comm resolution as the other wrappers. The serial number is then read over
        /// that comm object.
        /// </summary>
        public static RETURN_CODE config_getSerialNumber(ref string sNumber, string ip)
        {
            // fix empty value
            if (ip != null && ip.Length == 0)
            {
                ip = IDT_Device._ip;
            }

            // get current profile to setup Common Comm object
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(),
                                              IDT_Device.getConnectionType(), ip);

            // check for valid configuration
            if (comm == null)
            {
                return RETURN_CODE.SDK_OPER_FAILED;
            }

            return classDict(ip).config_getSerialNumber(ref sNumber, ip, comm);
        }


        /// <summary>
        /// Sends a fixed request. It accepts the reply only if byte 6 is zero and the reply is at
        /// least 30 bytes, then turns the payload into a string without NUL characters.
        /// </summary>
        RETURN_CODE config_getSerialNumber(ref string sNumber, string ip, IDTechComm comm)
        {
            byte[] response = new byte[33];
            byte[] command = new byte[8];
            bool reportError = true;

            command = Common.getByteArray("470001");

            if (command.Length < 2)
            {
                // error with command
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = comm.executeCommand(command, ref response, reportError, 60000);

            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            // check return code from reader for 'supported' or 'OK'
            if (!(response[6] == 0x00 && response.Length >= 30))
            {
                // BLE and serial mode
                if (response.Length == 26 || response.Length == 28)
                {
                    // In a 26- or 28-byte error reply, byte 5 must echo the first request byte
                    // (0x47) before bytes 9 and 10 are read as a big-endian error code.
                    if (response[5] == 0x47)
                    {
                        return (RETURN_CODE)((response[9] << 8) + response[10]);
                    }
                }

                return RETURN_CODE.SDK_UNKNOWN;
            }

            // The payload runs from byte 8 and leaves off the last two bytes. A 33-byte reply
            // yields 23 bytes, from index 8 to 30.
            byte[] iSerialNumber = new byte[response.Length - 10];
            for (int i = 0; i < iSerialNumber.Length; i++)
            {
                iSerialNumber[i] = response[i + 8];
            }

            // This four-byte pattern is 00 01 00 01. A payload equal to it is replaced by the
            // fixed literal string below.
            byte[] iSerialOne = new byte[4];
            iSerialOne[1] = (byte)(0x01);
            iSerialOne[3] = (byte)(0x01);

            if (iSerialNumber.SequenceEqual(iSerialOne))
            {
                sNumber = "12345678123456781234567812345678";
            }
            else
            {
                sNumber = Encoding.ASCII.GetString(iSerialNumber);
            }

            // Embedded and trailing NULs are removed, so padding in the reply does not show up in
            // the returned text.
            sNumber = sNumber.Replace("\0", string.Empty);
            return rt;
        }


        /// <summary>
        /// A null or empty serial is replaced by 32 '0' characters. Otherwise the length must be
        /// exactly 32 or 64. The text is converted by asciiToHex and appended to a fixed hex
        /// prefix.
        /// </summary>
        static RETURN_CODE config_setSerialNumber(string serial)
        {
            byte[] response = new byte[4];
            byte[] command = new byte[8];

            if (serial == null || serial.Length == 0)
            {
                serial = "00000000000000000000000000000000";
            }
            else if (serial.Length != 32 && serial.Length != 64)
            {
                return RETURN_CODE.SDK_PARMS_INVALID;
            }

            string newSerial = IDT_Device.sharedController.asciiToHex(serial);
            command = Common.getByteArray("4700FE" + newSerial);

            if (command.Length < 2)
            {
                // error with command
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(command, ref response, true, "");

            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            // check return code from reader for 'supported' or 'OK'
            if (!(response[3] == 0x00))
            {
                // BLE and serial mode
                if (response.Length == 8 || response.Length == 12)
                {
                    if (response[2] == 0x47)
                    {
                        return (RETURN_CODE)((response[6] << 8) + response[7]);
                    }
                }

                return RETURN_CODE.SDK_UNKNOWN;
            }

            return rt;       
        }


        /// <summary>
        /// Byte 0 is 0x6F when the MSR LED is not under firmware control, and byte 1 is 0x7F when
        /// the ICC LED is not. Both false gives 95006F7F5900 and both true gives 9500000059 00.
        /// </summary>
        public static RETURN_CODE config_setLEDController(bool firmwareControlMSRLED,
                                                          bool firmwareControlICCLED = true)
        {
            byte[] response = new byte[4];
            byte[] command = new byte[8];
            bool reportError = true;

            byte iLEDbyte0 = 0x00;
            byte iLEDbyte1 = 0x00;

            if (!firmwareControlMSRLED)
            {
                iLEDbyte0 = 0x6F;
            }
            if (!firmwareControlICCLED)
            {
                iLEDbyte1 = 0x7F;
            }

            command = Common.getByteArray("9500" + iLEDbyte0.ToString("X2") + iLEDbyte1.ToString("X2") + "5900");

            if (command.Length < 2)
            {
                // error with command
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(command, ref response, reportError, "");

            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            // check return code from reader for 'supported' or 'OK'
            if (!(response[5] == 0x00))
            {
                // BLE and serial mode
                if (response.Length == 8 || response.Length == 12)
                {
                    if (response[4] == 0x95)
                    {
                        return (RETURN_CODE)((response[response.Length == 8 ? 6 : 8] << 8) + response[response.Length == 8 ? 7 : 9]);
                    }
                }

                return RETURN_CODE.SDK_UNKNOWN;
            }

            // Only the MSR flag is copied into IDT_Device here, and it gets the same boolean the
            // caller passed. The ICC flag is mirrored only by the getter.
            bool bb = IDT_Device.setsoftwareControlMSRLED(firmwareControlMSRLED == true, "");

            return rt;       
        }


        /// <summary>
        /// Reads both LED control flags. Any non-zero byte at 9 or 10 means true. Both values are
        /// then copied into IDT_Device.
        /// </summary>
        public static RETURN_CODE config_getLEDController(ref bool firmwareControlMSRLED,
                                                          ref bool firmwareControlICCLED)
        {
            byte[] response = new byte[6];
            byte[] command = new byte[8];
            bool reportError = true;

            command = Common.getByteArray("9502");

            if (command.Length < 2)
            {
                // error with command
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(command, ref response, reportError, "");

            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            // check return code from reader for 'supported' or 'OK'
            if (!(response[5] == 0x00))
            {
                // BLE and serial mode
                if (response.Length == 8 || response.Length == 12)
                {
                    if (response[4] == 0x95)
                    {
                        return (RETURN_CODE)((response[response.Length == 8 ? 6 : 8] << 8) + response[response.Length == 8 ? 7 : 9]);
                    }
                }

                return RETURN_CODE.SDK_UNKNOWN;
            }

            if (response[9] == 0x00)
            {
                firmwareControlMSRLED = false;
            }
            else
            {
                firmwareControlMSRLED = true;
            }

            if (response[10] == 0x00)
            {
                firmwareControlICCLED = false;
            }
            else
            {
                firmwareControlICCLED = true;
            }

            // copy variables set 
            IDT_Device.setsoftwareControlMSRLED(firmwareControlMSRLED == true, "");
            IDT_Device.softwareControlICCLED    = firmwareControlICCLED == true;

            return rt;       
        }


        /// <summary>
        /// The control byte is 0x6F when the beeper is not firmware-controlled and 0x00 when it is.
        /// On success the flag is copied into IDT_Device.
        /// </summary>
        public static RETURN_CODE config_setBeeperController(bool firmwareControlBeeper)
        {
            byte[] response = new byte[4];
            byte[] command = new byte[8];
            bool reportError = true;

            byte iBeepByte0 = 0x00;
            if (!firmwareControlBeeper)
            {
                iBeepByte0 = 0x6F;
            }

            command = Common.getByteArray("9500" + iBeepByte0.ToString("X2") + "7F5A00");

            if (command.Length < 2)
            {
                // error with command
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(command, ref response, reportError, "");

            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            // check return code from reader for 'supported' or 'OK'
            if (!(response[5] == 0x00))
            {
                // BLE and serial mode
                if (response.Length == 8 || response.Length == 12)
                {
                    if (response[4] == 0x95)
                    {
                        return (RETURN_CODE)((response[response.Length == 8 ? 6 : 8] << 8) + response[response.Length == 8 ? 7 : 9]);
                    }
                }

                return RETURN_CODE.SDK_UNKNOWN;
            }

            // copy variables set 
            bool bb = IDT_Device.setsoftwareControlBeeper(firmwareControlBeeper == true, "");

            return rt;       
        }


        /// <summary>
        /// Reads the beeper control flag from byte 9. The result is false only when the reply is
        /// longer than 10 bytes and byte 9 is zero, so a shorter successful reply yields true.
        /// </summary>
        public static RETURN_CODE config_getBeeperController(ref bool firmwareControlBeeper)
        {
            byte[] response = new byte[6];
            byte[] command = new byte[8];
            bool reportError = true;

            command = Common.getByteArray("9501");

            if (command.Length < 2)
            {
                // error with command
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(command, ref response, reportError, "");

            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            // check return code from reader for 'supported' or 'OK'
            if (!(response[5] == 0x00))
            {
                // BLE and serial mode
                if (response.Length == 8 || response.Length == 12)
                {
                    if (response[4] == 0x95)
                    {
                        return (RETURN_CODE)((response[response.Length == 8 ? 6 : 8] << 8) + response[response.Length == 8 ? 7 : 9]);
                    }
                }

                return RETURN_CODE.SDK_UNKNOWN;
            }

            if (response.Length > 10 && response[9] == 0x00)
            {
                firmwareControlBeeper = false;
            }
            else
            {
                firmwareControlBeeper = true;
            }

            // copy variables set 
            bool bb = IDT_Device.setsoftwareControlBeeper(firmwareControlBeeper == true, "");

            return rt;       
        }


        /// <summary>
        /// Starts from 0xFC and sets bit 0 for MSR and bit 1 for ICC. The possible values are 0xFC
        /// (neither), 0xFD (MSR), 0xFE (ICC) and 0xFF (both). Nothing is mirrored locally.
        /// </summary>
        public static RETURN_CODE config_setEncryptionControl(bool msr, bool icc)
        {
            byte[] response = new byte[4];
            byte[] command = new byte[8];
            bool reportError = true;

            byte iSetByte = 0xFC;

            if (msr == true)
            {
                iSetByte = (byte)(iSetByte | 0x01);
            }

            if (icc == true)
            {
                iSetByte = (byte)(iSetByte | 0x02);
            }

            command = Common.getByteArray("9500" + iSetByte.ToString("X2") + "F85C00");

            if (command.Length < 2)
            {
                // error with command
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(command, ref response, reportError, "");

            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            // check return code from reader for 'supported' or 'OK'
            if (!(response[5] == 0x00))
            {
                // BLE and serial mode
                if (response.Length == 8 || response.Length == 12)
                {
                    if (response[4] == 0x95)
                    {
                        return (RETURN_CODE)((response[response.Length == 8 ? 6 : 8] << 8) + response[response.Length == 8 ? 7 : 9]);
                    }
                }

                return RETURN_CODE.SDK_UNKNOWN;
            }

            return rt;       
        }


        /// <summary>
        /// Decodes byte 9 of the reply into the two encryption flags and copies the MSR result into
        /// IDT_Device.
        /// </summary>
        public static RETURN_CODE config_getEncryptionControl(ref bool msr, ref bool icc)
        {
            byte[] response = new byte[6];
            byte[] command = new byte[8];
            bool reportError = true;

            command = Common.getByteArray("9500F85A00");

            if (command.Length < 2)
            {
                // error with command
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(command, ref response, reportError, "");

            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            // check return code from reader for 'supported' or 'OK'
            if (!(response[5] == 0x00) || response.Length < 8)
            {
                // BLE and serial mode
                if (response.Length == 8 || response.Length == 12)
                {
                    if (response[4] == 0x95)
                    {
                        return (RETURN_CODE)((response[response.Length == 8 ? 6 : 8] << 8) + response[response.Length == 8 ? 7 : 9]);
                    }
                }

                return RETURN_CODE.SDK_UNKNOWN;
            }

            // copy reading into variables
            byte iGetByte = response[9];

            // The low two bits decide both flags when they are 00 or 11. For the mixed cases, the
            // masks below also require the upper six bits to be set. For example, 0xFE gives MSR
            // false and ICC true, and 0xFD gives MSR true and ICC false.
            if ((iGetByte & 0x03) == 0x00) // AND zero'ed off
            {
                msr = false;
                icc = false;
            }
            else if ((iGetByte & 0x03) == 0x03)
            {
                msr = true;
                icc = true;
            }
            else if ((iGetByte & 0xFE) == 0xFE)
            {
                msr = false;
                icc = true;
            }
            else if ((iGetByte & 0xFD) == 0xFD)
            {
                msr = true;
                icc = false;
            }

            IDT_Device.isMSREncryptionEnabled = msr;
            return rt;       
        }


        /// <summary>
        /// baud is a device code, not a rate. Its low byte is sent as hex, so 0x4B gives 95034B.
        /// The device, protocol, interface and port are captured before sending, so the reconnect
        /// below uses those values.
        /// </summary>
        public static RETURN_CODE config_setBaudRate(int baud)
        {
            byte[] response = new byte[4];
            byte[] command = Common.getByteArray("9503" + ((byte)baud).ToString("X2"));
            bool reportError = true;

            IDT_DEVICE_Types iDevType = IDT_Device.getDeviceType();
            DEVICE_PROTOCOL_Types iProType = IDT_Device.getProtocolType();
            DEVICE_INTERFACE_Types iConType = IDT_Device.getConnectionType();
            int iPort = IDT_Device.getSerialPort();
       
            if (command.Length < 2)
            {
                // error with command
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(command, ref response, reportError, "");

            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            if (response[5] != 0x00)
            {
                if (response.Length == 8 || response.Length == 12)
                {
                    if (response[4] == 0x95)
                    {
                        return (RETURN_CODE)((response[response.Length == 8 ? 6 : 8] << 8) + response[response.Length == 8 ? 7 : 9]);
                    }
                }

                return RETURN_CODE.SDK_UNKNOWN;
            }

            // Only over a serial connection, the port is closed and then reopened at the rate
            // matching the code. This way the host follows the device to its new speed after the
            // command has been acknowledged at the old speed.
            if (iConType == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
            {
                bool bb = Profile.closeDevice(iDevType, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL, "");

                int otherBaud = 0;
                // The codes map 0x48 to 0x50 onto 1200 to 230400. For example, 0x4B reopens the
                // port at 9600. Any other code leaves otherBaud at 0 for the reopen.
                switch (baud)
                {
                    case 0x48:
                        otherBaud = 1200;
                        break;
                    case 0x49:
                        otherBaud = 2400;
                        break;
                    case 0x4A:
                        otherBaud = 4800;
                        break;
                    case 0x4B:
                        otherBaud = 9600;
                        break;
                    case 0x4C:
                        otherBaud = 19200;
                        break;
                    case 0x4D:
                        otherBaud = 38400;
                        break;
                    case 0x4E:
                        otherBaud = 57600;
                        break;
                    case 0x4F:
                        otherBaud = 115200;
                        break;
                    case 0x50:
                        otherBaud = 230400;
                        break;
                }
                bool bx = IDT_Device.useSerialPort(iDevType, iProType, iPort, otherBaud);
            }   
            return rt;
        }


        /// <summary>
        /// Reads the current baud code from byte 9 of the reply.
        /// </summary>
        public static RETURN_CODE config_getBaudRate(ref int baud)
        {
            byte[] response = new byte[5];
            byte[] command = Common.getByteArray("9504");
            bool reportError = true;

            if (command.Length < 2)
            {
                // error with command
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(command, ref response, reportError, "");

            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }
            if (response[5] != 0x00)
            {
                // BLE and serial mode
                if (response.Length == 8 || response.Length == 12)
                {
                    if (response[4] == 0x95)
                    {
                        return (RETURN_CODE)((response[response.Length == 8 ? 6 : 8] << 8) + response[response.Length == 8 ? 7 : 9]);
                    }
                }

                return RETURN_CODE.SDK_UNKNOWN;
            }

            // The result is the code minus 0x48, an index rather than the raw code. A reply byte
            // of 0x4B yields 3, so 0x48 must be added back before passing the value to
            // config_setBaudRate.
            baud = response[9] - 0x48;

            return rt;
        }


        /// <summary>
        /// swipeVal and doneVal must each be 0 or 1. The command is built before validation but is
        /// only sent after every check passes. The reply is not inspected, so the return value is
        /// sendCommand's result.
        /// </summary>
        public static RETURN_CODE config_setSwipeandDone(byte swipeVal, byte doneVal, byte delay)
        {
            byte[] response = new byte[4];
            byte[] command = Common.getByteArray("9505" + swipeVal.ToString("X2") + doneVal.ToString("X2") + delay.ToString("X2"));
            bool reportError = true;

            if (swipeVal != 0x00 && swipeVal != 0x01)
            {
                return RETURN_CODE.SDK_PARMS_INVALID;
            }

            if (doneVal != 0x00 && doneVal != 0x01)
            {
                return RETURN_CODE.SDK_PARMS_INVALID;
            }

            if (delay > 255)
            {
                return RETURN_CODE.SDK_PARMS_INVALID;
            }

            if (command.Length < 2)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(command, ref response, reportError, "");

            return rt;
        }


        /// <summary>
        /// Reads the three settings from reply bytes 7, 8 and 9. Each output is written only if its
        /// byte exists, so a short reply leaves the later outputs unchanged.
        /// </summary>
        public static RETURN_CODE config_getSwipeandDone(ref byte swipeVal, ref byte doneVal, ref byte delay)
        {
            byte[] response = new byte[9];
            byte[] command = Common.getByteArray("9506");
            bool reportError = true;

            if (command.Length < 2)
            {
                return RETURN_CODE.SDK_REQUEST_INVALID;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(command, ref response, reportError, "");

            if (rt != RETURN_CODE.SDK_OK)
            {
                return rt;
            }

            if (response.Length > 7)
            {
                swipeVal = response[7];
            }

            if (response.Length > 8)
            {
                doneVal = response[8];
            }

            if (response.Length > 9)
            {
                delay = response[9];
            }

            return rt;
        }
    
    } // IDTech_config class
} // Augusta_config namespace
