namespace IDTechSDK
{
    /// <summary>The class that the demo calls. Its forwarders to the parts are in IDT_Augusta.Forward.cs.</summary>
    public partial class IDT_Augusta : IDT_Device
    {
        internal IDT_Augusta() { }

        /// <summary>True when the connected reader is in KB mode, whose device_, msr_ and config_ calls are the KB parts'.</summary>
        private static bool isKB()
        {
            return _deviceType == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_KB;
        }

        /// <summary>Reads the data key status: the reply's byte 1 is the status (0 none, 1 used for confirmation, 2 reserved).</summary>
        public RETURN_CODE device_getKeyStatus(ref byte[] data)
        {
            return IDTechComm.sendCommand(Common.getByteArray("0x80 0x4B"), ref data, false, "");
        }

        /// <summary>Sets the ICC LED: 0 off, 1 on, 2 and 3 blinking at the interval given (ms).</summary>
        public RETURN_CODE device_controlLED_ICC(int mode, int interval)
        {
            return VP3500.device_controlLED_ICC(mode, interval);
        }

        /// <summary>Cancels the running EMV transaction: the reader is told, the wait ends and TransactionCancelled is raised.</summary>
        public RETURN_CODE device_cancelTransaction(string ip)
        {
            byte[] response = null;
            RETURN_CODE rt = IDTechComm.sendCommand(Common.getByteArray("DFEE2F00"), ref response, false, ip);
            resetSDKStatus(ip);
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                sendCallback(DeviceState.TransactionCancelled, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ip);
            return rt;
        }

        /// <summary>The text's ASCII bytes as hex.</summary>
        public string asciiToHex(string text)
        {
            return Common.getHexStringFromBytes(System.Text.Encoding.ASCII.GetBytes(text ?? ""));
        }

        /// <summary>Registers the callback for every device event, then connects to the reader in the background.</summary>
        public static void setCallback(CallBack cb)
        {
            setCallbackTarget(cb);
            sendCallback(DeviceState.ToConnect, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, "");
            new System.Threading.Thread(() => Profile.discoverDevice()) { IsBackground = true }.Start();
        }
    }
}
