// STAND-IN: not the reader's firmware. Reader settings in KB mode (Augusta_KB_config). A command
// is two length bytes (the parameter count), two op bytes and the parameters; the white list goes
// in P2 frames ('P' '2' major minor length data). Each get answers from what the matching set
// stored; the date and time come from the stand-in's clock. A refused value is answered with the
// error code 0x0011 in the reply layout that the command's parser reads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ReaderStandIn
{
    public partial class Reader
    {
        public const byte Refused = 0x11;
        public string Model = "Augusta KB Reader";
        /// <summary>The key slots that hold a key, and the slots in use for PIN and data.</summary>
        public List<byte> KeySlots = new List<byte> { 1, 2, 3, 10 };
        public byte PinKeySlot = 1, DataKeySlot = 2;
        /// <summary>Ethernet, Wi-Fi and BLE MAC addresses.</summary>
        public byte[][] Macs = { Hex.Bytes("02AB00000001"), Hex.Bytes("02AB00000002"), Hex.Bytes("02AB00000003") };
        public string BtName = "KB Reader", BtPassword = "0000";
        public bool BtEnabled = true;
        /// <summary>Address, subnet, gateway and DNS: set (static) and given by DHCP.</summary>
        public bool NetStatic;
        public string[] NetStaticConfig = { "", "", "", "" }, NetDhcpConfig = { "192.168.0.50", "255.255.255.0", "192.168.0.1", "192.168.0.1" };
        /// <summary>Wi-Fi ssid, password, address, subnet, gateway (null: none set) and its mode.</summary>
        public string[] Wifi;
        public byte WifiMode, WirelessMode = 1;
        /// <summary>Masking pre, post, ascii, hex, exp (0 = masked); null until set.</summary>
        public byte[] Masking;
        public byte TrackFormat = 1;
        public byte[] WhiteList = new byte[0];
        private List<byte> whiteListPending;
        /// <summary>The parameters of the last LED, beeper, encryption, baud and swipe-and-done sets.</summary>
        public byte[] Led = { 0, 0 }, Beeper = { 0, 0 }, Encryption = { 1 }, BaudCode = { 0x10, 0 }, SwipeAndDone = { 1, 1, 0 };

        private void register_kbconfig()
        {
            Dictionary<byte, Func<byte[], byte[]>> ops = new Dictionary<byte, Func<byte[], byte[]>>
            {
                { 0x05, p => Encoding.ASCII.GetBytes(Model) },
                // 010 reads a serial of at most six characters: the last six are given.
                { 0x04, p => r4(0x04, Encoding.ASCII.GetBytes(SerialNumber.Substring(Math.Max(0, SerialNumber.Length - 6)))) },
                { 0x20, p => KeySlots.Contains(p[0]) ? r1(0, new byte[0], () => PinKeySlot = p[0]) : r1Refused },
                { 0x21, p => r1(PinKeySlot, new byte[0]) },
                { 0x22, p => KeySlots.Contains(p[0]) ? r1(0, new byte[0], () => DataKeySlot = p[0]) : r1Refused },
                { 0x23, p => r1(DataKeySlot, new byte[0]) },
                { 0x24, p => r1(0, KeySlots.ToArray()) },
                { 0x25, p => p[0] > 3 ? r1(0, new[] { p[0], p[0] == 4 ? PinKeySlot : DataKeySlot })
                    : KeySlots.Contains(p[1]) ? r1(0, new[] { p[0], p[1] }.Concat(KSN).ToArray()) : r1Refused },
                { 0x30, p => p.Length == 6 ? r1(0, new byte[0], () => Macs[0] = p) : r1Refused },
                { 0x31, p => p[1] >= 1 && p[1] <= 3 ? r1(0, Macs[p[1] - 1]) : r1Refused },
                { 0x32, setBluetooth },
                { 0x33, p => setNetwork(Encoding.ASCII.GetString(p).Split(';')) },
                { 0x34, p => r1(0, new byte[] { 0, (byte)(NetStatic ? 1 : 0), 0 }.Concat(Encoding.ASCII.GetBytes(string.Join(";", NetStatic ? NetStaticConfig : NetDhcpConfig))).ToArray()) },
                { 0x35, p => setWifi(Encoding.ASCII.GetString(p).Split(';')) },
                { 0x36, p => r1(0, Wifi == null ? new byte[0] : new[] { WifiMode }.Concat(Wifi.SelectMany(s => Encoding.ASCII.GetBytes(s + "\0"))).ToArray()) },
                { 0x37, p => byte.TryParse(Encoding.ASCII.GetString(p, 1, p.Length - 1), out byte mode) ? r1(0, new byte[0], () => WirelessMode = mode) : r1Refused },
                { 0x38, p => r1(0, new[] { WirelessMode }) },
                { 0x12, p => { Masking = p.Skip(4).ToArray(); return r2(new byte[0]); } },
                { 0x13, p => r2(Masking == null ? new byte[0] : new byte[] { 0xCF, 5 }.Concat(Masking).ToArray()) },
                { 0x15, p => { TrackFormat = p[p.Length - 1]; return r2(new byte[0]); } },
                { 0x16, p => r2(new byte[] { 0xDF, 0x15, 1, TrackFormat }) },
                { 0x40, p => setClock(fromBcd(p[2]) * 100 + fromBcd(p[3]), fromBcd(p[4]), fromBcd(p[5]), Clock.Hour, Clock.Minute, Clock.Second) },
                { 0x41, p => new byte[] { 0, 0, 0, 0, toBcd(Clock.Year / 100), toBcd(Clock.Year % 100), toBcd(Clock.Month), toBcd(Clock.Day) } },
                { 0x42, p => setClock(Clock.Year, Clock.Month, Clock.Day, fromBcd(p[2]), fromBcd(p[3]), fromBcd(p[4])) },
                { 0x43, p => new byte[] { 0, 0, 0, 0, toBcd(Clock.Hour), toBcd(Clock.Minute), toBcd(Clock.Second) } },
                { 0x50, p => { Led = p; return r4(0x50, new byte[0]); } },
                { 0x51, p => r4(0x51, new byte[] { 0 }.Concat(Led).ToArray()) },
                { 0x52, p => { Beeper = p; return r4(0x52, new byte[0]); } },
                { 0x53, p => r4(0x53, new byte[] { 0 }.Concat(Beeper).ToArray()) },
                { 0x54, p => { Encryption = p; return r4(0x54, new byte[0]); } },
                { 0x55, p => r4(0x55, new byte[] { 0, Encryption[0], 0 }) },
                { 0x56, p => p[0] < 9 || p[0] > 17 ? new byte[] { 0, 0, Refused } : r4(0x56, new byte[0], () => BaudCode = p) },
                { 0x57, p => r4(0x57, new byte[] { 0 }.Concat(BaudCode).ToArray()) },
                { 0x58, p => { SwipeAndDone = p; return r4(0x58, new byte[0]); } },
                { 0x59, p => r4(0x59, new byte[] { 0, 0 }.Concat(SwipeAndDone).ToArray()) },
            };
            on("00", cmd => KB && cmd.Length > 4 && cmd[2] == 0 && ops.ContainsKey(cmd[3]) ? ops[cmd[3]](cmd.Skip(4).ToArray()) : unknownCommand(cmd));
            // White list: begin, data, commit, read.
            on("50322018", cmd => onlyKB(cmd, () => { whiteListPending = new List<byte>(); return r2(new byte[0]); }));
            on("50321018", cmd => onlyKB(cmd, () => whiteListPending == null || cmd.Length <= 6 ? r2Refused : r2(new byte[0], () => whiteListPending.AddRange(cmd.Skip(6)))));
            on("50323018", cmd => onlyKB(cmd, () => whiteListPending == null ? r2Refused : r2(new byte[0], () => { WhiteList = whiteListPending.ToArray(); whiteListPending = null; })));
            on("50324018", cmd => onlyKB(cmd, () =>
            {
                byte[] payload = new byte[] { 0, 0, (byte)(WhiteList.Length >> 8), (byte)WhiteList.Length }.Concat(WhiteList).ToArray();
                byte[] len = payload.Length < 256 ? new byte[] { 1, (byte)payload.Length } : new byte[] { 2, (byte)(payload.Length >> 8), (byte)payload.Length };
                return new byte[] { 0, 0, 0x11, 0x00, 0x01 }.Concat(len).Concat(payload).ToArray();
            }));
        }

        private byte[] onlyKB(byte[] cmd, Func<byte[]> answer)
        {
            return KB ? answer() : unknownCommand(cmd);
        }

        /// <summary>Bluetooth: {00} disables it; else name, 00, the old and the new 4-digit password.</summary>
        private byte[] setBluetooth(byte[] p)
        {
            if (p.Length == 1 && p[0] == 0)
                return r1(0, new byte[0], () => BtEnabled = false);
            int end = Array.IndexOf(p, (byte)0);
            if (end < 0 || p.Length != end + 9 || Encoding.ASCII.GetString(p, end + 1, 4) != BtPassword)
                return r1Refused;
            BtName = Encoding.ASCII.GetString(p, 0, end);
            BtPassword = Encoding.ASCII.GetString(p, end + 5, 4);
            BtEnabled = true;
            return r1(0, new byte[0]);
        }

        /// <summary>Network: "01;address;subnet;gateway;dns;" is a static setting, anything else DHCP.</summary>
        private byte[] setNetwork(string[] f)
        {
            NetStatic = f[0] == "01" && f.Length >= 5;
            if (NetStatic)
                NetStaticConfig = f.Skip(1).Take(4).ToArray();
            return r1(0, new byte[0]);
        }

        /// <summary>Wi-Fi: "mode;ssid;password;address;subnet;gateway;" with a numeric mode.</summary>
        private byte[] setWifi(string[] f)
        {
            if (f.Length < 6 || !byte.TryParse(f[0], out byte mode))
                return r1Refused;
            WifiMode = mode;
            Wifi = f.Skip(1).Take(5).ToArray();
            return r1(0, new byte[0]);
        }

        private byte[] setClock(int year, int month, int day, int hour, int minute, int second)
        {
            try
            {
                DateTime now = DateTime.Now;
                ClockOffset = new DateTime(year, month, day, hour, minute, second) - now;
                return new byte[] { 0, 0, 0, 0 };
            }
            catch (ArgumentException)
            {
                return r2Refused;
            }
        }

        private static byte toBcd(int v) { return (byte)((v / 10 << 4) | (v % 10)); }
        private static int fromBcd(byte b) { return (b >> 4) * 10 + (b & 0x0F); }

        /// <summary>Settings reply: 00, status 00, 00, error 00 00, a value byte, a two-byte length, data.</summary>
        private static byte[] r1(byte value, byte[] data, Action store = null)
        {
            store?.Invoke();
            return new byte[] { 0, 0, 0, 0, 0, value, (byte)(data.Length >> 8), (byte)data.Length }.Concat(data).ToArray();
        }
        private static readonly byte[] r1Refused = { 0, 1, 0, 0, Refused };

        /// <summary>TLV reply (masking, track format, white list): status 00, 00, error 00 00, a two-byte length, TLV.</summary>
        private static byte[] r2(byte[] data, Action store = null)
        {
            store?.Invoke();
            return new byte[] { 0, 0, 0, 0, (byte)(data.Length >> 8), (byte)data.Length }.Concat(data).ToArray();
        }
        private static readonly byte[] r2Refused = { 1, 0, 0, Refused };

        /// <summary>Control reply (serial, LED, beeper, encryption, baud, swipe): 02, 00, the op, a length, data.</summary>
        private static byte[] r4(byte op, byte[] data, Action store = null)
        {
            store?.Invoke();
            return new byte[] { 2, 0, op, (byte)data.Length }.Concat(data).ToArray();
        }
    }
}
