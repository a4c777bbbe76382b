// STAND-IN: not the reader's firmware. The chip card slot (Augusta_icc): power on and off,
// slot status, APDU exchange with the card, and the ICC settings the set calls store.
// Replies of the 77 family (power on, slot status, reading mode): byte 0 is 0x77 on success; an
// error frame has another byte 0, byte 8 zero and the code in bytes 10-11. Replies of the other
// commands: bytes 44 34, status byte 2 (0 = success), data length (2, low first), data; an error
// frame is 8 bytes, byte 4 zero and the code in bytes 6-7.
using System;
using System.Linq;

namespace ReaderStandIn
{
    public partial class Reader
    {
        public const int IccNoCard = 0x0101, IccDisabled = 0x0102, IccNotPowered = 0x0103;

        /// <summary>The ATR of the card in the slot.</summary>
        public byte[] ATR = Hex.Bytes("3B6800008073C84013009000");
        public int ReadingMode;
        public byte KeyType, KeyFormat, ExpiryDateOption = 1, ClearPanPre = 4, ClearPanPost = 4;
        public bool IccEnabled = true, IccNotification;

        /// <summary>Slot status: bit 0 powered, bit 1 seated, bit 2 card present.</summary>
        public byte IccStatus { get { return (byte)((CardPowered ? 1 : 0) | (CardSeated ? 6 : 0)); } }

        private void register_icc()
        {
            on("4434010100", cmd =>
            {
                if (!IccEnabled || !CardSeated)
                    return iccError(13, IccEnabled ? IccNoCard : IccDisabled);
                CardPowered = true;
                return new byte[] { 0x77, 0x01, 0x00, (byte)ATR.Length }.Concat(ATR).ToArray();
            });
            on("4434030000", cmd => IccEnabled ? iccFrame(21, 12, IccStatus) : iccError(12, IccDisabled));
            // The slot status, then the ATR of a powered card from byte 21.
            on("4434120000", cmd => IccEnabled ? iccFrame(21, 12, IccStatus).Concat(CardPowered ? ATR : new byte[0]).ToArray() : iccError(12, IccDisabled));
            on("4434100000", cmd => iccFrame(13, 9, (byte)('0' + ReadingMode)));
            on("443411", cmd => { ReadingMode = cmd[cmd.Length - 1]; return iccFrame(13, 9, (byte)('0' + ReadingMode)); });
            on("44340200", cmd => { if (!IccEnabled) return iccStatusError(IccDisabled); CardPowered = false; return iccReply(); });
            on("443404", cmd => apduReply(cmd, false));
            on("443405", cmd => apduReply(cmd, true));
            on("4434060000", cmd => iccReply(new byte[] { (byte)KSN.Length }.Concat(KSN).ToArray()));
            on("4434070000", cmd => iccReply(ExpiryDateOption));
            on("44340801", cmd => { KeyType = (byte)(cmd[cmd.Length - 1] == 1 ? 6 : 0); return iccReply(); });
            on("4434090000", cmd => iccReply(KeyType));
            on("44340A0000", cmd => iccReply(KeyFormat));
            on("44340B01", cmd => { KeyFormat = (byte)(cmd[cmd.Length - 1] == 1 ? 6 : 0); return iccReply(); });
            on("44340C01", cmd => { IccNotification = cmd[cmd.Length - 1] == 1; return iccReply(); });
            on("44340D01", cmd => { IccEnabled = true; IccNotification = cmd[cmd.Length - 1] == 1; return iccReply(); });
            on("44340E0000", cmd => { IccEnabled = false; return iccReply(); });
            on("44340F0000", cmd => iccReply((byte)(!IccEnabled ? 0 : IccNotification ? 2 : 1)));
            on("443413030000", cmd => { ClearPanPre = cmd[6]; ClearPanPost = cmd[7]; return iccReply(); });
            // Trailing digits, leading digits, then four reserved bytes.
            on("4434140000", cmd => iccReply(ClearPanPost, ClearPanPre, 0, 0, 0, 0));
        }

        /// <summary>
        /// An APDU exchange: the card's answer, or an error frame when the slot is disabled or the
        /// card not powered. The encrypted exchange's cipher here is each byte XOR 0x5A.
        /// </summary>
        private byte[] apduReply(byte[] cmd, bool encrypted)
        {
            if (!IccEnabled || !CardPowered)
                return iccStatusError(IccEnabled ? IccNotPowered : IccDisabled);
            byte[] apdu = cmd.Skip(3).Select(b => encrypted ? (byte)(b ^ 0x5A) : b).ToArray();
            return iccReply(cardAnswer(apdu).Select(b => encrypted ? (byte)(b ^ 0x5A) : b).ToArray());
        }

        /// <summary>The card: SELECT gives an FCI template holding the name selected; other instructions are not supported.</summary>
        private static byte[] cardAnswer(byte[] apdu)
        {
            if (apdu.Length < 4 || (apdu.Length > 4 && apdu.Length < 5 + apdu[4]))
                return new byte[] { 0x67, 0x00 };
            if (apdu[1] != 0xA4)
                return new byte[] { 0x6D, 0x00 };
            byte[] name = apdu.Skip(5).Take(apdu.Length > 4 ? apdu[4] : 0).ToArray();
            return new byte[] { 0x6F, (byte)(name.Length + 2), 0x84, (byte)name.Length }.Concat(name).Concat(new byte[] { 0x90, 0x00 }).ToArray();
        }

        private static byte[] iccFrame(int length, int at, byte value)
        {
            byte[] r = new byte[length];
            r[0] = 0x77;
            r[at] = value;
            return r;
        }

        private static byte[] iccError(int length, int code)
        {
            byte[] r = new byte[length];
            r[0] = 0x7E;
            r[10] = (byte)(code >> 8);
            r[11] = (byte)code;
            return r;
        }

        private static byte[] iccReply(params byte[] data)
        {
            return new byte[] { 0x44, 0x34, 0x00, (byte)data.Length, (byte)(data.Length >> 8) }.Concat(data).ToArray();
        }

        private static byte[] iccStatusError(int code)
        {
            return new byte[] { 0x44, 0x34, 0x01, 0x00, 0x00, 0x00, (byte)(code >> 8), (byte)code };
        }
    }
}
