// STAND-IN: not the reader's firmware. Device functions of the HID part (Augusta_device): the
// clock, ping, LEDs and indicators, the log and a small file tree.
// Reply layouts: date and LED: byte 0 is 0 on success; an error frame is 8 bytes, byte 1 0x54,
// the code in bytes 5-6. Ping and indicator: the status in byte 5 (error: code byte 4). Log and
// file commands: the command's three bytes, 00 00, code, status, code extension, data length (2,
// high first), data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ReaderStandIn
{
    public partial class Reader
    {
        public const int DeviceBadTime = 0x0201, DeviceNoLED = 0x0202;
        public const byte FileError = 0x0F, FileNotFound = 1, FileExists = 2, DirectoryNotEmpty = 3, NoSDCard = 4;

        /// <summary>The reader's clock less this machine's time; the date command sets it.</summary>
        public TimeSpan ClockOffset;
        public DateTime Clock { get { return DateTime.Now + ClockOffset; } }
        /// <summary>LED index to its control byte and, for blinking, the on and off intervals (ms).</summary>
        public readonly Dictionary<int, int[]> LEDs = new Dictionary<int, int[]>();
        public readonly Dictionary<int, bool> Indicators = new Dictionary<int, bool>();
        public readonly List<string> Log = new List<string>();
        public bool LogEnabled = true, ExtendedErrors;
        /// <summary>The file tree: paths without a leading '/', directories ending in '/'.</summary>
        public readonly SortedSet<string> FileTree = new SortedSet<string> { "data/", "data/terminal.cfg", "readme.txt" };

        private void register_deviceHID()
        {
            // The date command is text: "1000501003000200010", STX, "01000" and MMddyyHHmmss, FS;
            // the SRED form "1000501443000200010", STX and MMddyyHHmmss.
            on(Hex.Text(Encoding.ASCII.GetBytes("1000501003")), setClock);
            on(Hex.Text(Encoding.ASCII.GetBytes("1000501443")), setClock);
            on("0100", cmd =>
            {
                if (cmd.Length < 4 || cmd[2] > 2)
                    return textError(DeviceNoLED);
                LEDs[cmd[2]] = cmd.Length >= 8 ? new[] { (int)cmd[3], cmd[4] << 8 | cmd[5], cmd[6] << 8 | cmd[7] } : new[] { (int)cmd[3] };
                return textError(0);
            });
            on("0101", cmd => new byte[] { 0x01, 0x01, 0x00, 0x00, 0x00, 0x00 });
            on("0102", cmd =>
            {
                if (cmd.Length < 4 || cmd[2] > 3)
                    return new byte[] { 0x01, 0x02, 0x00, 0x00, 0x08, 0x01 };
                Indicators[cmd[2]] = cmd[3] == 1;
                return new byte[] { 0x01, 0x02, 0x00, 0x00, 0x00, 0x00 };
            });
            on("015014", cmd => { Log.Clear(); return fileReply(cmd, 0); });
            on("015015", cmd => { ExtendedErrors = false; return fileReply(cmd, 0); });
            on("015016", cmd => { ExtendedErrors = true; return fileReply(cmd, 0); });
            // Log read: the status reply, then the entries from the one asked for, as lines of text.
            on("017931", cmd =>
            {
                send((byte)'R', fileReply(cmd, 0));
                return Encoding.ASCII.GetBytes(string.Join("\n", Log.Skip(cmd.Length >= 5 ? cmd[3] << 8 | cmd[4] : 0)));
            });
            on("017932", cmd => { LogEnabled = false; return fileReply(cmd, 0); });
            on("017933", cmd => { LogEnabled = true; return fileReply(cmd, 0); });
            on("017A01", cmd => fileReply(cmd, FileTree.Remove(fileName(cmd, 3)) ? 0 : FileNotFound));
            on("017A02", cmd =>
            {
                string dir = fileName(cmd, 3) + "/";
                if (!FileTree.Contains(dir))
                    return fileReply(cmd, FileNotFound);
                if (FileTree.Any(p => p != dir && p.StartsWith(dir)))
                    return fileReply(cmd, DirectoryNotEmpty);
                FileTree.Remove(dir);
                addLog("directory deleted: " + dir);
                return fileReply(cmd, 0);
            });
            on("017A03", cmd =>
            {
                string dir = fileName(cmd, 5);
                dir = dir.Length == 0 ? "" : dir + "/";
                if (cmd.Length < 5 || cmd[4] == 1)
                    return fileReply(cmd, NoSDCard);
                if (dir.Length > 0 && !FileTree.Contains(dir))
                    return fileReply(cmd, FileNotFound);
                IEnumerable<string> list = FileTree.Where(p => p != dir && p.StartsWith(dir)).Select(p => p.Substring(dir.Length));
                if (cmd[3] != 1)
                    list = list.Where(p => p.IndexOf('/') < 0 || p.IndexOf('/') == p.Length - 1);
                return fileReply(cmd, 0, Encoding.ASCII.GetBytes(string.Join("\n", list)));
            });
            on("017A04", cmd =>
            {
                string dir = fileName(cmd, 3);
                int slash = dir.LastIndexOf('/');
                if (FileTree.Contains(dir + "/") || FileTree.Contains(dir))
                    return fileReply(cmd, FileExists);
                if (dir.Length == 0 || (slash > 0 && !FileTree.Contains(dir.Substring(0, slash + 1))))
                    return fileReply(cmd, FileNotFound);
                FileTree.Add(dir + "/");
                addLog("directory created: " + dir + "/");
                return fileReply(cmd, 0);
            });
            CardInserted += () => addLog("card inserted");
            CardRemoved += () => addLog("card removed");
        }

        private void addLog(string entry)
        {
            if (LogEnabled)
                Log.Add(entry);
        }

        private byte[] setClock(byte[] cmd)
        {
            string text = Encoding.ASCII.GetString(cmd).TrimEnd('\x1C');
            DateTime time;
            if (text.Length < 12 || !DateTime.TryParseExact(text.Substring(text.Length - 12), "MMddyyHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                return textError(DeviceBadTime);
            ClockOffset = time - DateTime.Now;
            addLog("clock set: " + time.ToString("yyyy-MM-dd HH:mm:ss"));
            return textError(0);
        }

        /// <summary>The date and LED reply: success, or the 8-byte error frame with code.</summary>
        private static byte[] textError(int code)
        {
            return new byte[] { (byte)(code == 0 ? 0 : 1), 0x54, 0x00, 0x00, 0x00, (byte)(code >> 8), (byte)code, 0x00 };
        }

        /// <summary>A log or file reply: status 0 with data, or a file error (code 0x0F, the status as extension).</summary>
        private static byte[] fileReply(byte[] cmd, int status, byte[] data = null)
        {
            data = data ?? new byte[0];
            return new byte[] { cmd[0], cmd[1], cmd[2], 0x00, 0x00, (byte)(status == 0 ? 0 : FileError), (byte)status, (byte)status, (byte)(data.Length >> 8), (byte)data.Length }.Concat(data).ToArray();
        }

        /// <summary>The zero-ended ASCII name from offset, without leading or trailing '/'.</summary>
        private static string fileName(byte[] cmd, int offset)
        {
            return Encoding.ASCII.GetString(cmd.Skip(offset).TakeWhile(b => b != 0).ToArray()).Trim('/');
        }
    }
}
