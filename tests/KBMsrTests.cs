/*
 * Tests the stripe reader in keyboard mode: swipes, capture modes, stored data, track and setting
 * values, the white list and switching the USB interface. Track data from the reader comes back
 * encrypted, and the local helper turns it back into text. Several tests send canned replies to
 * check how the SDK handles short or error frames.
 */
using System;
using System.Linq;
using System.Text;
using IDTechSDK;
using ReaderStandIn;
using Xunit;

namespace IDTechSDK.Tests
{
    /// <summary>006 (stripe reader, KB mode) against a KB-mode stand-in.</summary>
    public class KBMsrTests : ReaderTest
    {
        /// <summary>
        /// Keyboard mode, the same as in KBDeviceTests.
        /// </summary>
        public KBMsrTests() : base(true) { }

        private static string decrypt(byte[] enc)
        {
            // XORs each byte with 0x5A and reads the result as ASCII. The tests compare this with
            // plain track text, so the reader's encrypted fields must be that same text XORed with
            // 0x5A.
            return Encoding.ASCII.GetString(enc.Select(b => (byte)(b ^ 0x5A)).ToArray());
        }

        [Fact]
        public void StartSwipeGivesCardDataAndCancelRestoresTheMode()
        {
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_startMSRSwipe(10));
            Assert.True(reader.SwipeArmed);
            // While a swipe is armed the reader's keyboard-mode stripe mode is 3; cancelling puts
            // it back to 2.
            Assert.Equal(3, reader.KbMsrMode);
            reader.Command("swipe");
            var e = next(DeviceState.TransactionData);
            Assert.NotNull(e);
            Assert.Equal(Reader.DefaultTrack2, decrypt(e.Item3.msr_encTrack2));
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_cancelMSRSwipe(""));
            Assert.False(reader.SwipeArmed);
            Assert.Equal(2, reader.KbMsrMode);
        }

        [Fact]
        public void CaptureModeDisableAndFunctionStatus()
        {
            bool enable = false, buffered = false, notify = true;
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_captureMode(true));
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_getFunctionStatus(ref enable, ref buffered, ref notify));
            // Buffered capture means enabled, buffered and no notify; non-buffered means enabled
            // and notify.
            Assert.True(enable && buffered && !notify);
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_captureMode(false));
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_getFunctionStatus(ref enable, ref buffered, ref notify));
            Assert.True(enable && !buffered && notify);
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_disable());
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_getFunctionStatus(ref enable, ref buffered, ref notify));
            Assert.False(enable);
        }

        /// <summary>A buffered swipe is read back, then clear and flush each drop it (the read then gives the reader's error).</summary>
        [Fact]
        public void StoredSwipeReadClearAndFlush()
        {
            IDTTransactionData card = null;
            sdk.msr_captureMode(true);
            // The swipe carries track 1, track 2 and track 3 text separated by spaces, and tracks
            // 1 and 3 are checked below.
            reader.Command("swipe %B6011000990139424^KB/BOB^2904101? ;6011000990139424=2904101? ;0123456789=1?");
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_getMSRData(ref card));
            Assert.Equal("%B6011000990139424^KB/BOB^2904101?", decrypt(card.msr_encTrack1));
            Assert.Equal(";0123456789=1?", decrypt(card.msr_encTrack3));
            reader.Command("swipe bad");
            // A bad swipe does not make the buffered read fail.
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_getMSRData(ref card));
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_clearMSRData());
            // After clearing, the read fails with code 0x0C01; the HID-mode test gets 0x0B01 at
            // the same step.
            Assert.Equal((RETURN_CODE)0x0C01, sdk.msr_getMSRData(ref card));
            reader.Command("swipe");
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_flushTrackData());
            Assert.Null(reader.StoredSwipe);
        }

        [Fact]
        public void TrackSettingSetGetAndErrors()
        {
            int val = -1;
            // Before any track is set, the get fails with MSR_NO_CONFIGURATION_ERR instead of
            // returning a default.
            Assert.Equal(RETURN_CODE.MSR_NO_CONFIGURATION_ERR, sdk.msr_getMSRTrack(ref val, ""));
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_setMSRTrack(5, ""));
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_getMSRTrack(ref val, ""));
            Assert.Equal(5, val);
            // 9 is outside the accepted track values and comes back as code 0x0106.
            Assert.Equal((RETURN_CODE)0x0106, sdk.msr_setMSRTrack(9, ""));
        }

        [Fact]
        public void SettingsSetThenGet()
        {
            byte b = 0;
            byte[] bytes = null;
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_setSetting(0x30, 0x07));
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_getSetting(0x30, ref b));
            Assert.Equal(0x07, b);
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_setSetting(0x31, new byte[] { 1, 2, 3 }));
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_getSettings(0x31, ref bytes));
            Assert.Equal(new byte[] { 1, 2, 3 }, bytes);
            // Replies too short for the multi-byte layout, or for the length they announce, are errors.
            reader.Answer("23324000055C000132", cmd => Hex.Bytes("23324000050000013207"));
            // Both short-reply cases return UNKNOWN_ERROR and do not throw.
            Assert.Equal(RETURN_CODE.UNKNOWN_ERROR, sdk.msr_getSettings(0x32, ref bytes));
            reader.Answer("23324000055C000133", cmd => Hex.Bytes("233240000500000133010403030102"));
            Assert.Equal(RETURN_CODE.UNKNOWN_ERROR, sdk.msr_getSettings(0x33, ref bytes));
        }

        /// <summary>The fixed settings read back the byte their setter sent (its encoding included).</summary>
        [Fact]
        public void FixedSettingsSetThenGet()
        {
            byte b = 0;
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_setClearPANID(4));
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_getClearPANID(ref b));
            Assert.Equal(4, b);
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_setExpirationMask(true));
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_getExpirationMask(ref b));
            // In keyboard mode, true reads back as 2; the HID test reads 1 for the same call.
            Assert.Equal(2, b);
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_setSwipeEncryption(1));
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_getSwipeEncryption(ref b));
            // Encryption type 1 reads back as 2 here; in HID mode it reads back as 4.
            Assert.Equal(2, b);
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_setSwipeForcedEncryptionOption(true, true, true, true));
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_getSwipeForcedEncryptionOption(ref b));
            // All four forced-encryption flags set read back as 0x26.
            Assert.Equal(0x26, b);
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_setSwipeMaskOption(true, false, true));
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_getSwipeMaskOption(ref b));
            // (true, false, true) reads back as 0x1E, the sum written out here.
            Assert.Equal(0x08 + 0x10 + 0x04 + 0x02, b);
        }

        [Fact]
        public void WhiteListSetThenRetrieve()
        {
            byte[] list = null;
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_setWhiteList(new byte[] { 0x41, 0x42, 0x43, 0x44 }, null));
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_RetrieveWhiteList(ref list));
            Assert.Equal(new byte[] { 0x41, 0x42, 0x43, 0x44 }, list);
        }

        [Fact]
        public void SwitchUSBInterfaceReconnectsInTheNewMode()
        {
            // The switch is refused with INVALID_PARAMETER until isAlternate on the current comm
            // is set to 2.
            Assert.Equal(RETURN_CODE.INVALID_PARAMETER, sdk.msr_switchUSBInterfaceMode(false));
            IDTechComm.currentComm("").isAlternate = 2;
            // Old events are cleared so that waitFor below only sees the Connected event from the
            // reconnect after the switch.
            lock (events)
                events.Clear();
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.msr_switchUSBInterfaceMode(false));
            Assert.False(reader.KB);
            Assert.True(waitFor(DeviceState.Connected));
            Assert.Equal(IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA, IDT_Device.getDeviceType());
        }
    }
}
