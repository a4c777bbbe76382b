// STAND-IN: not the reader's firmware. Device functions: firmware version.
using System.Text;

namespace ReaderStandIn
{
    public partial class Reader
    {
        public string FirmwareVersion = "Augusta FW V1.01.080";

        private void register_device()
        {
            // 005 device_getFirmwareVersion: a reply longer than 10 bytes is the version text.
            on("5230000006000C000000", cmd => Encoding.ASCII.GetBytes(FirmwareVersion));
        }
    }
}
