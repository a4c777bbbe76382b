using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace IDTechSDK
{
    /// <summary>Conversions and frame helpers that the parts share.</summary>
    public static class Common
    {
        /// <summary>Reply length of the HID swipe start: the one status byte.</summary>
        public const int MSR_START_RESPONDLEN = 1;

        /// <summary>
        /// Reads hex text into bytes. "0x" prefixes and 'W' are skipped; spaces, ':' and '-' close a
        /// pending nibble into a byte, and so does the end of the text. Text that holds
        /// &lt;STX&gt;-style tokens is a text command: each token becomes its control byte and
        /// every other character its ASCII byte.
        /// </summary>
        public static byte[] getByteArray(string hex)
        {
            if (hex == null)
                return new byte[0];
            if (hex.Contains("<"))
            {
                string text = hex.Replace("<STX>", "\x02").Replace("<ETX>", "\x03").Replace("<FS>", "\x1C");
                return Encoding.ASCII.GetBytes(text);
            }
            List<byte> result = new List<byte>();
            int pending = -1;
            string s = hex.Replace("0x", "").Replace("0X", "");
            foreach (char c in s)
            {
                int v = Uri.IsHexDigit(c) ? Convert.ToInt32(c.ToString(), 16) : -1;
                if (v >= 0)
                {
                    if (pending < 0)
                        pending = v;
                    else
                    {
                        result.Add((byte)((pending << 4) | v));
                        pending = -1;
                    }
                }
                else if ((c == ':' || c == '-' || c == ' ') && pending >= 0)
                {
                    result.Add((byte)pending);
                    pending = -1;
                }
            }
            if (pending >= 0)
                result.Add((byte)pending);
            return result.ToArray();
        }

        /// <summary>Upper-case hex, two digits a byte, no separators; "" for null.</summary>
        public static string getHexStringFromBytes(byte[] data)
        {
            if (data == null)
                return "";
            StringBuilder sb = new StringBuilder(data.Length * 2);
            foreach (byte b in data)
                sb.Append(b.ToString("X2"));
            return sb.ToString();
        }

        public static void pause(int ms)
        {
            if (ms > 0)
                Thread.Sleep(ms);
        }

        /// <summary>The reader's two-byte error (code and its extension) as a RETURN_CODE.</summary>
        public static RETURN_CODE getIDGError(byte code, byte ext)
        {
            return (RETURN_CODE)((code << 8) | ext);
        }

        public static int BcdToDec(byte bcd)
        {
            return (bcd >> 4) * 10 + (bcd & 0x0F);
        }

        /// <summary>A data length as four hex digits (big-endian).</summary>
        public static string getDataLength(int len)
        {
            return len.ToString("X4");
        }

        /// <summary>A transaction timeout in seconds as a TLV item, tag DFEE3C with two bytes.</summary>
        public static string getTimeout(int timeout)
        {
            return "DFEE3C02" + (timeout & 0xFFFF).ToString("X4");
        }

        /// <summary>A P2 frame: 'P2', major, minor, two length bytes, data; zeros fill it to 12 bytes, the shortest command.</summary>
        public static byte[] makeP2Command(byte major, byte minor, byte[] data = null)
        {
            if (data == null)
                data = new byte[0];
            byte[] frame = new byte[Math.Max(12, 6 + data.Length)];
            frame[0] = 0x50;
            frame[1] = 0x32;
            frame[2] = major;
            frame[3] = minor;
            frame[4] = (byte)(data.Length >> 8);
            frame[5] = (byte)data.Length;
            Array.Copy(data, 0, frame, 6, data.Length);
            return frame;
        }

        /// <summary>Frames an EMV callback answer: 'CB', two length bytes, the data.</summary>
        public static byte[] makeCommand(byte[] data)
        {
            if (data == null)
                data = new byte[0];
            byte[] frame = new byte[4 + data.Length];
            frame[0] = 0x43;
            frame[1] = 0x42;
            frame[2] = (byte)(data.Length >> 8);
            frame[3] = (byte)data.Length;
            Array.Copy(data, 0, frame, 4, data.Length);
            return frame;
        }

        /// <summary>The "Vxx.yy.zzzz" part of a version text, or the text itself.</summary>
        public static string extractVersionString(string text)
        {
            if (text == null)
                return "";
            int i = text.IndexOf('V');
            while (i >= 0)
            {
                int end = i + 1;
                while (end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '.'))
                    end++;
                if (end - i > 1 && char.IsDigit(text[i + 1]))
                    return text.Substring(i, end - i);
                i = text.IndexOf('V', i + 1);
            }
            return text.Trim();
        }

        /// <summary>True when version v1 is earlier than v2, comparing their dotted parts in order.</summary>
        public static bool version1Earlier2(string v1, string v2)
        {
            string[] a = v1.TrimStart('V', 'v').Split('.');
            string[] b = v2.TrimStart('V', 'v').Split('.');
            for (int i = 0; i < Math.Min(a.Length, b.Length); i++)
            {
                int c = string.CompareOrdinal(a[i].PadLeft(8, '0'), b[i].PadLeft(8, '0'));
                if (c != 0)
                    return c < 0;
            }
            return a.Length < b.Length;
        }

        /// <summary>Reads a BER-TLV stream: each tag (hex) to its value (hex), in stream order.</summary>
        public static Dictionary<string, string> processTLVUnencrypted(byte[] tlv, bool upperCase)
        {
            Dictionary<string, string> tags = new Dictionary<string, string>();
            if (tlv == null)
                return tags;
            int i = 0;
            while (i < tlv.Length)
            {
                int start = i;
                if ((tlv[i] & 0x1F) == 0x1F)
                {
                    i++;
                    while (i < tlv.Length && (tlv[i] & 0x80) != 0)
                        i++;
                }
                i++;
                if (i >= tlv.Length)
                    break;
                string tag = getHexStringFromBytes(sub(tlv, start, i - start));
                int len = tlv[i++];
                if ((len & 0x80) != 0)
                {
                    int n = len & 0x7F;
                    len = 0;
                    for (int k = 0; k < n && i < tlv.Length; k++)
                        len = (len << 8) | tlv[i++];
                }
                if (i + len > tlv.Length)
                    break;
                tags[tag] = getHexStringFromBytes(sub(tlv, i, len));
                i += len;
            }
            return tags;
        }

        /// <summary>Each FFE4 container of the stream as its tags, under the key "FFE4".</summary>
        public static Dictionary<string, Dictionary<string, string>>[] processTLVByFFE4(byte[] tlv)
        {
            List<Dictionary<string, Dictionary<string, string>>> result = new List<Dictionary<string, Dictionary<string, string>>>();
            int i = 0;
            while (tlv != null && i + 4 <= tlv.Length && tlv[i] == 0xFF && tlv[i + 1] == 0xE4)
            {
                int len = tlv[i + 2] == 0x81 ? tlv[i + 3] : tlv[i + 2];
                int start = tlv[i + 2] == 0x81 ? i + 4 : i + 3;
                if (start + len > tlv.Length)
                    break;
                Dictionary<string, Dictionary<string, string>> entry = new Dictionary<string, Dictionary<string, string>>();
                entry["FFE4"] = processTLVUnencrypted(sub(tlv, start, len), true);
                result.Add(entry);
                i = start + len;
            }
            return result.ToArray();
        }

        /// <summary>Writes tags (hex) and values (hex, an odd digit count padded on the left) as TLV, in order.</summary>
        public static byte[] encodeTags(Dictionary<string, string> tags)
        {
            List<byte> result = new List<byte>();
            foreach (KeyValuePair<string, string> kvp in tags)
            {
                string value = kvp.Value.Length % 2 == 1 ? "0" + kvp.Value : kvp.Value;
                byte[] v = getByteArray(value);
                result.AddRange(getByteArray(kvp.Key));
                if (v.Length > 0x7F)
                    result.Add(0x81);
                result.Add((byte)v.Length);
                result.AddRange(v);
            }
            return result.ToArray();
        }

        /// <summary>Fills an EMV result from its TLV: the result code in DFEE25 (two bytes), the tags (a copy) as unencrypted tags.</summary>
        public static void processTLVStream(byte[] tlv, ref IDTTransactionData data, bool isEMV)
        {
            Dictionary<string, string> tags = processTLVUnencrypted(tlv, true);
            data.Event = EVENT_TRANSACTION_DATA_Types.TRANSACTION_DATA_EVENT_EMV_RESULTS;
            data.emv_unencryptedTags = (byte[])tlv.Clone();
            if (tags.ContainsKey("DFEE25"))
            {
                byte[] code = getByteArray(tags["DFEE25"]);
                data.emv_resultCode = (EMV_RESULT_CODE)(code.Length > 1 ? (code[0] << 8) | code[1] : code[0]);
            }
        }

        /// <summary>
        /// Reads a card frame of the stand-in reader's MSR layout into card:
        /// 02, body length (2, big-endian), body, 03. The body is: track lengths t1 t2 t3, flags
        /// (bits 0-2: encrypted track 1-3 follows, bit 3: hashes follow, bit 4: KSN follows,
        /// bit 5: AES, else TDES; bit 6: PIN key variant), the clear tracks, the encrypted tracks
        /// (each with a length byte), three 20-byte hashes, a 10-byte KSN, a 10-character serial
        /// number. Returns false when the frame is malformed.
        /// </summary>
        public static bool parserEnhancedEncryptionMSRFormat(IDTTransactionData card, byte[] frame, bool allowEncrypt)
        {
            if (card == null || frame == null || frame.Length < 8 || frame[0] != 0x02 || frame[frame.Length - 1] != 0x03)
                return false;
            int bodyLen = (frame[1] << 8) | frame[2];
            if (bodyLen != frame.Length - 4 || bodyLen < 4)
                return false;
            try
            {
                int i = 3;
                int[] len = { frame[i++], frame[i++], frame[i++] };
                byte flags = frame[i++];
                card.Event = EVENT_TRANSACTION_DATA_Types.TRANSACTION_DATA_EVENT_MSR_DATA;
                card.msr_rawData = frame;
                card.msr_track1Length = len[0];
                card.msr_track2Length = len[1];
                card.msr_track3Length = len[2];
                card.msr_track1 = Encoding.ASCII.GetString(sub(frame, i, len[0])); i += len[0];
                card.msr_track2 = Encoding.ASCII.GetString(sub(frame, i, len[1])); i += len[1];
                card.msr_track3 = Encoding.ASCII.GetString(sub(frame, i, len[2])); i += len[2];
                byte[][] enc = new byte[3][];
                for (int t = 0; t < 3; t++)
                {
                    if ((flags & (1 << t)) != 0)
                    {
                        int n = frame[i++];
                        enc[t] = sub(frame, i, n);
                        i += n;
                    }
                }
                card.msr_encTrack1 = enc[0];
                card.msr_encTrack2 = enc[1];
                card.msr_encTrack3 = enc[2];
                if ((flags & 0x08) != 0)
                {
                    card.msr_hashTrack1 = sub(frame, i, 20); i += 20;
                    card.msr_hashTrack2 = sub(frame, i, 20); i += 20;
                    card.msr_hashTrack3 = sub(frame, i, 20); i += 20;
                }
                if ((flags & 0x10) != 0)
                {
                    card.msr_KSN = sub(frame, i, 10); i += 10;
                    card.captureEncryptType = (flags & 0x20) != 0 ? CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_AES : CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_TDES;
                    card.msr_keyVariantType = (flags & 0x40) != 0 ? KEY_VARIANT_TYPE.KEY_VARIANT_PIN : KEY_VARIANT_TYPE.KEY_VARIANT_DATA;
                }
                if (i + 10 <= frame.Length - 1)
                {
                    card.device_RSN = Encoding.ASCII.GetString(sub(frame, i, 10)); i += 10;
                }
                return i == frame.Length - 1;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        internal static byte[] sub(byte[] data, int start, int len)
        {
            if (start < 0 || len < 0 || start + len > data.Length)
                throw new ArgumentException("frame too short");
            byte[] r = new byte[len];
            Array.Copy(data, start, r, 0, len);
            return r;
        }
    }
}
