using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace IDTechSDK
{
    /// <summary>
    /// The link to the reader. No USB is used: the reader is reached over TCP at the address in
    /// the settings ReaderHost and ReaderPort (this machine by default). Frames both ways are a
    /// kind byte, a four-byte big-endian length and the payload. The host sends 'C' (a command,
    /// answered by one 'R' reply) and 'D' (data, not answered); the reader sends 'H' once at
    /// connection (its USB mode: 0 HID, 1 KB), 'R' replies and 'E' events that it raises by itself
    /// (01: swipe card data, 02: an EMV frame for IDTech_parse).
    /// </summary>
    public class IDTechComm
    {
        public static string ReaderHost = ConfigurationManager.AppSettings["ReaderHost"] ?? "localhost";
        public static int ReaderPort = int.Parse(ConfigurationManager.AppSettings["ReaderPort"] ?? "15433");
        public const int DefaultTimeout = 5000;

        internal static IDTechComm comm;

        private TcpClient client;
        private NetworkStream stream;
        private readonly BlockingCollection<byte[]> replies = new BlockingCollection<byte[]>();
        private readonly object sendLock = new object();
        private readonly object writeLock = new object();
        private Timer swipeTimer;
        private int listenTimeout = 30000;
        private bool swipeArmed;

        public bool isKB;
        public string IP = "";
        public string firmwareVersion;
        public int isAlternate;
        public bool isSRED, isPAE, manual, burstMode, autoPoll;
        public bool emvEvent, processingEMV, cardSwiped, timeoutValid;
        public bool firmwareUpdate, infirmwareUpdate;
        public int fwResponseCode;
        public bool _waitForSecondResponse, _waitForAdditionalData_BufferMode, _cancelListenForDataLoop, _lastTransCancelled;
        public bool creditdebitEvent, pinblockEvent, pinpadEvent, hasNotifications, captureMSR;
        public string _lastMSRSetting;
        public SwipeCallback msrCallback, pinInputCallback, pinSwipeCallback;
        public FailureCallback msrDecodeErrorCallback, pinFailureCallback;
        public TimeoutCallback msrTimeoutCallback, pinTimeoutCallback;
        public CancelPromptCallback msrCancelPromptCallback, pinCancelPromptCallback;

        /// <summary>Opens the connection and reads the reader's mode; null when no reader answers.</summary>
        internal static IDTechComm connect()
        {
            IDTechComm c = new IDTechComm();
            try
            {
                c.client = new TcpClient();
                c.client.Connect(ReaderHost, ReaderPort);
                c.stream = c.client.GetStream();
                c.client.ReceiveTimeout = DefaultTimeout;
                byte kind;
                byte[] hello = c.readFrame(out kind);
                if (kind != (byte)'H' || hello.Length < 1)
                    throw new IOException("no hello");
                c.client.ReceiveTimeout = 0;
                c.isKB = hello[0] == 1;
                c.IP = ReaderHost;
            }
            catch (Exception)
            {
                if (c.client != null)
                    c.client.Close();
                return null;
            }
            Thread t = new Thread(c.readLoop) { IsBackground = true, Name = "IDTechComm reader" };
            t.Start();
            return c;
        }

        internal void close()
        {
            try { client.Close(); } catch (Exception) { }
        }

        public IDT_DEVICE_Types getDeviceType()
        {
            return isKB ? IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_KB : IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA;
        }

        public CONNECTION_TYPE getDeviceConnection()
        {
            return CONNECTION_TYPE.CONNECTION_HID;
        }

        private byte[] readFrame(out byte kind)
        {
            byte[] head = readExactly(5);
            kind = head[0];
            int len = (head[1] << 24) | (head[2] << 16) | (head[3] << 8) | head[4];
            return readExactly(len);
        }

        private byte[] readExactly(int n)
        {
            byte[] buf = new byte[n];
            int got = 0;
            while (got < n)
            {
                int r = stream.Read(buf, got, n - got);
                if (r <= 0)
                    throw new IOException("closed");
                got += r;
            }
            return buf;
        }

        private void writeFrame(byte kind, byte[] payload)
        {
            byte[] frame = new byte[5 + payload.Length];
            frame[0] = kind;
            frame[1] = (byte)(payload.Length >> 24);
            frame[2] = (byte)(payload.Length >> 16);
            frame[3] = (byte)(payload.Length >> 8);
            frame[4] = (byte)payload.Length;
            Array.Copy(payload, 0, frame, 5, payload.Length);
            lock (writeLock)
                stream.Write(frame, 0, frame.Length);
        }

        private void readLoop()
        {
            try
            {
                while (true)
                {
                    byte kind;
                    byte[] payload = readFrame(out kind);
                    if (kind == (byte)'R')
                        replies.Add(payload);
                    else if (kind == (byte)'E' && payload.Length > 0)
                        onEvent(payload);
                }
            }
            catch (Exception)
            {
            }
            if (comm == this)
            {
                comm = null;
                IDT_Device.sendCallback(DeviceState.Disconnected, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, "");
            }
        }

        /// <summary>A frame the reader sent by itself.</summary>
        private void onEvent(byte[] payload)
        {
            byte[] data = Common.sub(payload, 1, payload.Length - 1);
            if (payload[0] == 0x01)
            {
                if (!swipeArmed)
                    return;
                endSwipeWindow();
                IDT_Device.sendCallback(DeviceState.Receiving, data, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, "");
                IDTTransactionData card = new IDTTransactionData(null);
                if (Common.parserEnhancedEncryptionMSRFormat(card, data, false))
                {
                    cardSwiped = true;
                    SwipeCallback cb = msrCallback;
                    if (cb != null)
                        IDT_Device.post(() => cb(card));
                    IDT_Device.sendCallback(DeviceState.TransactionData, data, card, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, "");
                }
                else
                {
                    FailureCallback cb = msrDecodeErrorCallback;
                    if (cb != null)
                        IDT_Device.post(() => cb(RETURN_CODE.SDKERR_DATA_CORRUPTED));
                    IDT_Device.sendCallback(DeviceState.SwipeMSRDecodingError, data, null, null, RETURN_CODE.SDKERR_DATA_CORRUPTED, "");
                }
            }
            else if (payload[0] == 0x02)
            {
                IDT_Device.sendCallback(DeviceState.Receiving, data, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, "");
                new IDTech_parse().processReceivedData(getDeviceType(), data, this);
            }
        }

        /// <summary>
        /// Sends cmd and waits for its reply, which replaces resp (a new array of the reply's
        /// length). A null cmd only waits for a reply, for timeoutMs. A command waits
        /// DefaultTimeout, or timeoutMs where that is longer.
        /// </summary>
        public RETURN_CODE executeCommand(byte[] cmd, ref byte[] resp, bool flag, int timeoutMs = 0)
        {
            lock (sendLock)
            {
                try
                {
                    byte[] stale;
                    if (cmd != null)
                    {
                        while (replies.TryTake(out stale)) { }
                        IDT_Device.sendCallback(DeviceState.Sending, cmd, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, "");
                        writeFrame((byte)'C', cmd);
                    }
                    byte[] reply;
                    if (!replies.TryTake(out reply, cmd == null ? timeoutMs : Math.Max(timeoutMs, DefaultTimeout)))
                        return RETURN_CODE.DEVICE_NOT_RESPONDING;
                    resp = reply;
                    IDT_Device.sendCallback(DeviceState.Receiving, reply, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, "");
                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }
                catch (Exception)
                {
                    return RETURN_CODE.RETURN_CODE_NO_DEVICE_CONNECT;
                }
            }
        }

        public RETURN_CODE insertCommand(byte[] cmd, ref byte[] resp, bool flag)
        {
            return executeCommand(cmd, ref resp, flag, 0);
        }

        public static RETURN_CODE sendCommand(byte[] cmd, ref byte[] resp, bool flag, string ip = "")
        {
            return sendCommand(cmd, ref resp, flag, 0, ip);
        }

        public static RETURN_CODE sendCommand(byte[] cmd, ref byte[] resp, bool flag, int timeoutMs, string ip)
        {
            IDTechComm c = comm;
            if (c == null)
                return RETURN_CODE.RETURN_CODE_NO_DEVICE_CONNECT;
            return c.executeCommand(cmd, ref resp, flag, timeoutMs);
        }

        /// <summary>Writes data that the reader takes without a reply; returns the count written.</summary>
        public uint usb_com_Write(byte[] data)
        {
            try
            {
                IDT_Device.sendCallback(DeviceState.Sending, data, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, "");
                writeFrame((byte)'D', data);
                return (uint)data.Length;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>Hands an EMV callback answer to the reader; true when it was written.</summary>
        public bool injectEMVCommand(byte[] data)
        {
            return usb_com_Write(data) == data.Length;
        }

        /// <summary>Reads one pending reply, if one comes within timeoutMs.</summary>
        public bool usb_read(ref byte[] buf, int timeoutMs, bool flag)
        {
            byte[] reply;
            if (!replies.TryTake(out reply, timeoutMs))
                return false;
            buf = reply;
            return true;
        }

        public static IDTechComm currentComm(string ip)
        {
            return comm;
        }

        #region listening
        public void _setListenTimeout(int ms)
        {
            listenTimeout = ms;
        }

        public static void setListenTimeout(int ms, string ip)
        {
            IDTechComm c = comm;
            if (c != null)
                c._setListenTimeout(ms);
        }

        /// <summary>Opens the window in which a swipe is taken; SwipeTimeout is raised when it ends with no swipe.</summary>
        public void c_waitForAdditionalData(bool bufferMode)
        {
            _waitForAdditionalData_BufferMode = bufferMode;
            startSwipeTimeout(listenTimeout / 1000);
        }

        public void startSwipeTimeout(int seconds)
        {
            lock (writeLock)
            {
                swipeArmed = true;
                timeoutValid = true;
                if (swipeTimer != null)
                    swipeTimer.Dispose();
                swipeTimer = new Timer(onSwipeTimeout, null, seconds * 1000, Timeout.Infinite);
            }
        }

        private void onSwipeTimeout(object state)
        {
            if (!endSwipeWindow())
                return;
            TimeoutCallback cb = msrTimeoutCallback;
            if (cb != null)
                IDT_Device.post(() => cb());
            IDT_Device.sendCallback(DeviceState.SwipeTimeout, null, null, null, RETURN_CODE.RETURN_CODE_MSR_TIMEOUT, "");
        }

        /// <summary>Closes the swipe window; false when none was open.</summary>
        private bool endSwipeWindow()
        {
            lock (writeLock)
            {
                bool was = swipeArmed;
                swipeArmed = false;
                timeoutValid = false;
                if (swipeTimer != null)
                    swipeTimer.Dispose();
                swipeTimer = null;
                return was;
            }
        }

        public void c_cancelWaitForAdditionalData()
        {
            endSwipeWindow();
        }

        public static void cancelWaitForAdditionalData(string ip)
        {
            IDTechComm c = comm;
            if (c != null)
                c.c_cancelWaitForAdditionalData();
        }

        /// <summary>Marks that the frames after the next reply belong to an EMV transaction.</summary>
        public static void waitForAdditionalData(bool on = true, string ip = "")
        {
            IDTechComm c = comm;
            if (c != null)
                c.processingEMV = on;
        }

        public bool isListeningForEMV()
        {
            return processingEMV;
        }

        public bool pauseEMVListen()
        {
            return true;
        }

        public void resumeEMVListen()
        {
        }

        /// <summary>Writes the answer to an ADD_SELECTION display request.</summary>
        public void writeARResponsePacket()
        {
            usb_com_Write(Common.getByteArray("DFEE190113"));
        }

        /// <summary>Hands a reply framed by Common.makeCommand to the EMV frame decoder.</summary>
        public void parseData(byte[] frame)
        {
            if (frame != null && frame.Length >= 4 && frame[0] == 0x43 && frame[1] == 0x42)
                new IDTech_parse().processReceivedData(getDeviceType(), Common.sub(frame, 4, frame.Length - 4), this);
        }

        /// <summary>Decodes an EMV callback request (an EMV frame).</summary>
        public void parserEMVCallback(byte[] data)
        {
            new IDTech_parse().processReceivedData(getDeviceType(), data, this);
        }

        public void pauseListen(bool flag)
        {
            hasNotifications = false;
        }

        public void resumeListen()
        {
            hasNotifications = true;
        }

        /// <summary>Starts the PIN entry timer: when it runs out during a PIN entry, the PIN timeout callback is called.</summary>
        public void startPINTimeout(int seconds)
        {
            new Timer(state =>
            {
                ((Timer)state).Dispose();
                if (!pinpadEvent)
                    return;
                pinpadEvent = false;
                TimeoutCallback cb = pinTimeoutCallback;
                if (cb != null)
                    IDT_Device.post(() => cb());
            }).Change(seconds * 1000, Timeout.Infinite);
        }

        /// <summary>True when the host part of address (before any ":port") answers an ICMP echo.</summary>
        public static bool ping(string address, bool flag, int timeoutMs)
        {
            string host = address;
            int colon = host.LastIndexOf(':');
            if (colon > 0 && host.IndexOf(':') == colon)
                host = host.Substring(0, colon);
            try
            {
                return new System.Net.NetworkInformation.Ping().Send(host.Trim('[', ']'), timeoutMs).Status == System.Net.NetworkInformation.IPStatus.Success;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void transactionCancel(string ip)
        {
            IDT_Device.sharedController.device_cancelTransaction(ip);
        }

        /// <summary>Waits up to five seconds for the reader to drop the connection (after a USB mode switch).</summary>
        public static void checkForDisconect()
        {
            for (int i = 0; i < 50 && comm != null; i++)
                Common.pause(100);
        }

        /// <summary>Connects to the reader again when it is not connected.</summary>
        public static void checkForConnect()
        {
            Profile.discoverDevice();
        }

        public static void setFastEMV(bool on, string ip)
        {
        }

        public static void forceResetUSBBus()
        {
        }
        #endregion
    }
}
