/*
 * Tests the stripe reader in HID mode, through the same sdk calls as the keyboard-mode tests but
 * with the codes and values this mode gives. Swipes are checked through events, callbacks and
 * timeouts, and the stored swipe, track, setting and white list values are read back. The last
 * tests check card-frame parsing on good and damaged frames, and what each call returns once all
 * devices are closed.
 */
using System.Linq;
using IDTechSDK;
using ReaderStandIn;
using Xunit;

namespace IDTechSDK.Tests
{
    /// <summary>The stripe reader in HID mode (007) through IDT_Augusta.SharedController.</summary>
    public class MsrTests : ReaderTest
    {
        /// <summary>
        /// Short name for the success code, which almost every assertion here uses.
        /// </summary>
        const RETURN_CODE OK = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

        [Fact]
        public void SwipeSendsTheCardData()
        {
            IDTTransactionData fromCb = null;
            Assert.Equal(OK, sdk.msr_startMSRSwipe(5, "", c => fromCb = c));
            // Starting the swipe first raises a CardAction event whose first data byte is SWIPE.
            Assert.Equal((byte)CARD_ACTION.SWIPE, next(DeviceState.CardAction).Item2[0]);
            reader.Command("swipe");
            IDTTransactionData card = next(DeviceState.TransactionData).Item3;
            Assert.Equal(Reader.DefaultTrack2.Length, card.msr_track2Length);
            // The plain track 2 comes back with the middle digits of the PAN masked, but its
            // length field still gives the full length of the unmasked track.
            Assert.Equal(";411111******1111=30121010000000000000?", card.msr_track2);
            Assert.Equal(reader.KSN, card.msr_KSN);
            Assert.Equal("AUG0000001", card.device_RSN);
            // The callback gets the same object the TransactionData event carried, not a copy.
            Assert.Same(card, fromCb);
        }

        [Fact]
        public void SwipeTimesOutAndBadSwipeIsADecodingError()
        {
            bool timedOut = false;
            RETURN_CODE decodeError = OK;
            Assert.Equal(OK, sdk.msr_startMSRSwipe(1, "", null, () => timedOut = true));
            // A 1-second swipe timeout is given up to 3000 ms to raise SwipeTimeout and call the
            // timeout delegate.
            Assert.True(waitFor(DeviceState.SwipeTimeout, 3000) && timedOut);
            Assert.Equal(OK, sdk.msr_startMSRSwipe(5, "", null, null, r => decodeError = r));
            reader.Command("swipe bad");
            Assert.True(waitFor(DeviceState.SwipeMSRDecodingError));
            Assert.Equal(RETURN_CODE.SDKERR_DATA_CORRUPTED, decodeError);
            // A bad swipe raises only the decoding error; no TransactionData follows within 200
            // ms.
            Assert.False(waitFor(DeviceState.TransactionData, 200));
        }

        [Fact]
        public void CancelEndsTheSwipeAndRestoresTheMode()
        {
            Assert.Equal(OK, sdk.msr_captureMode(true, true));
            Assert.Equal(OK, sdk.msr_startMSRSwipe(1));
            Assert.True(reader.SwipeArmed);
            Assert.Equal(OK, sdk.msr_cancelMSRSwipe());
            Assert.False(reader.SwipeArmed);
            // Cancel puts the mode back to 4, the value set by captureMode(true, true).
            Assert.Equal(4, reader.MsrMode);
            // The 1 s swipe timeout must not fire later, so the cancel also stopped the timer.
            Assert.False(waitFor(DeviceState.SwipeTimeout, 1500));
        }

        [Fact]
        public void CaptureModeAndDisableShowInFunctionStatus()
        {
            bool enable = false, buffered = false, notify = false;
            Assert.Equal(OK, sdk.msr_captureMode(true));
            Assert.Equal(OK, sdk.msr_getFunctionStatus(ref enable, ref buffered, ref notify));
            Assert.True(enable && buffered);
            Assert.False(notify);
            Assert.Equal(OK, sdk.msr_disable());
            Assert.Equal(OK, sdk.msr_getFunctionStatus(ref enable, ref buffered, ref notify));
            Assert.False(enable);
            // Non-buffered capture is not supported in HID mode, unlike keyboard mode.
            Assert.Equal(RETURN_CODE.RETURN_CODE_NOT_SUPPORT, sdk.msr_captureMode(false));
        }

