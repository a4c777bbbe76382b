// STAND-IN: not the reader's firmware. Reader settings in HID mode (Augusta_config): key
// slots, MAC addresses, Bluetooth, network and Wi-Fi settings, masking, track format, white list,
// clock, LED/beeper/encryption control, baud rate, swipe-and-done, model and serial number. Each
// reply is built in the layout that 001 parses, from the settings below.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ReaderStandIn
{
    public partial class Reader
    {
        /// <summary>The settings that 001's commands read and write.</summary>
        public class HidSettings
        {
            /// <summary>The reader's error code for a value it refuses.</summary>
            public const int Refused = 0x0C16;
            /// <summary>An older firmware: clock, masking, track format and white list answer {00 01}, "not available".</summary>
            public bool OldFirmware;
            public string ModelNumber = "Augusta HID";
            public int PINKeySlot = 11, DataKeySlot = 10;
            /// <summary>Loaded key slots (10..34) and each key's KSN.</summary>
            public Dictionary<int, byte[]> KeySlots = new Dictionary<int, byte[]> { { 10, Hex.Bytes("FFFF9876543210E00001") }, { 11, Hex.Bytes("FFFF9876543210A00001") } };
            /// <summary>MAC addresses: Ethernet (settable), Wi-Fi, BLE.</summary>
            public byte[][] MAC = { Hex.Bytes("020000000001"), Hex.Bytes("020000000002"), Hex.Bytes("020000000003") };
            public string BluetoothName = "Augusta", BluetoothPassword = "000000";
            public bool StaticIP;
            public string[] Network = { "192.168.1.50", "255.255.255.0", "192.168.1.1", "192.168.1.1" };
            /// <summary>Wi-Fi mode and ssid, password, address, subnet, gateway; null until set.</summary>
            public byte WifiMode;
            public string[] Wifi;
            public byte WorkMode;
            /// <summary>prePAN, postPAN, ASCII mask, hex mask, expiry (FF masked); null until set.</summary>
            public byte[] Masking;
            public byte TrackFormat;
            public byte[] WhiteList;
            public bool FirmwareMSRLED = true, FirmwareICCLED = true, FirmwareBeeper = true;
            public bool EncryptMSR = true, EncryptICC = true;
            /// <summary>Baud code 0x48 (1200) .. 0x50 (230400).</summary>
            public byte Baud = 0x4F;
            public byte Swipe, Done, Delay;
            internal int whiteListPhase;
            internal byte[] whiteListPending;
        }

        public readonly HidSettings Hid = new HidSettings();

        private void register_config()
        {
            on("4400", cmd => hidN(0x44, Encoding.ASCII.GetBytes(Hid.ModelNumber)));
            on("470001", cmd => hidN(0x47, Encoding.ASCII.GetBytes(SerialNumber.PadRight(32, '\0')).Concat(new byte[2]).ToArray()));

            // P2 80 xx: replies in the K layout (see hidK).
            on("50328001", cmd => { Hid.PINKeySlot = cmd[6]; return hidK(cmd); });
            on("50328002", cmd => hidK(cmd, new[] { (byte)Hid.PINKeySlot }));
            on("50328003", cmd => { Hid.DataKeySlot = cmd[6]; return hidK(cmd); });
            on("50328004", cmd => hidK(cmd, new[] { (byte)Hid.DataKeySlot }));
            on("50328005", cmd =>
            {
                byte[] status = Enumerable.Range(10, 25).Select(s => (byte)(Hid.KeySlots.ContainsKey(s) ? 1 : 0)).ToArray();
                return hidK(cmd, new byte[] { 0, (byte)status.Length }, new byte[2].Concat(status).ToArray());
            });
            on("50328006", cmd =>
            {
                int slot = cmd[6] == 3 ? Hid.PINKeySlot : cmd[6] == 4 ? Hid.DataKeySlot : cmd[7];
                if (!Hid.KeySlots.ContainsKey(slot))
                    return hidKError(cmd);
                byte[] info = new[] { (byte)slot }.Concat(Hid.KeySlots[slot]).ToArray();
                return hidK(cmd, new byte[] { 0, (byte)info.Length }, new byte[2].Concat(info).ToArray());
            });
            on("50328007", cmd => { Hid.MAC[0] = cmd.Skip(6).ToArray(); return hidK(cmd); });
            on("50328008", cmd => cmd[6] < 3 ? hidK(cmd, new byte[0], Hid.MAC[cmd[6]]) : hidKError(cmd));
            on("50328009", cmd =>
            {
                byte[] data = cmd.Skip(6).ToArray();
                if (data.Length == 0)
                    return hidK(cmd);
                int aa = Array.IndexOf(data, (byte)0xAA);
                if (aa < 0 || data.Length < aa + 13 || Encoding.ASCII.GetString(data, aa + 1, 6) != Hid.BluetoothPassword)
                    return hidKError(cmd);
                Hid.BluetoothName = Encoding.ASCII.GetString(data, 0, aa);
                Hid.BluetoothPassword = Encoding.ASCII.GetString(data, aa + 7, 6);
                return hidK(cmd);
            });
            on("5032800A", cmd =>
            {
                Hid.StaticIP = cmd[6] == 1;
                if (Hid.StaticIP)
                    Hid.Network = hidFields(cmd, 7).Take(4).ToArray();
                return hidK(cmd);
            });
            on("5032800B", cmd =>
            {
                byte[] text = Encoding.ASCII.GetBytes(string.Join("\0", Hid.Network));
                int n = text.Length + 3;
                return hidK(cmd, new[] { (byte)(Hid.StaticIP ? 1 : 0) }, new byte[] { 0, (byte)(n >> 8), (byte)n, 0 }.Concat(text).ToArray());
            });
            on("5032800C", cmd =>
            {
                string[] f = hidFields(cmd, 6);
                if (f.Length < 6 || !byte.TryParse(f[0], System.Globalization.NumberStyles.HexNumber, null, out Hid.WifiMode))
                    return hidKError(cmd);
                Hid.Wifi = f.Skip(1).Take(5).ToArray();
                return hidK(cmd);
            });
            on("5032800D", cmd =>
            {
                byte[] text = Hid.Wifi == null ? new byte[0] : Encoding.ASCII.GetBytes(string.Concat(Hid.Wifi.Select(x => x + "\0")));
                return hidK(cmd, new byte[] { (byte)(text.Length >> 8), (byte)text.Length, Hid.WifiMode }, text);
            });
            on("5032800E", cmd => { if (cmd.Length != 7) return hidKError(cmd); Hid.WorkMode = cmd[6]; return hidK(cmd); });
            on("5032800F", cmd => hidK(cmd, new[] { Hid.WorkMode }));

            // Clock: BCD, from the stand-in's own clock moved by what was set.
            onHidNew("50328010", cmd =>
            {
                DateTime now = DateTime.Now + ClockOffset, date;
                if (!DateTime.TryParseExact("20" + Hex.Text(cmd.Skip(6).ToArray()), "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out date))
                    return hidKError(cmd);
                ClockOffset = date + now.TimeOfDay - DateTime.Now;
                return hidK(cmd);
            });
            onHidNew("50328011", cmd => hidK(cmd, Hex.Bytes((DateTime.Now + ClockOffset).ToString("yyyyMMdd"))));
            onHidNew("50328012", cmd =>
            {
                DateTime now = DateTime.Now + ClockOffset;
                ClockOffset = now.Date + new TimeSpan(fromBcd(cmd[6]), fromBcd(cmd[7]), 0) - DateTime.Now;
                return hidK(cmd);
            });
            onHidNew("50328013", cmd => hidK(cmd, Hex.Bytes((DateTime.Now + ClockOffset).ToString("HHmm"))));

            // Masking and track format: the header alone reads, the header with values writes.
            onHidNew("0000000010000010", cmd =>
            {
                if (cmd.Length == 17)
                {
                    Hid.Masking = new[] { cmd[8], cmd[10], cmd[12], cmd[14], cmd[16] };
                    return new byte[3];
                }
                byte[] tlv = Hid.Masking == null ? new byte[0] : Hex.Bytes("DF803F05").Concat(Hid.Masking).ToArray();
                byte[] r = new byte[25 + tlv.Length];
                r[24] = (byte)tlv.Length;
                tlv.CopyTo(r, 25);
                return r;
            });
            onHidNew("0000000017000017", cmd =>
            {
                if (cmd.Length == 11)
                {
                    Hid.TrackFormat = cmd[10];
                    return new byte[3];
                }
                return Hex.Bytes("0000000005DF803F01").Concat(new[] { Hid.TrackFormat }).ToArray();
            });

            // White list: P2 00 F8 begin {00 00 00 00 00}, the data, end {00 00 00 00 01}; P2 00 F9 reads.
            onHidNew("503200F8", cmd =>
            {
                byte[] data = cmd.Skip(6).ToArray();
                if (Hid.whiteListPhase == 1)
                {
                    Hid.whiteListPending = data;
                    Hid.whiteListPhase = 2;
                }
                else if (data.SequenceEqual(new byte[5]))
                    Hid.whiteListPhase = 1;
                else if (Hid.whiteListPhase == 2 && data.SequenceEqual(new byte[] { 0, 0, 0, 0, 1 }))
                {
                    Hid.WhiteList = Hid.whiteListPending;
                    Hid.whiteListPhase = 0;
                }
                else
                    return hidKError(cmd);
                return hidK(cmd);
            });
            onHidNew("503200F9", cmd =>
            {
                byte[] wl = Hid.WhiteList;
                if (wl == null)
                    return new byte[3];
                byte[] len = wl.Length < 0x80 ? new[] { (byte)wl.Length } : wl.Length < 0x100 ? new byte[] { 0x81, (byte)wl.Length } : new byte[] { 0x82, (byte)(wl.Length >> 8), (byte)wl.Length };
                return Hex.Bytes("000000DF8050").Concat(len).Concat(wl).ToArray();
            });

            // 95 family: replies in the P layout (see hidP).
            on("9500", cmd =>
            {
                if (cmd[4] == 0x59)
                {
                    Hid.FirmwareMSRLED = cmd[2] == 0;
                    Hid.FirmwareICCLED = cmd[3] == 0;
                }
                else if (cmd[4] == 0x5A)
                    Hid.FirmwareBeeper = cmd[2] == 0;
                else if (cmd[4] == 0x5C)
                {
                    Hid.EncryptMSR = (cmd[2] & 1) != 0;
                    Hid.EncryptICC = (cmd[2] & 2) != 0;
                }
                else
                    return hidPError();
                return hidP(0, 0);
            });
            on("9500F85A00", cmd => hidP((byte)(0xFC | (Hid.EncryptMSR ? 1 : 0) | (Hid.EncryptICC ? 2 : 0)), 0));
            on("9501", cmd => hidP((byte)(Hid.FirmwareBeeper ? 1 : 0), 0));
            on("9502", cmd => hidP((byte)(Hid.FirmwareMSRLED ? 1 : 0), (byte)(Hid.FirmwareICCLED ? 1 : 0)));
            on("9503", cmd =>
            {
                if (cmd[2] < 0x48 || cmd[2] > 0x50)
                    return hidPError();
                Hid.Baud = cmd[2];
                return hidP(0, 0);
            });
            on("9504", cmd => hidP(Hid.Baud, 0));
            on("9505", cmd => { Hid.Swipe = cmd[2]; Hid.Done = cmd[3]; Hid.Delay = cmd[4]; return hidP(0, 0); });
            on("9506", cmd => { byte[] r = hidP(Hid.Delay, 0); r[7] = Hid.Swipe; r[8] = Hid.Done; return r; });
        }

        /// <summary>A command that an older firmware does not know: it answers {00 01}.</summary>
        private void onHidNew(string prefix, Handler handler)
        {
            on(prefix, cmd => Hid.OldFirmware ? new byte[] { 0x00, 0x01 } : handler(cmd));
        }

        /// <summary>
        /// The K layout: the command's first four bytes, zeros to byte 10, up to six bytes of short
        /// data at 11, the status at 17 (00: done), long data from 18.
        /// </summary>
        private static byte[] hidK(byte[] cmd, byte[] shortData = null, byte[] longData = null)
        {
            shortData = shortData ?? new byte[0];
            longData = longData ?? new byte[0];
            byte[] r = new byte[18 + longData.Length];
            Array.Copy(cmd, r, 4);
            shortData.CopyTo(r, 11);
            longData.CopyTo(r, 18);
            return r;
        }

        /// <summary>A refusal in the K layout: the error code in bytes 8 and 16, status 01.</summary>
        private static byte[] hidKError(byte[] cmd)
        {
            byte[] r = hidK(cmd);
            r[8] = HidSettings.Refused >> 8;
            r[16] = HidSettings.Refused & 0xFF;
            r[17] = 0x01;
            return r;
        }

        /// <summary>The P layout (12 bytes): 95 at 4, the status at 5 (00: done), data at 9 and 10.</summary>
        private static byte[] hidP(byte d9, byte d10)
        {
            byte[] r = new byte[12];
            r[4] = 0x95;
            r[9] = d9;
            r[10] = d10;
            return r;
        }

        /// <summary>A refusal in the P layout: status 01, the error code in bytes 8 and 9.</summary>
        private static byte[] hidPError()
        {
            byte[] r = hidP(HidSettings.Refused & 0xFF, 0);
            r[5] = 0x01;
            r[8] = HidSettings.Refused >> 8;
            return r;
        }

        /// <summary>The N layout: the command byte at 5, the status at 6 (00: done), the data from 8.</summary>
        private static byte[] hidN(byte command, byte[] data)
        {
            byte[] r = new byte[8 + data.Length];
            r[5] = command;
            data.CopyTo(r, 8);
            return r;
        }

        /// <summary>The NUL-separated ASCII fields of a command from byte start.</summary>
        private static string[] hidFields(byte[] cmd, int start)
        {
            return Encoding.ASCII.GetString(cmd, start, cmd.Length - start).Split('\0');
        }
    }
}
