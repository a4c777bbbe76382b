/*
 * Keeps the connected reader's settings in static fields that every part reads and writes, and
 * delivers events through a single background queue. sendCallback and sendFirmwareUpdateCallback
 * take a snapshot of the registered delegate and of the device type, then post a closure to post.
 * post starts one consumer thread the first time it is called, and that thread runs the queued
 * closures in FIFO order. connect opens the link and records the reader's type before it raises
 * Connected or ConnectionFailed. resetSDKStatus clears the waiting state on the connection found
 * for an ip.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace IDTechSDK
{
    /// <summary>Receives every device event: connection, traffic, card data and EMV requests.</summary>
    public delegate void CallBack(IDT_DEVICE_Types type, DeviceState state, byte[] data, IDTTransactionData cardData, EMV_Callback emvCallback, RETURN_CODE transactionResultCode);
    public delegate void SwipeCallback(IDTTransactionData cardData);
    public delegate void TimeoutCallback();
    public delegate void FailureCallback(RETURN_CODE code);
    public delegate void CancelPromptCallback();
    public delegate void DeviceLogCallback(byte[] data);
    public delegate void FirmwareUpdateCallback(IDT_DEVICE_Types type, byte[] data, RETURN_CODE code);

    /// <summary>
    /// The connected reader's state, shared by the parts, and the events it raises. Callbacks run
    /// one after another on one thread of their own, never on the thread that reads replies, so a
    /// callback may send a command.
    /// </summary>
    public class IDT_Device
    {
        /// <summary>
        /// These are static, so one reader's settings are shared by the whole process;
        /// setDeviceType and connect overwrite the three connection fields.
        /// </summary>
        public static string _ip = "";
        public static IDT_DEVICE_Types _deviceType = IDT_DEVICE_Types.idt_device_unknown;
        public static DEVICE_INTERFACE_Types _connectionType = DEVICE_INTERFACE_Types.INTERFACE_USB_HID;
        public static DEVICE_PROTOCOL_Types _protocolType = DEVICE_PROTOCOL_Types.GEN;
        public static int _ledStatus;
        public static int _timeout = 30;
        public static bool _allowFallback, _forceOnline, _autoAuthenticate, _bypassCompletion;
        public static byte[] _autoAuthenticateTags;
        public static bool allowEncrypt, clearArrays, singleClassInstance;
        public static bool needCheckDataKeyExist, isCheckDataKeyExist, isMSREncryptionEnabled;
        public static bool softwareControlICCLED, softwareControlMSRLED, softwareControlBeeper;
        public static DeviceLogCallback deviceLogCallback;

        /// <summary>
        /// sendCallback reads this once per event. A later setCallbackTarget changes only the
        /// events raised after it, and events already queued still go to the old target.
        /// </summary>
        private static CallBack callback;
        private static FirmwareUpdateCallback fwCallback;
        /// <summary>
        /// The queue is unbounded and has a single consumer, the thread started in post.
        /// </summary>
        private static readonly BlockingCollection<Action> events = new BlockingCollection<Action>();
        private static Thread eventThread;

        /// <summary>The one controller that the demo and the parts call; SharedController and sharedController are the same object.</summary>
        public static readonly IDT_Augusta sharedController = new IDT_Augusta();
        public static IDT_Augusta SharedController { get { return sharedController; } }

        protected IDT_Device() { }

        internal static void setCallbackTarget(CallBack cb)
        {
            callback = cb;
        }

        /// <summary>Runs an action on the callback thread, after the events already queued.</summary>
        internal static void post(Action a)
        {
            // The lock only guards the lazy start, so two first posts at once start exactly one
            // thread. Add is outside the lock because BlockingCollection is thread-safe.
            lock (events)
            {
                if (eventThread == null)
                {
                    eventThread = new Thread(() =>
                    {
                        // This blocks while the queue is empty. Nothing here calls CompleteAdding,
                        // so the loop lasts for the process, and IsBackground keeps it from
                        // holding the process open.
                        foreach (Action next in events.GetConsumingEnumerable())
                        {
                            // An exception thrown by a handler is swallowed, so the thread
                            // survives and the later events still run.
                            try { next(); } catch (Exception) { }
                        }
                    }) { IsBackground = true, Name = "IDT_Device callbacks" };
                    eventThread.Start();
                }
            }
            events.Add(a);
        }

        public static void sendCallback(DeviceState state, byte[] data, IDTTransactionData cardData, EMV_Callback emvCallback, RETURN_CODE code, string ip)
        {
            // The local copy makes the null check and the call use the same delegate. With no
            // callback set, the event is dropped, not queued.
            CallBack cb = callback;
            if (cb == null)
                return;
            // The type is captured when the event is raised. An event queued before a later
            // setDeviceType still reports the old type.
            IDT_DEVICE_Types type = _deviceType;
            post(() => cb(type, state, data, cardData, emvCallback, code));
        }

        public static void sendDataSentCallback(IDT_DEVICE_Types type, byte[] data, string ip)
        {
            sendCallback(DeviceState.Sending, data, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ip);
        }

        public static void setFWUpdateCallback(FirmwareUpdateCallback cb, string ip)
        {
            fwCallback = cb;
        }

        /// <summary>
        /// Firmware events share the device-event queue, so they keep their order relative to the
        /// device events.
        /// </summary>
        public static void sendFirmwareUpdateCallback(IDT_DEVICE_Types type, byte[] data, RETURN_CODE code, string ip)
        {
            FirmwareUpdateCallback cb = fwCallback;
            if (cb != null)
                post(() => cb(type, data, code));
        }

        public static IDT_DEVICE_Types getDeviceType()
        {
            return _deviceType;
        }

        public static DEVICE_INTERFACE_Types getConnectionType()
        {
            return _connectionType;
        }

        public static DEVICE_PROTOCOL_Types getProtocolType()
        {
            return _protocolType;
        }

        public static bool setDeviceType(IDT_DEVICE_Types type, DEVICE_INTERFACE_Types connection, DEVICE_PROTOCOL_Types protocol, string ip)
        {
            _deviceType = type;
            _connectionType = connection;
            _protocolType = protocol;
            return true;
        }

        /// <summary>Ends what was waiting on the reader: a swipe window and an EMV transaction.</summary>
        public static void resetSDKStatus(string ip)
        {
            IDTechComm c = IDTechComm.currentComm(ip);
            // With no connection for this ip, there is nothing to reset.
            if (c == null)
                return;
            c.c_cancelWaitForAdditionalData();
            c.processingEMV = false;
            c.emvEvent = false;
        }

        /// <summary>Connects to the reader; raises Connected with its type, or ConnectionFailed.</summary>
        internal static bool connect()
        {
            IDTechComm c = IDTechComm.connect();
            if (c == null)
            {
                sendCallback(DeviceState.ConnectionFailed, null, null, null, RETURN_CODE.RETURN_CODE_NO_DEVICE_CONNECT, "");
                return false;
            }
            // The new connection is stored before Connected is posted, so the Connected handler
            // can already send commands.
            IDTechComm.comm = c;
            // The interface and protocol are always recorded as USB HID and GEN, whatever the link
            // is.
            setDeviceType(c.getDeviceType(), DEVICE_INTERFACE_Types.INTERFACE_USB_HID, DEVICE_PROTOCOL_Types.GEN, "");
            sendCallback(DeviceState.Connected, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, "");
            return true;
        }

        /// <summary>
        /// This only stores the flag and sends no command to the reader; it always returns true.
        /// </summary>
        public static bool setsoftwareControlMSRLED(bool on, string ip = "")
        {
            softwareControlMSRLED = on;
            return true;
        }

        public static bool setsoftwareControlBeeper(bool on, string ip = "")
        {
            softwareControlBeeper = on;
            return true;
        }

        /// <summary>No serial link is used here: the reader is reached over TCP, so there is no port to give or reopen.</summary>
        public static int getSerialPort()
        {
            return 0;
        }

        /// <summary>
        /// This always returns false, so no serial port is ever selected.
        /// </summary>
        public static bool useSerialPort(IDT_DEVICE_Types type, DEVICE_PROTOCOL_Types protocol, int port, int baud)
        {
            return false;
        }

        /// <summary>Keeps a reader status reply in info.</summary>
        public static void processSpectrum(byte[] reply, ref SpectrumInfoExt info)
        {
            // The reply array itself is stored, not a copy, so later writes to reply also show in
            // info.data.
            info.data = reply;
        }

        public static void ip_closeSocket(string ip, IDT_DEVICE_Types type, DEVICE_PROTOCOL_Types protocol)
        {
            // The ip, type and protocol are ignored; every device that Profile holds is closed.
            Profile.closeAllDevices();
        }

        public bool ip_connectToSocket(string ip, bool secure, int port, IDT_DEVICE_Types type, DEVICE_PROTOCOL_Types protocol)
        {
            // The socket arguments are ignored. This runs connect, which raises Connected or
            // ConnectionFailed and returns the same result.
            return connect();
        }
    }
}
