namespace IDTechSDK
{
    /// <summary>Finds the reader and hands out its link.</summary>
    public static class Profile
    {
        /// <summary>The connected reader's link, whatever type is asked for; null when none is connected.</summary>
        public static IDTechComm getComm(IDT_DEVICE_Types type, DEVICE_INTERFACE_Types connection, string ip)
        {
            return IDTechComm.currentComm(ip);
        }

        public static void pauseListen(IDTechComm comm)
        {
        }

        public static void resumeListen(IDTechComm comm)
        {
        }

        /// <summary>Closes the connection; the reader is looked for again by discoverDevice.</summary>
        public static bool closeDevice(IDT_DEVICE_Types type, DEVICE_INTERFACE_Types connection, string ip = "")
        {
            IDTechComm c = IDTechComm.comm;
            if (c == null)
                return false;
            IDTechComm.comm = null;
            c.close();
            IDT_Device.sendCallback(DeviceState.Disconnected, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, "");
            return true;
        }

        public static void closeAllDevices()
        {
            closeDevice(IDT_Device._deviceType, IDT_Device._connectionType, "");
        }

        public static bool discoverDevice()
        {
            return IDTechComm.comm != null || IDT_Device.connect();
        }
    }
}
