// STAND-IN: not the reader's firmware. The card a person would present: a chip card in the slot
// (typed "insert" / "remove") and a stripe card swiped (typed "swipe").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ReaderStandIn
{
    public partial class Reader
    {
        public const string DefaultTrack1 = "%B4111111111111111^TEST/CARD^30121010000000000000?";
        public const string DefaultTrack2 = ";4111111111111111=30121010000000000000?";
        public const string DefaultTrack3 = "";
        public string SerialNumber = "AUG0000001";
        public byte[] KSN = Hex.Bytes("FFFF9876543210E00001");

        /// <summary>A chip card is in the slot.</summary>
        public bool CardSeated;
        /// <summary>The chip card in the slot is powered.</summary>
        public bool CardPowered;
        /// <summary>Called after a typed insert (after the slot state has changed).</summary>
        public event Action CardInserted;
        /// <summary>Called after a typed remove.</summary>
        public event Action CardRemoved;

        /// <summary>A swipe was started: the next swipe is sent to the host as an event.</summary>
        public bool SwipeArmed;
        /// <summary>Buffered mode: a swipe is kept for the host to read instead of being sent.</summary>
        public bool SwipeBuffered;
        /// <summary>The last swipe kept in buffered mode (a card frame), or null.</summary>
        public byte[] StoredSwipe;

        private void register_card()
        {
            onConsole("insert", args => { CardSeated = true; CardPowered = false; CardInserted?.Invoke(); return "card inserted"; });
            onConsole("remove", args => { CardSeated = false; CardPowered = false; CardRemoved?.Invoke(); return "card removed"; });
            onConsole("swipe", args => Swipe(args));
        }

        /// <summary>
        /// Swipes a card: "swipe" alone is the default test card, "swipe T1 [T2 [T3]]" gives the
        /// tracks ("-" for an empty one), "swipe bad" a frame that cannot be decoded.
        /// </summary>
        public string Swipe(params string[] tracks)
        {
            byte[] frame;
            if (tracks.Length == 1 && tracks[0] == "bad")
                frame = new byte[] { 0x02, 0x00, 0x09, 0x01, 0x03 };
            else
            {
                string[] t = { DefaultTrack1, DefaultTrack2, DefaultTrack3 };
                if (tracks.Length > 0)
                    t = new[] { "", "", "" };
                for (int i = 0; i < tracks.Length && i < 3; i++)
                    t[i] = tracks[i] == "-" ? "" : tracks[i];
                frame = CardFrame(t[0], t[1], t[2]);
            }
            if (SwipeArmed && !SwipeBuffered)
            {
                SwipeArmed = false;
                sendEvent(0x01, frame);
                return "card data sent";
            }
            if (SwipeBuffered)
            {
                StoredSwipe = frame;
                return "card data kept";
            }
            return "no swipe was started";
        }

        /// <summary>
        /// A card frame in the layout that Common.parserEnhancedEncryptionMSRFormat reads: 02,
        /// body length (2), body, 03. The body has the three track lengths, the flags (encrypted
        /// tracks, hashes and KSN present: 0x1B plus the tracks), the masked tracks, each present
        /// track encrypted (its length, then the data: here each byte XOR 0x5A), three 20-byte
        /// hashes (SHA-1 of each track), the KSN and the serial number.
        /// </summary>
        public byte[] CardFrame(string t1, string t2, string t3)
        {
            string[] tracks = { t1, t2, t3 };
            List<byte> body = new List<byte>();
            byte flags = 0x18;
            for (int i = 0; i < 3; i++)
            {
                body.Add((byte)tracks[i].Length);
                if (tracks[i].Length > 0)
                    flags |= (byte)(1 << i);
            }
            body.Add(flags);
            foreach (string t in tracks)
                body.AddRange(Encoding.ASCII.GetBytes(mask(t)));
            foreach (string t in tracks.Where(x => x.Length > 0))
            {
                byte[] enc = Encoding.ASCII.GetBytes(t).Select(b => (byte)(b ^ 0x5A)).ToArray();
                body.Add((byte)enc.Length);
                body.AddRange(enc);
            }
            using (var sha = System.Security.Cryptography.SHA1.Create())
                foreach (string t in tracks)
                    body.AddRange(sha.ComputeHash(Encoding.ASCII.GetBytes(t)));
            body.AddRange(KSN);
            body.AddRange(Encoding.ASCII.GetBytes(SerialNumber.PadRight(10).Substring(0, 10)));
            List<byte> frame = new List<byte> { 0x02, (byte)(body.Count >> 8), (byte)body.Count };
            frame.AddRange(body);
            frame.Add(0x03);
            return frame.ToArray();
        }

        /// <summary>The track with the digits of its card number between the first 6 and the last 4 masked by '*'.</summary>
        private static string mask(string track)
        {
            StringBuilder sb = new StringBuilder(track);
            int start = -1, end = -1;
            for (int i = 0; i < track.Length; i++)
            {
                if (char.IsDigit(track[i]))
                {
                    if (start < 0)
                        start = i;
                    end = i;
                }
                else if (start >= 0)
                    break;
            }
            for (int i = start + 6; start >= 0 && i <= end - 4; i++)
                sb[i] = '*';
            return sb.ToString();
        }
    }
}
