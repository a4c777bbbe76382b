/*
 * Carries out reader operations by IP address: firmware update, reading versions, clock and PAE
 * replies, card notification setup and PIN capture, plus small JSON, SHA-256 and version-string
 * helpers. Several public static methods map an empty ip to IDT_Device._ip, get an IDTechComm from
 * Profile.getComm and forward to a private instance method on the object that classDict keeps for
 * that ip, so per-transfer state lives on that object. For an RT1050 image on recent enough
 * firmware, the update sends a TFTP mode command, stores the transfer fields and starts a
 * background TFTPClient upload. That upload's OnProgress handler reports block counts and then
 * waits for the device's result through the comm's firmwareUpdate and fwResponseCode. In the other
 * cases the image is read into memory and sent block by block over the comm link. The remaining
 * methods send a fixed command and check the reply's status byte before decoding its payload.
 */
using IDTechSDK;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Augusta_KB_device
{
    internal partial class IDTech_device
    {
        /// <summary>
        /// Guards both the lazy creation of _classDict and every lookup or insert in it, so two
        /// threads asking for the same ip get one shared instance.
        /// </summary>
        private static object dictLock = new object();
        /// <summary>
        /// Maps an ip key to its handler instance; entries are added on first request and none are
        /// removed here.
        /// </summary>
        private static Dictionary<string, IDTech_device> _classDict;

        public static IDTech_device classDict(string ip)
        {
            lock (dictLock)
            {
                if (IDT_Device.singleClassInstance)
                    ip = ApplicationInfo.localHost;
                if (String.IsNullOrEmpty(ip))
                    ip = "localhost";
                if (_classDict == null)
                    _classDict = new Dictionary<string, IDTech_device>();
                if (!_classDict.ContainsKey(ip))
                {
                    IDTech_device c = new IDTech_device();
                    _classDict.Add(ip, c);
                    return c;
                }
                else
                    return _classDict[ip];
            }
        }
        #region FWUpdate
        private string transferIP = "";
        private static string deviceType = "";
        private static byte[] firmwareFile = null;
        private static Assembly aIDTechPKI = null;
        private static Assembly aIDTechPKI2 = null;
        private static Assembly aRKIUtility = null;
        private static Assembly aRKIWeb = null;
        private static Assembly aIDTechWebSvc = null;
        private static Assembly aPKIWeb = null;
        private static string _fileName = "";
        private static byte[] _file = null;
        private static double _amount;
        private static double _amtOther;
        private static int _exponent;
        private static int _type;
        private static int _timeout;
        private static byte[] _tags = null;
        private static byte[] _options = null;
        private static byte[] arrayData = null;
        private IDTechComm transferComm;
        private string transferPath;
        private IDT_DEVICE_Types transferType = IDT_DEVICE_Types.idt_device_unknown;
        /// <summary>
        /// The running upload with its continuation; while it is non-null, startTFTP starts nothing
        /// new on this instance.
        /// </summary>
        private Task task;
        private bool isSecure;
        private byte[] fwFile;
        private IDTechComm fwComm;
        /// <summary>
        /// Deadline for the post-transfer wait loop in OnProgress; startTFTP resets it for each
        /// upload.
        /// </summary>
        private DateTime tftpClock = DateTime.Now;
        private FIRMWARE_TYPE fwType = FIRMWARE_TYPE.FW_AUTO;

        /// <summary>
        /// Over an IP connection, the comm and handler are those for ip, after an empty ip is
        /// mapped to IDT_Device._ip. Otherwise the comm is looked up again with an empty ip and the
        /// handler is classDict(""), but the original ip is still passed on for callback routing.
        /// DO_FAIL is returned when no comm is found.
        /// </summary>
        public static RETURN_CODE device_updateFirmwareType(string path, FIRMWARE_TYPE type, FirmwareUpdateCallback callback, string ip)
        {
            if (ip != null && ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (IDT_Device.getConnectionType() == IDT_DEVICE_ConnectionType.conn_IP)
            {
                if (comm == null)
                    return RETURN_CODE.RETURN_CODE_DO_FAIL;
                return classDict(ip)._device_updateFirmwareType(path, type, callback, ip, comm);
            }
            else
            {
                // The first lookup is discarded here; non-IP links are looked up without an
                // address.
                comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), "");
                if (comm == null)
                    return RETURN_CODE.RETURN_CODE_DO_FAIL;
                return classDict("")._device_updateFirmwareType(path, type, callback, ip, comm);
            }
        }

        /// <summary>
        /// Returns RETURN_CODE_ARG for a missing path or callback before registering the callback.
        /// For FW_RT1050 the running RT1050 version decides the route. A version from
        /// V03.21.0000 on, or one after V03.20.E002, with a non-empty ip starts a background TFTP
        /// transfer and returns success at once, with the outcome reported later through the
        /// callback. An earlier version is refused with an ip (it must be updated over USB) and
        /// with no ip falls through to the file-based update below. The remaining types read the
        /// whole file into memory first.
        /// </summary>
        private RETURN_CODE _device_updateFirmwareType(string path, FIRMWARE_TYPE type, FirmwareUpdateCallback callback, string ip, IDTechComm comm)
        {
            if (String.IsNullOrEmpty(path))
                return RETURN_CODE.RETURN_CODE_ARG;
            if (callback == null)
                return RETURN_CODE.RETURN_CODE_ARG;
            // The callback is registered for this ip before any prompting, progress or result is
            // reported.
            IDT_Device.setFWUpdateCallback(callback, ip);
            if (type == FIRMWARE_TYPE.FW_RT1050)
            {
                String rtString = "";
                RETURN_CODE rc = RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;
                // An empty ip sent to the public overload is mapped to IDT_Device._ip there.
                if (IDT_Device.getConnectionType() != IDT_DEVICE_ConnectionType.conn_IP)
                {
                    rc = device_getRT1050FirmwareVersion(ref rtString, "");
                }
                else
                {
                    rc = device_getRT1050FirmwareVersion(ref rtString, ip);
                }
                if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return rc;
                String rtVersion = Common.extractVersionString(rtString);
                // Worked cases: "V03.21.0005" is not earlier than V03.21.0000, so it takes the
                // TFTP branch. "V03.20.E003" is earlier than V03.21.0000 but later than
                // V03.20.E002, so it also takes it. "V03.20.E001" matches neither and goes to the
                // else-if.
                if (!Common.version1Earlier2(rtVersion, "V03.21.0000") || Common.version1Earlier2("V03.20.E002", rtVersion))
                {
                    // A qualifying version with a null or empty ip skips the TFTP path and falls
                    // through to the file-based update below.
                    if (ip != null && ip.Length > 0)
                    {
                        if (String.IsNullOrEmpty(ip))
                            return RETURN_CODE.RETURN_CODE_ARG;
                        // The reader must answer a ping within 1000 ms before anything is sent.
                        if (!IDTechComm.ping(ip, false, 1000))
                            return RETURN_CODE.RETURN_CODE_DO_FAIL;
                        // These fields are stored before the upload starts because startTFTP,
                        // OnProgress and HandleException read them from the transfer thread.
                        transferIP = ip;
                        transferComm = comm;
                        transferPath = path;
                        transferType = IDT_Device.getDeviceType();
                        byte[] sendData = new byte[132];
                        byte[] receiveData = null;
                        // TFTP mode command: 52 54, 00 80, then the image's file name in 128 bytes,
                        // zero padded.
                        Array.Copy(Common.getByteArray("52540080"), sendData, 4);
                        // The name is encoded as ASCII and cut to 128 bytes; any unused tail of
                        // sendData stays zero from allocation.
                        byte[] name = Encoding.ASCII.GetBytes(Path.GetFileName(path));
                        Array.Copy(name, 0, sendData, 4, Math.Min(name.Length, 128));
                        IDT_Device.sendFirmwareUpdateCallback(transferType, null, RETURN_CODE.RETURN_CODE_DO_PROMPTING, transferIP);
                        if (sendData.Length < 132)
                        {
                            return RETURN_CODE.RETURN_CODE_DO_FAIL;
                        }
                        // The mode command goes through the static IDTechComm.sendCommand with an
                        // empty ip, not through comm.
                        RETURN_CODE rc1 = IDTechComm.sendCommand(sendData, ref receiveData, false, "");
                        if (rc1 != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                            return rc1;
                        IDT_Device.sendFirmwareUpdateCallback(transferType, null, RETURN_CODE.RETURN_CODE_DO_PROGRESS, transferIP);
                        // Entering update mode with a zero response code gives OnProgress's wait
                        // loop a known starting point.
                        comm.firmwareUpdate = true;
                        comm.fwResponseCode = 0;
                        // Success here only means the upload was started. Later failures,
                        // including a failed address resolve, reach the caller only through the
                        // callback.
                        startTFTP();
                        return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                    }
                }
                else if (Common.version1Earlier2(rtVersion, "V03.21.0000") &&
                    (ip != null && ip.Length > 0))
                {
                    return RETURN_CODE.RETURN_CODE_RESP_INCORRECT; //must be over USB to update RT1050
                }
            }
            // This local shadows the static firmwareFile field. A missing or unreadable file
            // raises an exception from File.ReadAllBytes that is not caught here.
            byte[] firmwareFile = File.ReadAllBytes(path);
            if (firmwareFile == null || firmwareFile.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ARG;
            }
            // Both branches end in _device_updateFirmwareType2; FW_DEVICE only fixes the type
            // byte.
            if (type == FIRMWARE_TYPE.FW_DEVICE)
            {
                return _device_updateDeviceFirmware(firmwareFile, ip, comm);
            }
            else //FW_AUTO,FW_ENCRYPTED,FW_KEY 
            {
                return _device_updateFirmwareType2(type, firmwareFile, ip, comm);
            }
        }


        private static IPEndPoint ResolveServer(string server)
        {
            // An empty port text keeps the default; any other text goes to Int32.Parse, which
            // throws on non-numbers.
            Func<string, int, int> parseOrDefault = (portText, defaultPort) => !String.IsNullOrEmpty(portText) ? Int32.Parse(portText) : defaultPort;

            IPEndPoint endpoint = null;
            IPAddress address;
            int port = TFTPClientDefaultPort;

            var ipv6 = server.Split(new[] { "[", "]:" }, StringSplitOptions.RemoveEmptyEntries);
            if ((ipv6.Length > 0) && IPAddress.TryParse(ipv6[0], out address))
            {
                if (ipv6.Length > 1)
                    port = parseOrDefault(ipv6[1], TFTPClientDefaultPort);
                endpoint = new IPEndPoint(address, port);
            }
            else
            {
                var ipv4 = server.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                if (ipv4.Length > 0)
                {
                    if (ipv4.Length > 1)
                        port = parseOrDefault(ipv4[1], TFTPClientDefaultPort);
                    if (IPAddress.TryParse(ipv4[0], out address))
                    {
                        endpoint = new IPEndPoint(address, port);
                    }
                    else
                    {
                        // Dns.GetHostEntry throws when the name cannot be resolved, so an unknown
                        // host never reaches the null check below.
                        var addresses = Dns.GetHostEntry(ipv4[0]).AddressList;
                        var validAddress = addresses.Where(x => x.AddressFamily == AddressFamily.InterNetwork).FirstOrDefault();
                        if (validAddress == null)
                            validAddress = addresses.Where(x => x.AddressFamily == AddressFamily.InterNetworkV6).FirstOrDefault();
                        address = validAddress;
                        if (address != null)
                        {
                            endpoint = new IPEndPoint(address, port);
                        }
                    }
                }
            }

            if (endpoint == null)
                throw new ArgumentException("Invalid server address");

            return endpoint;
        }

        /// <summary>
        /// Starts the upload only when no upload is running on this handler; the task is cleared when
        /// it ends. Exceptions raised while building the
        /// endpoint or settings, such as a failed resolve, are reported as DO_ERROR with the
        /// message bytes.
        /// </summary>
        private void startTFTP()
        {
            try
            {
                if (task == null)
                {
                    // Bundles the endpoint, file names and client settings into one object that
                    // the task's lambda captures.
                    var transfer = new
                    {
                        endpoint = ResolveServer(transferIP),
                        localFilename = transferPath,
                        remoteFilename = Path.GetFileName(transferPath),
                        isDownload = false,
                        settings = new TFTPClient.Settings()
                        {
                            OnProgress = OnProgress,
                            ProgressInterval = TimeSpan.FromMilliseconds(250),
                            BlockSize = TFTPClientDefaultBlockSize,
                            DontFragment = TFTPClient.Settings.DefaultDontFragment,
                            ResponseTimeout = TimeSpan.FromSeconds(TFTPClient.Settings.DefaultResponseTimeout),
                            Retries = TFTPClient.Settings.DefaultRetries,
                            Ttl = TFTPClient.Settings.DefaultTtl
                        }
                    };
                    // The 30-second deadline is counted from the start of the upload, so the time
                    // spent transferring is taken out of the wait for the device's result.
                    tftpClock = DateTime.Now.AddSeconds(30);
                    // ContinueWith runs on every completion; only a fault is reported.
                    task = Task.Factory.StartNew(() => new TFTPClient(transfer.endpoint, false, transfer.settings).Transfer(transfer.localFilename, transfer.remoteFilename, transfer.isDownload),
                        TaskCreationOptions.LongRunning).ContinueWith(t => { task = null; if (t.Exception != null) HandleException(t.Exception); });
                }
            }
            catch (Exception e1)
            {
                byte[] result = Encoding.ASCII.GetBytes(e1.Message);
                IDT_Device.sendFirmwareUpdateCallback(transferType, result, RETURN_CODE.RETURN_CODE_DO_ERROR, transferIP);
                transferComm.firmwareUpdate = false;
            }
        }

        /// <summary>
        /// Reports progress as block counts, using TFTPClientDefaultBlockSize - 2 (510) as the
        /// divisor. For example, Transferred 5100 of TransferSize 102000 gives blockCnt 10 and
        /// blockEnd 200, so bytes 1–4 are 00 0A 00 C8. Byte 0 and bytes 5–9 stay zero. This is the
        /// same layout the block-by-block update sends.
        /// </summary>
        private void OnProgress(object sender, TFTPClient.ProgressEventArgs e)
        {
            byte[] resArray = new byte[10];
            int blockCnt = (int)e.Transferred / (TFTPClientDefaultBlockSize - 2);
            int blockEnd = (int)e.TransferSize / (TFTPClientDefaultBlockSize - 2);
            resArray[1] = (byte)(blockCnt >> 8 & 0x0ff);
            resArray[2] = (byte)(blockCnt & 0x0ff);
            resArray[3] = (byte)(blockEnd >> 8 & 0x0ff);
            resArray[4] = (byte)(blockEnd & 0x0ff);
            IDT_Device.sendFirmwareUpdateCallback(transferType, resArray, RETURN_CODE.RETURN_CODE_DO_PROGRESS, transferIP);

            // Once the last byte has been sent, the loop polls every 500 ms until tftpClock. A
            // positive fwResponseCode is reported as DO_ERROR and ends the update. A zero code is
            // replaced with FN_Resetting, which is -1, so the loop then
            // keeps waiting. This blocks the transfer thread that raised the progress event.
            if (e.TransferSize > 0 && e.Transferred == e.TransferSize)
            {
                // A prompting report tells the callback the image is sent and the device's result
                // is awaited.
                IDT_Device.sendFirmwareUpdateCallback(transferType, null, RETURN_CODE.RETURN_CODE_DO_PROMPTING, transferIP);
                while (DateTime.Now < tftpClock)
                {
                    if (transferComm != null)
                    {
                        if (transferComm.fwResponseCode > 0)
                        {
                            IDT_Device.sendFirmwareUpdateCallback(transferType, new byte[] { (byte)(transferComm.fwResponseCode) }, RETURN_CODE.RETURN_CODE_DO_ERROR, transferIP);
                            transferComm.firmwareUpdate = false;
                            transferComm.fwResponseCode = 0;
                            return;
                        }
                        else if (transferComm.fwResponseCode == 0)
                            transferComm.fwResponseCode = (int)FwResponseType.FN_Resetting;
                    }
                    Common.pause(500);
                }
                // Reached once the deadline passes without a positive response code. For non-IP
                // connections, the socket to transferIP is closed and reopened with pauses, and
                // the device type is set again before success is reported.
                if (IDT_Device.getConnectionType() != IDT_DEVICE_ConnectionType.conn_IP)
                {
                    IDT_Device.ip_closeSocket(transferIP, IDT_DEVICE_Types.idt_device_unknown, DEVICE_PROTOCOL_Types.GEN);
                    Common.pause(1000);
                    IDT_Device.SharedController.ip_connectToSocket(transferIP, isSecure, 0, IDT_DEVICE_Types.idt_device_unknown, DEVICE_PROTOCOL_Types.GEN);
                    IDT_Device.setDeviceType(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), IDT_Device.getProtocolType(), transferIP);
                    Common.pause(500);
                }
                IDT_Device.sendFirmwareUpdateCallback(transferType, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, transferIP);
                // The SDK status is reset only after the success report.
                IDT_Device.resetSDKStatus("");
            }
        }

        /// <summary>
        /// Reports a faulted upload through the callback and takes the comm out of update mode. The
        /// exception passed in is the task's AggregateException, so its own message is the one
        /// sent.
        /// </summary>
        private void HandleException(Exception e)
        {
            byte[] result = Encoding.ASCII.GetBytes(e.Message);
            IDT_Device.sendFirmwareUpdateCallback(transferType, result, RETURN_CODE.RETURN_CODE_DO_ERROR, transferIP);
            transferComm.firmwareUpdate = false;
        }

        /// <summary>UDP port of the reader's TFTP server, from the setting TFTPPort; an address may give its own.</summary>
        private static readonly int TFTPClientDefaultPort = Int32.Parse(System.Configuration.ConfigurationManager.AppSettings["TFTPPort"] ?? "6969");
        /// <summary>
        /// Used as the TFTP block size and as the chunk size of the block-by-block update;
        /// OnProgress divides by this value minus 2.
        /// </summary>
        private const int TFTPClientDefaultBlockSize = 512;

        /// <summary>
        /// Reads the RT1050 firmware version. The reply has the firmware version reply's layout: a
        /// reply longer than 10 bytes is the version text.
        /// </summary>
        private RETURN_CODE device_getRT1050FirmwareVersion(ref String version, string ip, IDTechComm comm)
        {
            byte[] r = new byte[256];
            byte[] s = Common.getByteArray("5230000006001D000000");

            // Runs on the comm passed in with a 500 ms timeout.
            RETURN_CODE rc = comm.executeCommand(s, ref r, false, 500);
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;
            if (r.Length <= 10)
                return RETURN_CODE.RETURN_CODE_ANSWER_ERROR;
            // The whole reply is decoded, header included; the caller passes it to
            // Common.extractVersionString to pick out the version.
            version = System.Text.Encoding.ASCII.GetString(r);
            return rc;
        }

        /// <summary>
        /// Keeps the FW_DEVICE path separate from the other types while sharing the sender.
        /// </summary>
        private RETURN_CODE _device_updateDeviceFirmware(byte[] file, string ip, IDTechComm comm)
        {
            return _device_updateFirmwareType2(FIRMWARE_TYPE.FW_DEVICE, file, ip, comm);
        }

        /// <summary>
        /// Sends a firmware image over the device link in blocks of TFTPClientDefaultBlockSize:
        /// 52 46, type, block number (2), block length (2), data. Each block must be accepted
        /// (reply byte 0 is 00) before the next. Progress and the end are reported through the
        /// firmware update callback as in the TFTP upload.
        /// </summary>
        private RETURN_CODE _device_updateFirmwareType2(FIRMWARE_TYPE type, byte[] file, string ip, IDTechComm comm)
        {
            IDT_DEVICE_Types devType = IDT_Device.getDeviceType();
            // Rounds up to whole blocks. For example, 1300 bytes gives (1300 + 511) / 512 = 3
            // blocks of 512, 512 and 276 bytes. The caller rejects empty files, so total is at
            // least 1.
            int total = (file.Length + TFTPClientDefaultBlockSize - 1) / TFTPClientDefaultBlockSize;
            // Update mode is on for the whole loop and is cleared on both the error return and the
            // normal end.
            comm.firmwareUpdate = true;
            for (int block = 0; block < total; block++)
            {
                int len = Math.Min(TFTPClientDefaultBlockSize, file.Length - block * TFTPClientDefaultBlockSize);
                byte[] cmd = new byte[7 + len];
                cmd[0] = 0x52;
                cmd[1] = 0x46;
                cmd[2] = (byte)type;
                // The block number and length are big-endian 16-bit values, so only block numbers
                // up to 65535 fit.
                cmd[3] = (byte)(block >> 8);
                cmd[4] = (byte)block;
                cmd[5] = (byte)(len >> 8);
                cmd[6] = (byte)len;
                Array.Copy(file, block * TFTPClientDefaultBlockSize, cmd, 7, len);
                byte[] r = null;
                // Each block gets 3000 ms for its reply.
                RETURN_CODE rc = comm.executeCommand(cmd, ref r, false, 3000);
                // A non-zero first byte turns a transport success into a failure: getIDGError on
                // bytes 1–2 when present, otherwise DO_FAIL. A successful reply with no bytes
                // counts as acceptance.
                if (rc == RETURN_CODE.RETURN_CODE_DO_SUCCESS && r.Length > 0 && r[0] != 0)
                    rc = r.Length > 2 ? Common.getIDGError(r[1], r[2]) : RETURN_CODE.RETURN_CODE_DO_FAIL;
                if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    comm.firmwareUpdate = false;
                    IDT_Device.sendFirmwareUpdateCallback(devType, null, RETURN_CODE.RETURN_CODE_DO_ERROR, ip);
                    return rc;
                }
                // Bytes 1–2 carry blocks sent so far (1-based) and bytes 3–4 the total. For
                // example, after the first of 3 blocks they are 00 01 00 03.
                byte[] progress = new byte[10];
                progress[1] = (byte)((block + 1) >> 8);
                progress[2] = (byte)(block + 1);
                progress[3] = (byte)(total >> 8);
                progress[4] = (byte)total;
                IDT_Device.sendFirmwareUpdateCallback(devType, progress, RETURN_CODE.RETURN_CODE_DO_PROGRESS, ip);
            }
            comm.firmwareUpdate = false;
            IDT_Device.sendFirmwareUpdateCallback(devType, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ip);
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        #endregion

        #region JSON parse, SHA256

        /// <summary>
        /// Splits the text on double quotes and returns the first later segment that does not start
        /// with ':', '{' or '}', after a segment starting with tag, compared case-insensitively.
        /// For example, {"name":"abc"} splits into {, name, :, abc, }, so tag "name" returns "abc".
        /// Because the match is by prefix, tag "na" also matches "name". An unquoted value such as
        /// {"n":5} leaves the segment ":5}", which is skipped, so the result is null.
        /// </summary>
        private static String getJsonValue(String json, String tag)
        {
            if (json == null || json.Length == 0)
                return null;
            if (tag == null || tag.Length == 0)
                return null;
            String[] strings = json.Split(new char[] { '"' });
            bool tagFound = false;
            for (int i = 0; i < strings.Length; i += 1)
            {
                String s = strings[i];
                if (tagFound == true)
                {
                    if (!s.StartsWith(":") && !s.StartsWith("{") && !s.StartsWith("}"))
                    {
                        return s;
                    }
                }
                else if (tagFound == false)
                {
                    if (s.ToUpper().StartsWith(tag.ToUpper()))
                        tagFound = true;
                }
            }
            return null;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of text with SHA-256 and returns 64 lowercase hex digits, two per
        /// byte from {0:x2}.
        /// </summary>
        public static String getHashSha256(String text)
        {
            String hashString = "";
            Byte[] message = Encoding.UTF8.GetBytes(text);
            SHA256Managed sha256 = new SHA256Managed();
            Byte[] hashValue = sha256.ComputeHash(message);
            hashString = string.Empty;
            foreach (Byte x in hashValue)
            {
                hashString += string.Format("{0:x2}", x);
            }
            return hashString;
        }
        #endregion

        #region Miscellaneous

        /// <summary>
        /// Reads the product name and file version of the executing assembly's file and joins them
        /// with one space.
        /// </summary>
        public static String DLL_Version()
        {
            String productString = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductName;
            String versionString = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
            return String.Format("{0} {1}", productString, versionString);
        }

        /// <summary>
        /// Supported over IP only. The first command (stripe capture on) is sent only when
        /// captureMSR is set, and its result is overwritten. In the second command, the last byte
        /// holds the option and is forced to 0 when disabling. The local listener's flags are
        /// updated only after the device accepts the command.
        /// </summary>
        public static RETURN_CODE device_cardNotification(bool enable, byte option, bool captureMSR)
        {
            bool checkResponse = true;
            byte[] r = new byte[512];
            // The stripe-capture command; its result is replaced by the second command's result,
            // so only the second decides the outcome.
            byte[] s = Common.getByteArray("529000000A020D283700080D28390101");

            if (IDT_Device.getConnectionType() != IDT_DEVICE_ConnectionType.conn_IP)
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED;

            RETURN_CODE rc = RETURN_CODE.RETURN_CODE_DO_IN_PROGRESS;

            if (s.Length < 13)
                return RETURN_CODE.RETURN_CODE_ARG;

            if (captureMSR)
                rc = IDTechComm.sendCommand(s, ref r, checkResponse, 3000, "");

            s = Common.getByteArray("529000000A020D283700080D28380101");

            if (!enable)
                option = 0;

            // The option replaces the last byte of the notification command. For example, enable
            // with option 2 ends the command in 38 02, and disable ends it in 38 00.
            s[s.Length - 1] = option;
            checkResponse = true;

            rc = IDTechComm.sendCommand(s, ref r, checkResponse, 3000, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;

            // Device error frames are 13 or 15 bytes. In a 15-byte one, a 0x1E at byte 12 carries a
            // two-byte code in bytes 13–14, returned as a RETURN_CODE. Since r[10] is read before the
            // length check, a reply shorter than 11 bytes throws.
            if (r[10] != 0 || r.Length < 13)
            {
                if (r.Length == 15)
                {
                    if (r[12] == 0x1e)
                        return (RETURN_CODE)((r[13] << 8) + r[14]);
                }
                return RETURN_CODE.RETURN_CODE_ANSWER_ERROR;
            }

            // The listener comm is looked up with an unknown device type and no address.
            IDTechComm c = Profile.getComm(IDT_DEVICE_Types.idt_device_unknown, IDT_Device.getConnectionType(), "");

            if (c != null)
            {
                c.hasNotifications = enable;
                c.captureMSR = captureMSR;

                // When enabled, listening resumes so notifications can arrive; when disabled, it
                // is paused.
                if (enable)
                    c.resumeListen();
                else
                    c.pauseListen(false);
            }

            return rc;
        }

        /// <summary>
        /// Sends a fixed query and checks byte 10 and the error frame as device_cardNotification
        /// does. On success, a new SpectrumInfoExt is filled by IDT_Device.processSpectrum from the
        /// raw reply; on any failure, info is left as passed in.
        /// </summary>
        public static RETURN_CODE device_getVersions(ref SpectrumInfoExt info)
        {
            bool checkResponse = true;
            byte[] r = new byte[256];
            byte[] s = Common.getByteArray("5231000006000F000000");

            if (s.Length < 9)
                return RETURN_CODE.RETURN_CODE_ARG;

            RETURN_CODE rc = IDTechComm.sendCommand(s, ref r, checkResponse, 3000, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;

            if (r[10] != 0 || r.Length < 13)
            {
                if (r.Length == 15)
                {
                    if (r[12] == 0x1e)
                        return (RETURN_CODE)((r[13] << 8) + r[14]);
                }
                return RETURN_CODE.RETURN_CODE_ANSWER_ERROR;
            }

            info = new SpectrumInfoExt();
            IDT_Device.processSpectrum(r, ref info);
            return rc;
        }

        /// <summary>
        /// Maps an empty ip to IDT_Device._ip, returns UNSUPPORTED when no comm exists, and
        /// otherwise asks the per-ip handler; a null ip is passed through unchanged.
        /// </summary>
        public static RETURN_CODE device_getFirmwareVersion(ref String version, string ip = "")
        {
            if (ip != null && ip.Length == 0)
                ip = IDTechSDK.IDT_Device._ip;
            IDTechSDK.IDTechComm comm = Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED;

            return classDict(ip).device_getFirmwareVersion(ref version, ip, comm);
        }
        /// <summary>
        /// Same ip mapping and comm lookup as device_getFirmwareVersion, forwarding to the
        /// bootloader query.
        /// </summary>
        public static RETURN_CODE device_getBootloaderVersion(ref String version, string ip = "")
        {
            if (ip != null && ip.Length == 0)
                ip = IDTechSDK.IDT_Device._ip;
            IDTechSDK.IDTechComm comm = Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED;

            return classDict(ip).device_getBootloaderVersion(ref version, ip, comm);
        }

        /// <summary>
        /// Checks that min and max are each in 4–12, the timeout is in 1 000–240 000 ms and last12
        /// has exactly 12 characters. The relation between min and max is not checked. The command
        /// is 52 50 00 00, min, max, the timeout (4 bytes) and last12 in ASCII.
        /// </summary>
        public static RETURN_CODE device_capturePINFromLast12(Int32 min, Int32 max, Int32 timeout, String last12)
        {
            byte[] response = new byte[256];
            byte[] command = null;
            bool checkResponse = true;
            if (min < 4 || min > 12)
                return RETURN_CODE.RETURN_CODE_ARG;
            if (max < 4 || max > 12)
                return RETURN_CODE.RETURN_CODE_ARG;
            if (timeout < 1000 || timeout > 240000)
                return RETURN_CODE.RETURN_CODE_ARG;
            if (last12 == null)
                return RETURN_CODE.RETURN_CODE_ARG;
            if (last12.Length != 12)
                return RETURN_CODE.RETURN_CODE_ARG;
            // For example, min 4, max 12, timeout 30000 and a 12-character last12 give 52 50 00 00
            // 04 0C 00 00 75 30 followed by the 12 ASCII bytes, 22 bytes in all.
            command = Common.getByteArray("52500000" + min.ToString("X2") + max.ToString("X2") + timeout.ToString("X8") + Common.getHexStringFromBytes(Encoding.ASCII.GetBytes(last12)));
            if (command.Length < 12)
                return RETURN_CODE.RETURN_CODE_ARG;

            // Uses the sendCommand overload without an explicit timeout.
            RETURN_CODE rc = IDTechComm.sendCommand(command, ref response, checkResponse, "");

            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;

            // Byte 10 is the status; a 15-byte reply with 0x1E at byte 12 carries its own code in
            // bytes 13–14.
            if (response[10] != 0)
            {
                if (response.Length == 15)
                {
                    if (response[12] == 0x1e)
                    {
                        return (RETURN_CODE)((response[13] << 8) + response[14]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_ANSWER_ERROR;
            }

            return rc;
        }

        /// <summary>
        /// Replies can carry three extra header bytes, flagged by 0x06 at byte 13 or 0x30 at byte
        /// 16, and the offset shifts every later index by that amount. The payload length is byte15
        /// × 256 + byte16, so bytes 0x01 0x02 give 258. A length past the reply's end makes
        /// Array.Copy throw.
        /// </summary>
        private RETURN_CODE device_getBootloaderVersion(ref String version, string ip, IDTechComm comm)
        {
            bool check_response = true;
            byte[] result = new byte[256];
            // Built by Common.makeP2Command with group 0x10 and sub-command 0x02; the reply is
            // checked with the offset rule above.
            byte[] command = Common.makeP2Command(0x10, 0x02);

            if (command.Length < 12)
            {
                return RETURN_CODE.RETURN_CODE_ARG;
            }

            RETURN_CODE rc = comm.executeCommand(command, ref result, check_response, 500);

            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rc;
            }

            // A 13-byte reply with byte 11 zero carries no version and is rejected before any
            // offset is worked out.
            if ((result.Length == 13) && (result[11] == 0))
            {
                return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;
            }

            int offset = 0;
            if (result.Length > 16)
            {
                if ((result[13] == 0x06) || (result[16] == 0x30))
                    offset = 3;
            }

            if (result[10 + offset] != 0)
            {
                // The error code is built from byte 12 and byte 14 + offset.
                return Common.getIDGError(result[12], result[14 + offset]);
            }

            byte[] versionBytes = new byte[result[15 + offset] * 256 + result[16 + offset]];
            System.Array.Copy(result, 17 + offset, versionBytes, 0, versionBytes.Length);

            version = System.Text.Encoding.ASCII.GetString(versionBytes);

            return rc;
        }

        private RETURN_CODE device_getFirmwareVersion(ref String version, string ip, IDTechComm comm)
        {
            bool check_response = true;
            byte[] r = new byte[256];
            byte[] s;

            s = Common.getByteArray("5230000006000C000000");
            // Response checking is off for this query, so the length tests below decide the
            // outcome.
            check_response = false;

            if (s.Length < 10)
            {
                return RETURN_CODE.RETURN_CODE_ARG;
            }

            RETURN_CODE rc = comm.executeCommand(s, ref r, check_response, 500);

            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rc;
            }

            // Any reply longer than 10 bytes is decoded whole as ASCII, header bytes included. The
            // error branch is reached only for replies of 10 bytes or fewer.
            if (r.Length > 10)
            {
                version = System.Text.Encoding.ASCII.GetString(r);
            }
            else if ((r.Length < 13) || (r[10] != 0))
            {
                return RETURN_CODE.RETURN_CODE_ANSWER_ERROR;
            }

            return rc;
        }

        public static RETURN_CODE device_getDeviceTime(ref DateTime time, string ip)
        {
            if (ip != null && ip.Length == 0)
                ip = IDTechSDK.IDT_Device._ip;
            IDTechSDK.IDTechComm comm = Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED;
            }

            // Same ip mapping and comm lookup as the other wrappers, forwarding to the clock
            // query.
            return classDict(ip).device_getDeviceTime(ref time, ip, comm);
        }


        private RETURN_CODE device_getDeviceTime(ref DateTime time, string ip, IDTechComm comm)
        {
            bool check_response = true;
            byte[] command;
            byte[] result = new byte[256];

            // Same framing, offset and length rules as the bootloader query, with sub-command
            // 0x03.
            command = Common.makeP2Command(0x10, 0x03);
            if (command.Length < 12)
            {
                return RETURN_CODE.RETURN_CODE_ARG;
            }

            RETURN_CODE rc = comm.executeCommand(command, ref result, check_response, 500);

            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rc;
            }

            if ((result.Length == 13) && (result[11] == 0))
            {
                return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;
            }

            int offset = 0;
            if (result.Length > 16)
            {
                if ((result[13] == 0x06) || (result[16] == 0x30))
                    offset = 3;
            }

            if (result[10 + offset] != 0)
            {
                return Common.getIDGError(result[12], result[14 + offset]);
            }

            byte[] timeBytes = new byte[result[15 + offset] * 256 + result[16 + offset]];
            System.Array.Copy(result, 17 + offset, timeBytes, 0, timeBytes.Length);

            // Each payload byte becomes two hex digits that are read as decimal digits, so byte
            // 0x15 gives "15". Six bytes give the twelve digits yyMMddHHmmss.
            String timeString = Common.getHexStringFromBytes(timeBytes);
            if (String.IsNullOrEmpty(timeString))
            {
                // An empty payload and an unparsable one both give DateTime.MinValue while still
                // returning success.
                time = DateTime.MinValue;
                return rc;
            }
            try
            {
                // The parsed time is marked as UTC without any conversion.
                time = DateTime.SpecifyKind(DateTime.ParseExact(timeString, "yyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture), DateTimeKind.Utc);
            }
            catch (FormatException)
            {
                time = DateTime.MinValue;
            }
            return rc;
        }

        public static RETURN_CODE device_sendPAE(String command, ref String response, Int32 timeout, string ip)
        {
            if (ip != null && ip.Length == 0)
                ip = IDTechSDK.IDT_Device._ip;
            IDTechSDK.IDTechComm comm = Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED;
            }
            // Same ip mapping and comm lookup as the other wrappers; the timeout is passed through
            // to executeCommand unchanged.
            return classDict(ip).device_sendPAE(command, ref response, timeout, ip, comm);
        }
        private RETURN_CODE device_sendPAE(String command, ref String response, Int32 timeout, string ip, IDTechComm comm)
        {
            if (command == null)
            {
                return RETURN_CODE.RETURN_CODE_ARG;
            }
            bool check_response = true;
            byte[] result = new byte[256];
            // One byte longer than the text to hold the 0xF7 terminator. ASCII encoding gives one
            // byte per character, so the copy fills every byte before it.
            byte[] commandBytes = new byte[command.Length + 1];
            byte[] asciiBytes = System.Text.Encoding.ASCII.GetBytes(command);

            System.Array.Copy(asciiBytes, commandBytes, asciiBytes.Length);
            commandBytes[commandBytes.Length - 1] = 0xf7;
            // isPAE is set only for this call and cleared right after it returns.
            comm.isPAE = true;
            RETURN_CODE rc = comm.executeCommand(commandBytes, ref result, check_response, timeout);
            comm.isPAE = false;
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rc;
            }

            // The whole reply is decoded as ASCII, with no status check beyond the return code.
            response = System.Text.Encoding.ASCII.GetString(result);

            return rc;
        }

        public static RETURN_CODE device_getRT1050FirmwareVersion(ref String version, string ip)
        {
            if (ip != null && ip.Length == 0)
                ip = IDTechSDK.IDT_Device._ip;
            IDTechSDK.IDTechComm comm = Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED;

            // Same ip mapping and comm lookup as the other wrappers; an empty ip passed from the
            // firmware update's version check becomes IDT_Device._ip here.
            return classDict(ip).device_getRT1050FirmwareVersion(ref version, ip, comm);
        }

        #endregion
    }
}