        [Fact]
        public void BufferedSwipeIsKeptUntilClearedOrFlushed()
        {
            IDTTransactionData card = null;
            Assert.Equal(OK, sdk.msr_captureMode(true));
            reader.Command("swipe %B5500^X/Y^3012? ;5500=3012?");
            Assert.Equal(OK, sdk.msr_getMSRData(ref card));
            Assert.Equal("%B5500^X/Y^3012?", card.msr_track1);
            Assert.Equal(OK, sdk.msr_clearMSRData());
            // After clearing, the read fails with code 0x0B01.
            Assert.Equal((RETURN_CODE)0x0B01, sdk.msr_getMSRData(ref card));
            reader.Command("swipe");
            Assert.Equal(OK, sdk.msr_flushTrackData());
            // Flushing drops a swipe made after the clear as well.
            Assert.Null(reader.StoredSwipe);
        }

        [Fact]
        public void TrackChoiceIsStored()
        {
            int track = 0;
            Assert.Equal(OK, sdk.msr_setMSRTrack(5));
            Assert.Equal(OK, sdk.msr_getMSRTrack(ref track));
            Assert.Equal(5, track);
            // Track 9 is refused with code 0x0801.
            Assert.Equal((RETURN_CODE)0x0801, sdk.msr_setMSRTrack(9));
        }

        [Fact]
        public void SettingsAreStored()
        {
            byte one = 0;
            byte[] many = null;
            Assert.Equal(OK, sdk.msr_setSetting(0x30, 0x42));
            Assert.Equal(OK, sdk.msr_getSetting(0x30, ref one));
            Assert.Equal(0x42, one);
            Assert.Equal(OK, sdk.msr_setSetting(0x31, new byte[] { 0x05, 0xAA, 0xBB }));
            Assert.Equal(OK, sdk.msr_getSettings(0x31, ref many));
            Assert.Equal(new byte[] { 0x05, 0xAA, 0xBB }, many);
            // A setting that was never set gives code 0x0C01, not a zero byte.
            Assert.Equal((RETURN_CODE)0x0C01, sdk.msr_getSetting(0x32, ref one));
        }

        [Fact]
        public void NamedOptionsAreStored()
        {
            byte v = 0;
            Assert.Equal(OK, sdk.msr_setClearPANID(3));
            Assert.Equal(OK, sdk.msr_getClearPANID(ref v));
            Assert.Equal(3, v);
            Assert.Equal(OK, sdk.msr_setExpirationMask(true));
            Assert.Equal(OK, sdk.msr_getExpirationMask(ref v));
            // true reads back as 1 in this mode.
            Assert.Equal(1, v);
            // The setter stores the type plus 3, and the getter gives the stored byte.
            Assert.Equal(OK, sdk.msr_setSwipeEncryption(1));
            Assert.Equal(OK, sdk.msr_getSwipeEncryption(ref v));
            Assert.Equal(4, v);
            Assert.Equal(OK, sdk.msr_setSwipeForcedEncryptionOption(true, false, true, false));
            Assert.Equal(OK, sdk.msr_getSwipeForcedEncryptionOption(ref v));
            // (true, false, true, false) reads back as 0x0A.
            Assert.Equal(0x0A, v);
            Assert.Equal(OK, sdk.msr_setSwipeMaskOption(true, true, true));
            Assert.Equal(OK, sdk.msr_getSwipeMaskOption(ref v));
            // All three mask flags set read back as 0x0E.
            Assert.Equal(0x0E, v);
        }

