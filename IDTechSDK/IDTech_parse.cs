namespace IDTechSDK
{
    public class IDTech_parse
    {
        public void processReceivedData(IDT_DEVICE_Types type, byte[] data, IDTechComm comm)
        {
        }
    }
}
