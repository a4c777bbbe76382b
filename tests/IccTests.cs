/*
 * Drives the SDK's chip card calls against the Reader and checks their return codes and values.
 * Tests change the reader through Command ("insert", "remove"), its properties (ATR, KSN,
 * ExpiryDateOption) and Answer, which sets a custom reply for a command, and then compare what the
 * SDK reports with those values.
 */
using System.Linq;
using IDTechSDK;
using ReaderStandIn;
using Xunit;

namespace IDTechSDK.Tests
{
    /// <summary>The chip card part (004) through the shared controller against the stand-in.</summary>
    public class IccTests : ReaderTest
    {
        /// <summary>
        /// The success code that nearly every call here is checked against.
        /// </summary>
        const RETURN_CODE OK = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

        /// <summary>
        /// Asserts that the status call succeeds and returns its byte. The 0xFF start shows whether
        /// the call wrote a value.
        /// </summary>
        byte status()
        {
            byte s = 0xFF;
            Assert.Equal(OK, sdk.icc_getICCReaderStatus(ref s));
            return s;
        }

        [Fact]
        public void PowerOnGivesTheAtrAndTheStatusFollowsTheSlot()
        {
            // With no card the status is 0, after insert it is 6, after power on 7, and power off
            // returns it to 6.
            Assert.Equal(0, status());
            reader.Command("insert");
            Assert.Equal(6, status());
            byte[] atr = null;
            Assert.Equal(OK, sdk.icc_powerOnICC(ref atr));
            Assert.Equal(reader.ATR, atr);
            Assert.Equal(7, status());
            byte[] st = null, a = null;
            Assert.Equal(OK, sdk.icc_getICCStatus(ref st, ref a));
            // getICCStatus gives the status as a one-byte array plus the ATR from the power on.
            Assert.Equal(new byte[] { 7 }, st);
            Assert.Equal(atr, a);
            Assert.Equal(OK, sdk.icc_powerOffICC());
            Assert.Equal(6, status());
            reader.Command("remove");
            Assert.Equal(OK, sdk.icc_getICCStatus(ref st, ref a));
            // Once the card is removed the status is 0 and the ATR is empty.
            Assert.Equal(new byte[] { 0 }, st);
            Assert.Empty(a);
        }

        [Fact]
        public void ErrorFramesAndShortRepliesGiveTheirCodes()
        {
            byte[] atr = null, data = null, st = null;
            byte s = 0;
            // The reader's ICC error codes come back from the SDK unchanged, cast to RETURN_CODE.
            Assert.Equal((RETURN_CODE)Reader.IccNoCard, sdk.icc_powerOnICC(ref atr));
            reader.Command("insert");
            Assert.Equal((RETURN_CODE)Reader.IccNotPowered, sdk.icc_exchangeAPDU("00A4040000", ref data));
            // While ICC is disabled each call below gets IccDisabled until icc_enable.
            Assert.Equal(OK, sdk.icc_disable());
            Assert.Equal((RETURN_CODE)Reader.IccDisabled, sdk.icc_powerOnICC(ref atr));
            Assert.Equal((RETURN_CODE)Reader.IccDisabled, sdk.icc_getICCReaderStatus(ref s));
            Assert.Equal((RETURN_CODE)Reader.IccDisabled, sdk.icc_getICCStatus(ref st, ref atr));
            Assert.Equal((RETURN_CODE)Reader.IccDisabled, sdk.icc_powerOffICC());
            Assert.Equal(OK, sdk.icc_enable(false));
            reader.ATR = new byte[] { 0x3B, 0x00 };
            // A two-byte ATR is not passed through as success; the SDK returns DEVICE_STATUS_FAIL.
            Assert.Equal(RETURN_CODE.RETURN_CODE_DEVICE_STATUS_FAIL, sdk.icc_powerOnICC(ref atr));
            reader.KSN = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            // An eight-byte KSN makes the SDK report corrupted data, whereas the reader's default
            // KSN is returned with success in the KSN test.
            Assert.Equal(RETURN_CODE.SDKERR_DATA_CORRUPTED, sdk.icc_getAPDU_KSN(ref data));
            // A 6-byte error frame carries its code in its last two bytes.
            reader.Answer("44340200", cmd => Hex.Bytes("443401000003"));
            // The SDK takes 0x03 from the error frame and returns it as the code.
            Assert.Equal((RETURN_CODE)0x03, sdk.icc_powerOffICC());
        }