        [Fact]
        public void WhiteListIsStored()
        {
            byte[] list = null;
            Assert.Equal(OK, sdk.msr_RetrieveWhiteList(ref list));
            // Before anything is set, retrieval succeeds and returns null.
            Assert.Null(list);
            Assert.Equal(OK, sdk.msr_setWhiteList(new byte[] { 0x41, 0x42, 0x43 }, null));
            Assert.Equal(OK, sdk.msr_RetrieveWhiteList(ref list));
            Assert.Equal(new byte[] { 0x41, 0x42, 0x43 }, list);
            // The caller's MAC follows the list.
            Assert.Equal(OK, sdk.msr_setWhiteList(new byte[] { 0x44 }, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }));
            // The last frame sent ends with the list byte 44 and then the eight MAC bytes, 01 to
            // 08.
            Assert.Equal("80660001440102030405060708", Common.getHexStringFromBytes(reader.Received.Last()));
        }

        [Fact]
        public void SwitchToKeyboardModeReconnectsAsKB()
        {
            Assert.Equal(OK, sdk.msr_switchUSBInterfaceMode(true));
            Assert.True(reader.KB);
            Assert.Equal(IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_KB, IDT_Device.getDeviceType());
            // The static IDTech_msr entry point can switch back, and the device type follows the
            // switch both ways.
            Assert.Equal(OK, Augusta_msr.IDTech_msr.msr_switchUSBInterfaceMode(false));
            Assert.Equal(IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA, IDT_Device.getDeviceType());
        }

        [Fact]
        public void CardFrameParsing()
        {
            IDTTransactionData card = new IDTTransactionData(null);
            // Track 2 is empty here, so its encrypted field must stay null while tracks 1 and 3
            // are filled.
            byte[] frame = reader.CardFrame("%B1^A^1?", "", ";1=1?");
            Assert.True(Common.parserEnhancedEncryptionMSRFormat(card, frame, false));
            Assert.Equal(EVENT_TRANSACTION_DATA_Types.TRANSACTION_DATA_EVENT_MSR_DATA, card.Event);
            Assert.Equal(";1=1?", card.msr_track3);
            Assert.Null(card.msr_encTrack2);
            // The encrypted track 3 is as long as the 5-character plain ";1=1?", and the track 2
            // hash is 20 bytes.
            Assert.Equal(5, card.msr_encTrack3.Length);
            Assert.Equal(20, card.msr_hashTrack2.Length);
            byte[] noEtx = (byte[])frame.Clone();
            noEtx[noEtx.Length - 1] = 0;
            byte[] lengthWrong = (byte[])frame.Clone();
            // Lowering the length byte at index 2 by one makes the length the frame announces
            // disagree with its real size.
            lengthWrong[2]--;
            byte[] hashesMissing = { 0x02, 0x00, 0x04, 0, 0, 0, 0x08, 0x03 };
            byte[] byteLeftOver = { 0x02, 0x00, 0x05, 0, 0, 0, 0, 0xAA, 0x03 };
            // Each damaged frame, and null, must return false rather than throw.
            foreach (byte[] bad in new[] { noEtx, lengthWrong, hashesMissing, byteLeftOver, null })
                Assert.False(Common.parserEnhancedEncryptionMSRFormat(new IDTTransactionData(null), bad, false));
        }

        [Fact]
        public void NoReaderGivesNoDeviceConnect()
        {
            // With every device closed, each call below must return NO_DEVICE_CONNECT before it
            // tries to send anything.
            Profile.closeAllDevices();
            IDTTransactionData card = null;
            byte v = 0;
            Assert.Equal(RETURN_CODE.RETURN_CODE_NO_DEVICE_CONNECT, sdk.msr_startMSRSwipe(5));
            Assert.Equal(RETURN_CODE.RETURN_CODE_NO_DEVICE_CONNECT, sdk.msr_cancelMSRSwipe());
            Assert.Equal(RETURN_CODE.RETURN_CODE_NO_DEVICE_CONNECT, sdk.msr_setMSRTrack(1));
            Assert.Equal(RETURN_CODE.RETURN_CODE_NO_DEVICE_CONNECT, sdk.msr_getSetting(0x17, ref v));
            Assert.Equal(RETURN_CODE.RETURN_CODE_NO_DEVICE_CONNECT, sdk.msr_getMSRData(ref card));
        }
    }
}
