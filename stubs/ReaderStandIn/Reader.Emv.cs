// STAND-IN: not the reader's firmware. EMV: the stored configuration (terminal data, AIDs with
// their TLV, CAPKs, CRL entries, exceptions, terminal ID, major configuration), the transaction
// log, and the transaction flow.
//
// Reply layouts (as 003 parses them; bytes 0-2 echo the command, the rest of the head is 00):
//   set/remove: 7 bytes, [6] = 00; a refusal is 7 bytes with [6] = 01.
//   gets: [6] = 00 and the data at the offset that 003 reads (see each handler).
//   "IDG" calls: 21 bytes of head ([20] = 00) and the data from [21]; an error has [20] = 01,
//   [11] = error code, [17] = its extension.
// EMV frames (event kind 02), byte 0 the frame type (decoded by IDTechSDK/IDTech_parse.cs):
//   01 LCD display request: mode, lines (ASCII, each ended by 00)
//   02 card action request: CARD_ACTION flags (01 insert)
//   03 result: code (2, 0004 go online, 0002 approved, 0003 declined), flags (04 ICC present),
//      four blocks of length (2) + TLV: unencrypted, masked, encrypted tags, clearing record;
//      then the serial number
//   04 failed: the reader's error code (2)
//   05 timeout: no card, or no host answer, within the transaction's timeout
//   06 cancelled: the menu was answered with no selection (0)
// Flow: start (DFEE2201 with 9F02; without it and with no transaction, activate) waits for a card
// (typed insert, or one already seated), sends the LCD menu of the stored AIDs, takes the host's
// answer (CB frame), sends go online with tags from the amount, the terminal data and the AID,
// and after complete (010D2201) the final result: approved when the host's response code (tag
// 0A) is 30 30 and no communication error, declined otherwise. DFEE2201 during a transaction
// that has the card is authenticate (its tags join the transaction's). DFEE2F00 cancels.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace ReaderStandIn
{
    public partial class Reader
    {
        public const int ErrCardRemoved = 0x0F01, ErrNoApplication = 0x0F02, ErrNoTransaction = 0x0F03, ErrNotFound = 0x0501;
        public string KernelVersion = "EMV L2 Kernel V4.3.0";
        public string TerminalID = "00000000";
        public int MajorConfiguration = 2;
        public byte[] TerminalData;
        public readonly List<KeyValuePair<byte[], byte[]>> Aids = new List<KeyValuePair<byte[], byte[]>>();
        public readonly List<byte[]> Capks = new List<byte[]>();
        public readonly List<byte[]> Crl = new List<byte[]>();
        public readonly List<byte[]> Exceptions = new List<byte[]>();
        /// <summary>The unencrypted tags of each finished transaction, and its amount (9F02).</summary>
        public readonly List<byte[]> TransactionLog = new List<byte[]>();
        public readonly List<byte[]> AmountLog = new List<byte[]>();
        private int logRead, atc;
        private byte[] lastResult;
        private int lastResultCode = -1;

        private class Txn
        {
            public List<KeyValuePair<string, byte[]>> Tags;
            public int TimeoutMs;
            public bool CardIn, Cancelled, Removed, Online;
            public int Selection = -1;
            public byte[] Completion;
        }
        private Txn txn;

        private void register_emv()
        {
            CardInserted += () => signal(t => t.CardIn = true);
            CardRemoved += () => signal(t => t.Removed = t.CardIn);

            on("DF918400", c => reply(c, 17, new[] { (byte)TerminalID.Length }.Concat(Encoding.UTF8.GetBytes(TerminalID)).ToArray()));
            on("DF918508", c => { TerminalID = Encoding.ASCII.GetString(c, 4, 8); return ok(c); });
            on("9F1E0151", c => reply(c, 25, hash(Encoding.ASCII.GetBytes(KernelVersion)), 2));
            on("9F1E0A9F1A59F7D9", c => reply(c, 25, hash(configuration()), 2));
            on("9F5E0100", c => reply(c, 12, Encoding.ASCII.GetBytes(KernelVersion), 1));
            on("DF9182", c => reply(c, 14, new[] { (byte)(MajorConfiguration + 1) }));
            on("DF9183", c => { MajorConfiguration = c[3]; return ok(c); });

            on("DF8103", c => { TerminalData = c.Skip(4).ToArray(); return ok(c); });
            on("DF8104FF", c => TerminalData == null ? refuse() : reply(c, 14, TerminalData));
            on("DF8104E3", c => { TerminalData = null; return ok(c); });

            on("DF9170", c => { byte[] aid = c.Skip(4).Take(c[3]).ToArray(); Aids.RemoveAll(a => a.Key.SequenceEqual(aid)); Aids.Add(new KeyValuePair<byte[], byte[]>(aid, c.Skip(5 + c[3]).ToArray())); return ok(c); });
            on("DF9172", c => { byte[] tlv = aidTlv(c.Skip(4).ToArray()); return tlv == null ? refuse() : reply(c, 12, tlv, 2); });
            on("DF9174", c => reply(c, 14, new[] { (byte)Aids.Count }.Concat(Aids.SelectMany(a => new[] { (byte)a.Key.Length }.Concat(a.Key))).ToArray()));
            on("DF9077", c => Aids.RemoveAll(a => a.Key.SequenceEqual(c.Skip(4))) > 0 ? ok(c) : refuse());
            on("DF9173", c => { Aids.Clear(); return ok(c); });

            on("DF917100", c => { if (c.Length < 10) return refuse(); removeAll(Capks, c.Skip(4).Take(6), 6); Capks.Add(c.Skip(4).ToArray()); return ok(c); });
            on("DF916F06", c => { byte[] key = Capks.FirstOrDefault(k => k.Take(6).SequenceEqual(c.Skip(4).Take(6))); return key == null ? refuse() : reply(c, 12, key, 2); });
            on("DF9176", c => reply(c, 12, Capks.SelectMany(k => k.Take(6)).ToArray(), 2));
            on("DF917F00", c => removeAll(Capks, c.Skip(4).Take(6), 6) ? ok(c) : refuse());
            on("DF917E0C", c => removeAll(Capks, c.Skip(4).Take(6), 6) ? idg(new byte[0]) : idgError(ErrNotFound));
            on("DF9180", c => { Capks.Clear(); return ok(c); });
            on("91", c => { Capks.Clear(); return idg(new byte[0]); });
            on("96", c => idg(Capks.Select(k => Hex.Text(k.Take(5).ToArray())).Distinct().SelectMany(Hex.Bytes).ToArray()));

            on("DF907980", c => { int n = c[4] | (c[5] << 8); if (n % 9 != 0 || c.Length < 6 + n) return refuse(); Crl.AddRange(split(c, 6, n, 9)); return ok(c); });
            on("DF9179", c => reply(c, 14, Crl.SelectMany(e => e).ToArray()));
            on("DF9078", c => split(c, 4, c[3], 9).Count(e => removeAll(Crl, e, 9)) > 0 ? ok(c) : refuse());
            on("DF907B00", c => { Crl.Clear(); return ok(c); });
            on("DF907A00", c => idg(be16(Crl.Count)));
            on("97", c => idg(Crl.SelectMany(e => e).ToArray()));

            on("DF907C0A", c => { removeAll(Exceptions, c.Skip(4), 10); Exceptions.Add(c.Skip(4).ToArray()); return idg(new byte[0]); });
            on("DF907D0A", c => removeAll(Exceptions, c.Skip(4), 10) ? idg(new byte[0]) : idgError(ErrNotFound));
            on("DF907E00", c => { Exceptions.Clear(); return idg(new byte[0]); });
            on("98", c => idg(Exceptions.SelectMany(e => e).ToArray()));

            on("DF8A18", c => logRead >= TransactionLog.Count ? idgError(ErrNotFound) : idg(be16(0).Concat(be16(TransactionLog.Count - logRead - 1)).Concat(TransactionLog[logRead++]).ToArray()));
            on("DF8A1A00", c => idg(be16(TransactionLog.Count)));
            on("DF8A1B00", c => idg(be16(AmountLog.Count)));
            on("DF8A1900", c => { AmountLog.Clear(); return idg(new byte[0]); });
            on("DF8A1C00", c => { TransactionLog.Clear(); logRead = 0; return ok(c); });
            on("DF916B", c => lastResult == null ? refuse() : reply(c, 27, tlv("DFEE25", be16(lastResultCode)).Concat(select(lastResult, c.Skip(4).Take(c[3]).ToArray())).ToArray()));

            on("DFEE2201", startOrAuthenticate);
            on("010D2201", c => { Txn t = txn; if (t == null || !t.Online) return refuse(); signal(x => x.Completion = c); return ok(c); });
            on("DFEE2F00", c => { signal(x => x.Cancelled = true); txn = null; return ok(c); });
            on("DFEE2B", c => txn == null ? new byte[] { 0x04, ErrNoTransaction >> 8, ErrNoTransaction & 0xFF } : lcd(2, c[4] == 0 ? "PIN OK" : "NO PIN"));
            on("4342", c => { if (c.Length == 18 && c[15] == 0x45 && c[16] == 1) signal(t => t.Selection = c[17]); return null; });
        }

        /// <summary>The hash of the stored configuration (terminal data, AIDs, CAPKs): the configuration check value.</summary>
        private byte[] configuration()
        {
            return (TerminalData ?? new byte[0]).Concat(Aids.SelectMany(a => a.Key.Concat(a.Value))).Concat(Capks.SelectMany(k => k)).ToArray();
        }

        private static byte[] hash(byte[] data)
        {
            using (SHA1 sha = SHA1.Create())
                return sha.ComputeHash(data).Take(8).ToArray();
        }

        private byte[] aidTlv(byte[] aid)
        {
            return Aids.Where(a => a.Key.SequenceEqual(aid)).Select(a => a.Value).FirstOrDefault();
        }

        private static byte[] ok(byte[] cmd)
        {
            return reply(cmd, 7, new byte[0]);
        }

        private static byte[] refuse()
        {
            return new byte[] { 0, 0, 0, 0, 0, 0, 1 };
        }

        /// <summary>A reply with the command's first bytes echoed, [6] = 00, data at offset and trailer bytes of 00 after it.</summary>
        private static byte[] reply(byte[] cmd, int offset, byte[] data, int trailer = 0)
        {
            byte[] r = new byte[offset + data.Length + trailer];
            Array.Copy(cmd, r, Math.Min(3, cmd.Length));
            Array.Copy(data, 0, r, offset, data.Length);
            return r;
        }

        private static byte[] idg(byte[] data)
        {
            return new byte[21].Concat(data).ToArray();
        }

        private static byte[] idgError(int code)
        {
            byte[] r = new byte[21];
            r[11] = (byte)(code >> 8);
            r[17] = (byte)code;
            r[20] = 1;
            return r;
        }

        private static byte[] be16(int n)
        {
            return new[] { (byte)(n >> 8), (byte)n };
        }

        /// <summary>Removes the entries whose first n bytes are key; true when one was there.</summary>
        private static bool removeAll(List<byte[]> list, IEnumerable<byte> key, int n)
        {
            byte[] k = key.Take(n).ToArray();
            return list.RemoveAll(e => e.Take(n).SequenceEqual(k)) > 0;
        }

        private static IEnumerable<byte[]> split(byte[] data, int start, int length, int size)
        {
            for (int i = start; i + size <= start + length && i + size <= data.Length; i += size)
                yield return data.Skip(i).Take(size).ToArray();
        }

        /// <summary>Reads a TLV stream; a truncated item ends it. A lone 01 before the first tag (the fallback or force online flag) is skipped.</summary>
        private static List<KeyValuePair<string, byte[]>> readTlv(byte[] data, int i)
        {
            List<KeyValuePair<string, byte[]>> tags = new List<KeyValuePair<string, byte[]>>();
            if (i < data.Length && data[i] == 0x01)
                i++;
            while (i < data.Length)
            {
                int start = i;
                if ((data[i] & 0x1F) == 0x1F)
                    while (++i < data.Length && (data[i] & 0x80) != 0) { }
                i++;
                if (i >= data.Length || i + 1 + data[i] > data.Length)
                    break;
                tags.Add(new KeyValuePair<string, byte[]>(Hex.Text(data.Skip(start).Take(i - start).ToArray()), data.Skip(i + 1).Take(data[i]).ToArray()));
                i += 1 + data[i];
            }
            return tags;
        }

        private static byte[] tlv(string tag, byte[] value)
        {
            return Hex.Bytes(tag).Concat(new[] { (byte)value.Length }).Concat(value).ToArray();
        }

        /// <summary>The items of the TLV stream whose tags are listed (tags back to back).</summary>
        private static byte[] select(byte[] stream, byte[] tagList)
        {
            List<string> wanted = tagNames(tagList);
            return readTlv(stream, 0).Where(t => wanted.Contains(t.Key)).SelectMany(t => tlv(t.Key, t.Value)).ToArray();
        }

        private static List<string> tagNames(byte[] list)
        {
            List<string> names = new List<string>();
            for (int i = 0; i < list.Length; i++)
            {
                int start = i;
                if ((list[i] & 0x1F) == 0x1F)
                    while (++i < list.Length && (list[i] & 0x80) != 0) { }
                names.Add(Hex.Text(list.Skip(start).Take(i - start + 1).ToArray()));
            }
            return names;
        }

        private static byte[] lcd(byte mode, params string[] lines)
        {
            return new byte[] { 0x01, mode }.Concat(lines.SelectMany(l => Encoding.ASCII.GetBytes(l + "\0"))).ToArray();
        }

        /// <summary>Changes the running transaction under its lock and wakes its thread.</summary>
        private void signal(Action<Txn> change)
        {
            Txn t = txn;
            if (t == null)
                return;
            lock (t)
            {
                change(t);
                Monitor.PulseAll(t);
            }
        }

        private byte[] startOrAuthenticate(byte[] cmd)
        {
            List<KeyValuePair<string, byte[]>> tags = readTlv(cmd, 4);
            Txn t = txn;
            if (t != null)
            {
                if (tags.Any(x => x.Key == "9F02") || !t.CardIn)
                    return refuse();
                lock (t)
                    t.Tags.AddRange(tags.Where(x => x.Key != "DFEE3C" && x.Key != "DF7902"));
                return ok(cmd);
            }
            byte[] seconds = tags.Where(x => x.Key == "DFEE3C").Select(x => x.Value).FirstOrDefault();
            int s = seconds != null && seconds.Length == 2 ? (seconds[0] << 8) | seconds[1] : 0;
            t = new Txn { Tags = tags.Where(x => x.Key != "DFEE3C" && x.Key != "DF7902").ToList(), TimeoutMs = (s > 0 ? s : 30) * 1000, CardIn = CardSeated };
            txn = t;
            new Thread(() => run(t)) { IsBackground = true, Name = "stand-in EMV" }.Start();
            return ok(cmd);
        }

        /// <summary>Waits until done(t), the timeout, a cancel or the card's removal; false (the transaction is over) unless done.</summary>
        private bool wait(Txn t, Func<Txn, bool> done)
        {
            DateTime end = DateTime.Now.AddMilliseconds(t.TimeoutMs);
            lock (t)
            {
                TimeSpan left;
                while (!done(t) && !t.Cancelled && !t.Removed && (left = end - DateTime.Now) > TimeSpan.Zero)
                    Monitor.Wait(t, left);
                if (done(t) && !t.Cancelled && !t.Removed)
                    return true;
            }
            if (!t.Cancelled)
                finish(t, t.Removed ? new byte[] { 0x04, ErrCardRemoved >> 8, ErrCardRemoved & 0xFF } : new byte[] { 0x05 });
            return false;
        }

        private void finish(Txn t, byte[] frame)
        {
            if (txn == t)
                txn = null;
            sendEvent(0x02, frame);
        }

        private void run(Txn t)
        {
            if (!t.CardIn)
            {
                sendEvent(0x02, new byte[] { 0x02, 0x01 });
                if (!wait(t, x => x.CardIn))
                    return;
            }
            if (Aids.Count == 0)
            {
                finish(t, new byte[] { 0x04, ErrNoApplication >> 8, ErrNoApplication & 0xFF });
                return;
            }
            sendEvent(0x02, lcd(1, Aids.Select(a => Hex.Text(a.Key)).ToArray()));
            if (!wait(t, x => x.Selection >= 0))
                return;
            if (t.Selection == 0 || t.Selection > Aids.Count)
            {
                finish(t, new byte[] { 0x06 });
                return;
            }
            KeyValuePair<byte[], byte[]> aid = Aids[t.Selection - 1];
            atc++;
            t.Online = true;
            sendEvent(0x02, result(4, tags(t, aid, 0x80, null)));
            if (!wait(t, x => x.Completion != null))
                return;
            List<KeyValuePair<string, byte[]>> answer = readTlv(t.Completion, 5);
            byte[] code = answer.Where(x => x.Key == "0A").Select(x => x.Value).FirstOrDefault() ?? new byte[0];
            bool approved = t.Completion.Length > 4 && t.Completion[4] == 0x01 && code.SequenceEqual(new byte[] { 0x30, 0x30 });
            byte[] final = tags(t, aid, approved ? (byte)0x40 : (byte)0x00, code);
            lastResult = final;
            lastResultCode = approved ? 2 : 3;
            TransactionLog.Add(final);
            AmountLog.Add(t.Tags.Where(x => x.Key == "9F02").Select(x => x.Value).FirstOrDefault() ?? new byte[6]);
            finish(t, result(lastResultCode, final));
        }

        /// <summary>
        /// The card's answer as unencrypted tags: the transaction's own tags (amount, other amount,
        /// type, and those that authenticate added), the AID (4F) and its 5F2A/9F09, the terminal's
        /// 9F1A/9F1C/9F33/9F35, the card's name and expiry date (5F20, 5F24), the counter (9F36), the
        /// cryptogram information (9F27) and a cryptogram (9F26) over them, and the host's response
        /// code (8A) once there is one.
        /// </summary>
        private byte[] tags(Txn t, KeyValuePair<byte[], byte[]> aid, byte cid, byte[] responseCode)
        {
            List<byte> b = new List<byte>();
            lock (t)
                foreach (KeyValuePair<string, byte[]> x in t.Tags)
                    b.AddRange(tlv(x.Key, x.Value));
            b.AddRange(tlv("4F", aid.Key));
            b.AddRange(select(aid.Value, Hex.Bytes("5F2A9F09")));
            b.AddRange(select(TerminalData ?? new byte[0], Hex.Bytes("9F1A9F1C9F339F35")));
            b.AddRange(tlv("5F20", Encoding.ASCII.GetBytes(DefaultTrack1.Split('^')[1])));
            b.AddRange(tlv("5F24", Hex.Bytes(DefaultTrack2.Split('=')[1].Substring(0, 4) + "31")));
            b.AddRange(tlv("9F36", be16(atc)));
            b.AddRange(tlv("9F27", new[] { cid }));
            b.AddRange(tlv("9F26", hash(b.ToArray())));
            if (responseCode != null)
                b.AddRange(tlv("8A", responseCode));
            return b.ToArray();
        }

        /// <summary>A result frame: the card number masked (5A) and encrypted (5A and 57, each byte XOR 5A, as in swipes).</summary>
        private byte[] result(int code, byte[] unencrypted)
        {
            string pan = DefaultTrack2.Substring(1, DefaultTrack2.IndexOf('=') - 1);
            string track2 = DefaultTrack2.Trim(';', '?').Replace('=', 'D');
            byte[] masked = tlv("5A", Hex.Bytes(pan.Substring(0, 6) + new string('0', pan.Length - 10) + pan.Substring(pan.Length - 4)));
            byte[] encrypted = tlv("5A", Hex.Bytes(pan).Select(x => (byte)(x ^ 0x5A)).ToArray()).Concat(tlv("57", Hex.Bytes(track2.Length % 2 == 0 ? track2 : track2 + "F").Select(x => (byte)(x ^ 0x5A)).ToArray())).ToArray();
            List<byte> f = new List<byte> { 0x03, (byte)(code >> 8), (byte)code, 0x04 };
            foreach (byte[] block in new[] { unencrypted, masked, encrypted, new byte[0] })
            {
                f.AddRange(be16(block.Length));
                f.AddRange(block);
            }
            f.AddRange(Encoding.ASCII.GetBytes(SerialNumber));
            return f.ToArray();
        }
    }
}