        [Fact]
        public void ApduExchangeAnswersEachApdu()
        {
            byte[] atr = null, r = null;
            reader.Command("insert");
            Assert.Equal(OK, sdk.icc_powerOnICC(ref atr));
            Assert.Equal(OK, sdk.icc_exchangeAPDU("00A4040002A00100", ref r));
            // The first five bytes of each reply are skipped; the rest is the card's response,
            // ending in 9000 for the select and 6D00 for the read record.
            Assert.Equal("6F048402A0019000", Common.getHexStringFromBytes(r.Skip(5).ToArray()));
            Assert.Equal(OK, sdk.icc_exchangeAPDU("00B2010C00", ref r));
            Assert.Equal("6D00", Common.getHexStringFromBytes(r.Skip(5).ToArray()));
            // The stand-in's cipher is XOR 0x5A: this is 00 A4 04 00 01 B7 00.
            Assert.Equal(OK, sdk.icc_exchangeEncryptedAPDU("5AFE5E5A5BED5A", ref r));
            // The reply is enciphered too, so each byte after the first five is XORed with 0x5A
            // before comparing.
            Assert.Equal("6F038401B79000", Common.getHexStringFromBytes(r.Skip(5).Select(b => (byte)(b ^ 0x5A)).ToArray()));
        }

        [Fact]
        public void KsnAndExpiryDateOptionComeFromTheReader()
        {
            byte[] ksn = null, option = null;
            Assert.Equal(OK, sdk.icc_getAPDU_KSN(ref ksn));
            Assert.Equal(reader.KSN, ksn);
            reader.ExpiryDateOption = 3;
            Assert.Equal(OK, sdk.icc_getExpiryDateOption(ref option));
            // The option value is byte 5 of the array the SDK returns.
            Assert.Equal(3, option[5]);
        }

        [Fact]
        public void KeyTypeAndFormatReadBackAsSet()
        {
            byte type = 0xFF, format = 0xFF;
            Assert.Equal(OK, sdk.icc_setKeyTypeForICCDUKPT(0x06));
            Assert.Equal(OK, sdk.icc_getKeyTypeForICCDUKPT(ref type));
            Assert.Equal(6, type);
            Assert.Equal(OK, sdk.icc_setKeyFormatForICCDUKPT(0x06));
            // Only the last format written is read back: 6 and then 0 give 0.
            Assert.Equal(OK, sdk.icc_setKeyFormatForICCDUKPT(0x00));
            Assert.Equal(OK, sdk.icc_getKeyFormatForICCDUKPT(ref format));
            Assert.Equal(0, format);
        }

        [Fact]
        public void ReadingModeReadsBackAsSet()
        {
            string mode = null;
            Assert.Equal(OK, sdk.icc_setReadingCharacteristics(2));
            Assert.Equal(OK, sdk.icc_getReadingCharacteristics(ref mode));
            // The mode comes back as a string whose first character is the digit written, and the
            // reader stores it as a number.
            Assert.Equal('2', mode[0]);
            Assert.Equal(2, reader.ReadingMode);
        }

        [Fact]
        public void ClearPanDigitsReadBackAsSet()
        {
            byte pre = 0, post = 0;
            Assert.Equal(OK, sdk.icc_setClearPANID(6, 2));
            Assert.Equal(OK, sdk.icc_getClearPANID(ref pre, ref post));
            Assert.Equal(6, pre);
            Assert.Equal(2, post);
        }

        [Fact]
        public void NotificationAndEnableShowInTheFunctionStatus()
        {
            // notify starts true so that the later false can only come from the call.
            bool enabled = false, notify = true;
            Assert.Equal(OK, sdk.icc_setICCNotification(true));
            Assert.True(reader.IccNotification);
            // The argument to icc_enable sets the notification flag, so the earlier
            // setICCNotification(true) reads back as false.
            Assert.Equal(OK, sdk.icc_enable(false));
            Assert.Equal(OK, sdk.icc_getFunctionStatus(ref enabled, ref notify));
            Assert.True(enabled);
            Assert.False(notify);
            Assert.Equal(OK, sdk.icc_enable(true));
            Assert.Equal(OK, sdk.icc_getFunctionStatus(ref enabled, ref notify));
            Assert.True(notify);
            Assert.Equal(OK, sdk.icc_disable());
            Assert.Equal(OK, sdk.icc_getFunctionStatus(ref enabled, ref notify));
            Assert.False(enabled);
        }
    }
}
