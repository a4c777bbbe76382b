// STAND-IN: not the reader's firmware. Device functions of the KB part (005): versions, clock,
// card notification, PIN request and PAE text commands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ReaderStandIn
{
    public partial class Reader
    {
        public string FirmwareVersion = "Augusta FW V1.01.080";
        public string BootloaderVersion = "Augusta BL V1.00.004";
        public string RT1050Version = "RT1050 FW V03.21.0010";
        /// <summary>Card notification: its option (0 when off), and whether swipes are captured for it.</summary>
        public byte NotificationOption;
        public bool NotificationCaptureMSR;
        /// <summary>The last PIN entry asked for: min, max, timeout (ms), the last 12 digits.</summary>
        public Tuple<int, int, int, string> PinRequest;
        /// <summary>Values stored by PAE text commands ("name=value" stores, "name" reads back).</summary>
        public readonly Dictionary<string, string> PaeValues = new Dictionary<string, string>();

        private void register_device()
        {
            // 005 device_getFirmwareVersion and the RT1050 version: a reply longer than 10 bytes is the version text.
            on("5230000006000C000000", cmd => Encoding.ASCII.GetBytes(FirmwareVersion));
            on("5230000006001D000000", cmd => Encoding.ASCII.GetBytes(RT1050Version));
            // device_getVersions: the three version texts, separated by ';'.
            on("5231000006000F000000", cmd => kbDevR1(cmd, Encoding.ASCII.GetBytes(FirmwareVersion + ";" + BootloaderVersion + ";" + RT1050Version)));
            // device_cardNotification: one-byte items 0D 28 38 01 <option> and 0D 28 39 01 <capture stripe data>.
            on("5290", cmd =>
            {
                for (int i = 0; i + 4 < cmd.Length; i++)
                {
                    if (cmd[i] != 0x0D || cmd[i + 1] != 0x28 || cmd[i + 3] != 0x01)
                        continue;
                    if (cmd[i + 2] == 0x38)
                        NotificationOption = cmd[i + 4];
                    else if (cmd[i + 2] == 0x39)
                        NotificationCaptureMSR = cmd[i + 4] != 0;
                }
                return kbDevR1(cmd, new byte[0]);
            });
            // device_capturePINFromLast12: 52 50 00 00, min, max, timeout (4), last 12 digits (ASCII).
            on("52500000", cmd =>
            {
                string last12 = Encoding.ASCII.GetString(cmd, 10, cmd.Length - 10);
                if (!last12.All(char.IsDigit))
                    return r1Error(cmd, 0x0A05);
                PinRequest = Tuple.Create((int)cmd[4], (int)cmd[5], (cmd[6] << 24) | (cmd[7] << 16) | (cmd[8] << 8) | cmd[9], last12);
                return kbDevR1(cmd, new byte[0]);
            });
            // P2 frames 10 02 (bootloader version) and 10 03 (the clock: yyMMddHHmmss, as BCD).
            on("50321002", cmd => kbDevR2(Encoding.ASCII.GetBytes(BootloaderVersion)));
            on("50321003", cmd => kbDevR2(Hex.Bytes(Clock.ToString("yyMMddHHmmss"))));
            // device_sendPAE: ASCII text ending in F7; any other command no part knows gets 0xFF.
            on("", cmd =>
            {
                if (cmd.Length == 0 || cmd[cmd.Length - 1] != 0xF7)
                    return unknownCommand(cmd);
                string text = Encoding.ASCII.GetString(cmd, 0, cmd.Length - 1);
                int eq = text.IndexOf('=');
                if (eq >= 0)
                {
                    PaeValues[text.Substring(0, eq)] = text.Substring(eq + 1);
                    return Encoding.ASCII.GetBytes("OK");
                }
                string value;
                return Encoding.ASCII.GetBytes(PaeValues.TryGetValue(text, out value) ? value : "?");
            });
        }

        /// <summary>005's reply: 10 header bytes (the command's first two, then zeros), status 00, data length (2), data.</summary>
        private static byte[] kbDevR1(byte[] cmd, byte[] data)
        {
            byte[] r = new byte[13 + data.Length];
            r[0] = cmd[0];
            r[1] = cmd[1];
            r[11] = (byte)(data.Length >> 8);
            r[12] = (byte)data.Length;
            Array.Copy(data, 0, r, 13, data.Length);
            return r;
        }

        /// <summary>005's error reply: 15 bytes, status 01, 1E at byte 12, the code in bytes 13-14.</summary>
        private static byte[] r1Error(byte[] cmd, int code)
        {
            byte[] r = new byte[15];
            r[0] = cmd[0];
            r[1] = cmd[1];
            r[10] = 0x01;
            r[12] = 0x1E;
            r[13] = (byte)(code >> 8);
            r[14] = (byte)code;
            return r;
        }

        /// <summary>A P2 reply: 'P2' and 8 header bytes, status 00 (byte 10), data length in bytes 15-16, data.</summary>
        private static byte[] kbDevR2(byte[] data)
        {
            byte[] r = new byte[17 + data.Length];
            r[0] = 0x50;
            r[1] = 0x32;
            r[15] = (byte)(data.Length >> 8);
            r[16] = (byte)data.Length;
            Array.Copy(data, 0, r, 17, data.Length);
            return r;
        }
    }
}
