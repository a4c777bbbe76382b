// STAND-IN: not the reader's firmware. The stripe reader in KB mode (006): its mode, swipe start
// and cancel, track setting, stored swipe, settings and white list (23 23 40 00 / 23 32 40 00).
using System;
using System.Collections.Generic;
using System.Linq;

namespace ReaderStandIn
{
    public partial class Reader
    {
        /// <summary>Stripe mode as the status reply gives it: 1 off, 2 real time, 3 buffered.</summary>
        public byte KbMsrMode = 2;
        /// <summary>The track setting, or null before one is set.</summary>
        public byte? KbMsrTrack;
        /// <summary>Stripe settings by id (one byte or more each).</summary>
        public readonly Dictionary<byte, byte[]> KbMsrSettings = new Dictionary<byte, byte[]>();
        public byte[] KbMsrWhiteList = new byte[0];

        private void register_kbmsr()
        {
            // Status: the mode at byte 8.
            on("23234000 02010C01", cmd => new byte[] { 0x23, 0x23, 0x40, 0x00, 0x02, 0x00, 0x0C, 0x01, KbMsrMode, 0x00 });
            // Mode: 8 bytes with the mode itself at byte 7, or 12 bytes with 00 buffered, 01 real time, 02 off at byte 9.
            on("23234000 03140A", cmd =>
            {
                KbMsrMode = cmd.Length == 8 ? cmd[7] : new byte[] { 3, 2, 1 }[Math.Min((int)cmd[9], 2)];
                SwipeBuffered = KbMsrMode == 3 || KbMsrMode == 5 || KbMsrMode == 10;
                return kbOk(cmd);
            });
            // USB interface (byte 9: 01 keyboard, 02 the other); the host reconnects to see the new mode.
            on("23234000 03150A", cmd => { KB = cmd[9] == 0x01; return kbOk(cmd); });
            // Start swipe: the next swipe goes to the host. Cancel: it does not.
            on("23234000 0D4D0A00050114", cmd => { SwipeArmed = true; SwipeBuffered = false; return kbOk(cmd); });
            on("23234000 084D0D00050115", cmd => { SwipeArmed = false; return kbOk(cmd); });
            // Track setting: set (03 16 0A <val>, 0-7) and get (02 01 0D 01); the value is at byte 9, 03 at byte 10.
            on("23234000 03160A", cmd =>
            {
                if (cmd[7] > 7)
                    return new byte[] { 0x23, 0x23, 0x40, 0x00, 0x05, 0x01, 0x00, 0x00, 0x01, 0x01, 0x06, 0x00, 0x00 };
                KbMsrTrack = cmd[7];
                return trackReply();
            });
            on("23234000 02010D01", cmd => KbMsrTrack == null ? new byte[] { 0x23, 0x23, 0x40, 0x00, 0x02, 0x00, 0x0D, 0x01, 0x00, 0x00, 0x00 } : trackReply());
            // Stored swipe: flush and clear drop it, 02 01 0E 01 reads it (the status head, then the
            // card frame; error 0C01 when there is none).
            on("23234000 03170A", cmd => { StoredSwipe = null; return kbOk(cmd); });
            on("23234000 03180A", cmd => { StoredSwipe = null; return kbOk(cmd); });
            on("23234000 02010E01", cmd => StoredSwipe == null ? kbError(cmd, 0x0C01) : new byte[] { 0x23, 0x23, 0x40, 0x00, 0x02, 0x00, 0x0E, 0x01 }.Concat(StoredSwipe).ToArray());
            // Settings: get (05 5C 00 01 <id>), set (06 5C 01 02 <id> <value> or <id> <n+1> <n> <data>).
            on("23324000 055C0001", cmd =>
            {
                if (cmd[8] == 0x00)
                    return new byte[] { 0x23, 0x32, 0x40, 0x00, 0x05, 0x00, 0x00, 0x01, (byte)(KbMsrWhiteList.Length >> 8), (byte)KbMsrWhiteList.Length }.Concat(KbMsrWhiteList).ToArray();
                byte[] value;
                if (!KbMsrSettings.TryGetValue(cmd[8], out value))
                    value = new byte[0];
                byte n = (byte)value.Length;
                return new byte[] { 0x23, 0x32, 0x40, 0x00, 0x05, 0x00, 0x00, 0x01, cmd[8], n > 0 ? value[0] : (byte)0, (byte)(n + 1), n, n }.Concat(value).ToArray();
            });
            on("23324000 065C0102", cmd =>
            {
                KbMsrSettings[cmd[8]] = cmd.Length == 10 ? new[] { cmd[9] } : cmd.Skip(11).Take(cmd[10]).ToArray();
                return kbOk(cmd);
            });
            // White list: 23 32 40 00, its length (2), the list, then a trailer that is not kept.
            on("23324000", cmd =>
            {
                KbMsrWhiteList = cmd.Skip(6).Take((cmd[4] << 8) | cmd[5]).ToArray();
                return kbOk(cmd);
            });
        }

        /// <summary>006's status reply: 10 bytes, 00 at byte 5.</summary>
        private static byte[] kbOk(byte[] cmd)
        {
            return new byte[] { cmd[0], cmd[1], 0x40, 0x00, 0x02, 0x00, cmd[5], 0x00, 0x00, 0x00 };
        }

        /// <summary>006's error reply: 11 bytes, 01 at byte 5, 00 at byte 7, the code in bytes 8-9.</summary>
        private static byte[] kbError(byte[] cmd, int code)
        {
            return new byte[] { cmd[0], cmd[1], 0x40, 0x00, 0x03, 0x01, cmd[5], 0x00, (byte)(code >> 8), (byte)code, 0x00 };
        }

        private byte[] trackReply()
        {
            return new byte[] { 0x23, 0x23, 0x40, 0x00, 0x06, 0x00, 0x0D, 0x01, 0x01, KbMsrTrack.Value, 0x03, 0x00, 0x00, 0x00 };
        }
    }
}
