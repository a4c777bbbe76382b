// STAND-IN: not the reader's firmware. The stripe reader in HID mode (007's 80 family): capture
// mode, swipe start and cancel, stored swipe, track choice, settings, white list and the switch
// of USB mode. Replies: status 06 (success) or 15 (fail) first; a fail is 15, code, extension.
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ReaderStandIn
{
    public partial class Reader
    {
        private const byte MsrOk = 0x06, MsrFail = 0x15;

        /// <summary>Capture mode: 0 off, 1 real time, 2 real time with notification, 3 buffered, 4 buffered with notification.</summary>
        public byte MsrMode = 2;
        /// <summary>The track choice (bits for tracks 1-3, 0 any track).</summary>
        public byte MsrTrack;
        /// <summary>Stripe settings by id, each the value bytes that the set sent.</summary>
        public readonly Dictionary<byte, byte[]> MsrSettings = new Dictionary<byte, byte[]>();
        /// <summary>The white list, or null when none was set.</summary>
        public byte[] MsrWhiteList;

        private void register_msr()
        {
            // 80 20 <mode>: sets the capture mode; the reply is 06 when it was that mode, else the mode it was.
            on("8020", cmd =>
            {
                byte was = MsrMode;
                setMsrMode(cmd[2]);
                return new[] { was == MsrMode ? MsrOk : was };
            });
            // 80 21: buffered capture, which also ends a started swipe; 80 1E: buffered with notification; 80 60: off.
            on("8021", cmd => setMsrMode(3));
            on("801E", cmd => setMsrMode(4));
            on("8060", cmd => setMsrMode(0));
            // 80 6C 08 02: starts a swipe, whose card data is sent at once whatever the capture mode.
            on("806C0802", cmd => { SwipeArmed = true; SwipeBuffered = false; return new[] { MsrOk }; });
            // 80 6C 00 03 01: capture status, the mode in byte 1.
            on("806C000301", cmd => new[] { MsrOk, MsrMode });
            // 80 68 flush, 80 6E clear: the kept swipe is dropped. 80 6D: the kept swipe (a card frame).
            on("8068", cmd => { StoredSwipe = null; return new[] { MsrOk }; });
            on("806E", cmd => { StoredSwipe = null; return new[] { MsrOk }; });
            on("806D", cmd => StoredSwipe ?? new byte[] { MsrFail, 0x0B, 0x01 });
            // 80 79 <track>: sets the track choice (0-7; else error 08 01); 80 7A: reads it from byte 4.
            on("8079", cmd =>
            {
                if (cmd[2] > 7)
                    return new byte[] { MsrFail, 0x08, 0x00, 0x01 };
                MsrTrack = cmd[2];
                return new byte[] { MsrOk, 0, 0, 0 };
            });
            on("807A", cmd => new byte[] { MsrOk, 0, 0, 0, MsrTrack });
            // 80 77 <id> <n> <value n bytes>: stores a setting; 80 78 <id>: 06, n, the value, 03 (error 0C 01 when never set).
            on("8077", cmd => { MsrSettings[cmd[2]] = cmd.Skip(4).Take(cmd[3]).ToArray(); return new[] { MsrOk }; });
            on("8078", cmd =>
            {
                byte[] v;
                if (!MsrSettings.TryGetValue(cmd[2], out v))
                    return new byte[] { MsrFail, 0x0C, 0x01 };
                return new[] { MsrOk, (byte)v.Length }.Concat(v).Concat(new byte[] { 0x03 }).ToArray();
            });
            // 80 66 <length (2)> <list> <MAC (8)>: stores the list; 80 67: 06, 00, length (2), status 00, the list.
            on("8066", cmd => { MsrWhiteList = cmd.Skip(4).Take((cmd[2] << 8) | cmd[3]).ToArray(); return new[] { MsrOk }; });
            on("8067", cmd =>
            {
                byte[] list = MsrWhiteList ?? new byte[0];
                return new byte[] { MsrOk, 0, (byte)(list.Length >> 8), (byte)list.Length, 0 }.Concat(list).ToArray();
            });
            // 80 EB 02 / 01: the reader restarts in KB / HID mode, dropping the connection after its reply.
            on("80EB", cmd =>
            {
                KB = cmd[2] == 0x02;
                new Thread(() => { Thread.Sleep(50); Disconnect(); }) { IsBackground = true }.Start();
                return new[] { MsrOk };
            });
        }

        private byte[] setMsrMode(byte mode)
        {
            MsrMode = mode;
            SwipeBuffered = mode >= 3;
            SwipeArmed = false;
            return new[] { MsrOk };
        }
    }
}
