/*
 * Runs the shared fixture with the Reader in KB mode and checks the SDK's config calls. Most tests
 * write a value through the SDK and read it back, or set a Reader property and check how the SDK
 * parses the reply. The rest check that arguments the SDK refuses never reach the reader, that
 * reader refusals come back as its error code, and how replies with missing or short data are
 * handled. reader.Received holds the frames the reader got, which lets tests check requests byte
 * by byte or count them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IDTechSDK;
using ReaderStandIn;
using Xunit;

namespace IDTechSDK.Tests
{
    /// <summary>Reader settings in KB mode (Augusta_KB_config), through IDT_Augusta.SharedController.</summary>
    public class KBConfigTests : ReaderTest
    {
        const RETURN_CODE OK = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        /// <summary>
        /// The reader's refusal code as the SDK returns it.
        /// </summary>
        const RETURN_CODE Refused = (RETURN_CODE)Reader.Refused;

        /// <summary>
        /// Passes true so the fixture builds the Reader in KB mode.
        /// </summary>
        public KBConfigTests() : base(true) { }

        [Fact]
        public void ModelNumberIsTheReadersAndGoesThroughTheKBPart()
        {
            reader.Model = "Augusta KB model 42";
            string model = "";
            Assert.Equal(OK, sdk.config_getModelNumber(ref model));
            Assert.Equal("Augusta KB model 42", model);
            // The last frame the reader received must be exactly this request.
            Assert.Equal("000200050400", Common.getHexStringFromBytes(reader.Received.Last()));
        }

        [Fact]
        public void PINKeySlotSetThenGet()
        {
            int slot = 0;
            Assert.Equal(OK, sdk.config_setPINKeySlot(10));
            Assert.Equal(OK, sdk.config_getPINKeySlot(ref slot));
            Assert.Equal(10, slot);
        }

        [Fact]
        public void DataKeySlotSetThenGet()
        {
            int slot = 0;
            Assert.Equal(OK, sdk.config_setDataKeySlot(3));
            Assert.Equal(OK, sdk.config_getDataKeySlot(ref slot));
            Assert.Equal(3, slot);
        }

        [Fact]
        public void StatusKeySlotsListsTheLoadedSlots()
        {
            reader.KeySlots = new List<byte> { 5, 6 };
            byte[] slots = null;
            Assert.Equal(OK, sdk.config_getStatusKeySlots(ref slots));
            Assert.Equal(new byte[] { 5, 6 }, slots);
        }

        [Fact]
        public void KeySlotInfoOfASlotAndOfTheSlotInUse()
        {
            byte[] info = null;
            Assert.Equal(OK, sdk.config_getKeySlotInfo(2, 3, ref info));
            // With a non-zero second argument, the reply holds both arguments followed by the
            // reader's KSN.
            Assert.Equal(new byte[] { 2, 3 }.Concat(reader.KSN), info);
            reader.PinKeySlot = 10;
            Assert.Equal(OK, sdk.config_getKeySlotInfo(4, 0, ref info));
            // With 0 as the second argument, the second byte is the reader's PinKeySlot and no KSN
            // follows.
            Assert.Equal(new byte[] { 4, 10 }, info);
        }

        [Fact]
        public void EthernetMACSetThenGet()
        {
            byte[] mac = null;
            Assert.Equal(OK, sdk.config_setEthernetMACAddress(new byte[] { 1, 2, 3, 4, 5, 6 }));
            Assert.Equal(OK, sdk.config_getEthernetMACAddress(ref mac));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, mac);
        }

        [Fact]
        public void WiFiAndBLEMACsAreTheReaders()
        {
            byte[] wifi = null, ble = null;
            Assert.Equal(OK, sdk.config_getWiFiMACAddress(ref wifi));
            Assert.Equal(OK, sdk.config_getBLEMACAddress(ref ble));
            // The Wi-Fi and BLE addresses are entries 1 and 2 of the reader's Macs.
            Assert.Equal(reader.Macs[1], wifi);
            Assert.Equal(reader.Macs[2], ble);
        }

        [Fact]
        public void BluetoothSetThenDisable()
        {
            Assert.Equal(OK, sdk.config_setBluetoothParameters("Counter 3", "0000", "4321"));
            // The reader stores the third argument as BtPassword and enables Bluetooth. The second
            // argument is checked, as the refusal test shows with "9999".
            Assert.Equal(new object[] { "Counter 3", "4321", true }, new object[] { reader.BtName, reader.BtPassword, reader.BtEnabled });
            // Passing all nulls turns Bluetooth off.
            Assert.Equal(OK, sdk.config_setBluetoothParameters(null, null, null));
            Assert.False(reader.BtEnabled);
        }

        [Fact]
        public void NetworkStaticThenDHCP()
        {
            bool isStatic = false;
            string a = "", s = "", g = "", d = "";
            Assert.Equal(OK, sdk.config_setNetworkConfiguration(true, "10.0.0.7", "255.0.0.0", "10.0.0.1", "10.0.0.2"));
            Assert.Equal(OK, sdk.config_getNetworkConfiguration(ref isStatic, ref a, ref s, ref g, ref d));
            Assert.Equal(new object[] { true, "10.0.0.7", "255.0.0.0", "10.0.0.1", "10.0.0.2" }, new object[] { isStatic, a, s, g, d });
            Assert.Equal(OK, sdk.config_setNetworkConfiguration(false, null, null, null, null));
            Assert.Equal(OK, sdk.config_getNetworkConfiguration(ref isStatic, ref a, ref s, ref g, ref d));
            // After switching to DHCP the addresses read back are the reader's NetDhcpConfig, not
            // the static ones written before.
            Assert.Equal(new object[] { false }.Concat(reader.NetDhcpConfig), new object[] { isStatic, a, s, g, d });
        }

        [Fact]
        public void WifiSetThenGet()
        {
            byte mode = 0;
            string ssid = "", pw = "", a = "", s = "", g = "";
            Assert.Equal(OK, sdk.config_setWifiConfig("2", "shop", "secret99", "10.1.0.9", "255.255.0.0", "10.1.0.1"));
            Assert.Equal(OK, sdk.config_getWifiConfig(ref mode, ref ssid, ref pw, ref a, ref s, ref g));
            // The mode written as the string "2" reads back as the byte 2.
            Assert.Equal(new object[] { (byte)2, "shop", "secret99", "10.1.0.9", "255.255.0.0", "10.1.0.1" }, new object[] { mode, ssid, pw, a, s, g });
        }

        [Fact]
        public void WirelessWorkModeSetThenGet()
        {
            byte mode = 0;
            Assert.Equal(OK, sdk.config_setWirelessWorkMode("3"));
            Assert.Equal(OK, sdk.config_getWirelessWorkMode(ref mode));
            Assert.Equal(3, mode);
        }

        [Fact]
        public void MaskingSetThenGet()
        {
            byte pre = 0, post = 0, ascii = 0, hex = 0;
            bool exp = false;
            Assert.Equal(OK, sdk.config_setMasking(6, 4, 0x2A, 0x30, true));
            Assert.Equal(OK, sdk.config_getMasking(ref pre, ref post, ref ascii, ref hex, ref exp));
            Assert.Equal(new object[] { (byte)6, (byte)4, (byte)0x2A, (byte)0x30, true }, new object[] { pre, post, ascii, hex, exp });
        }

        [Fact]
        public void TrackFormatSetThenGet()
        {
            byte option = 0;
            Assert.Equal(OK, sdk.config_setTrackFormat(4));
            Assert.Equal(OK, sdk.config_getTrackFormat(ref option));
            Assert.Equal(4, option);
        }

        [Fact]
        public void WhiteListSetThenGet()
        {
            // A plain entry (tag 01) and a masked one (tag 07: masked length 2, then 2 + 2 + 1).
            byte[] blob = Common.getByteArray("0102AABB" + "07020511220033");
            Dictionary<string, string> list = null;
            Assert.Equal(OK, sdk.config_setWhiteList(blob));
            // The reader stores the blob byte for byte.
            Assert.Equal(blob, reader.WhiteList);
            Assert.Equal(OK, sdk.config_getWhiteList(ref list));
            // The plain entry maps its bytes to an empty value. The masked entry maps its first
            // two bytes to its last byte, both as hex.
            Assert.Equal(new Dictionary<string, string> { { "AABB", "" }, { "1122", "33" } }, list);
        }

        [Fact]
        public void DateSetThenGet()
        {
            int y = 0, m = 0, d = 0;
            Assert.Equal(OK, sdk.config_setDate(28, 2, 29));
            Assert.Equal(OK, sdk.config_getDate(ref y, ref m, ref d));
            // The year is written as two digits and read back as four: 28 gives 2028, where 29
            // February exists.
            Assert.Equal(new[] { 2028, 2, 29 }, new[] { y, m, d });
        }

        [Fact]
        public void TimeIsTheReadersClockUntilSet()
        {
            int h = -1, m = -1;
            // The clock is sampled before the call, so the SDK's time may be equal or one minute
            // later.
            DateTime now = reader.Clock;
            Assert.Equal(OK, sdk.config_getTime(ref h, ref m));
            // The minute difference is taken modulo 1440 to allow for midnight. At 23:59 with an
            // SDK answer of 00:00, (0 - 1439 + 1440) % 1440 = 1.
            Assert.InRange((h * 60 + m - now.Hour * 60 - now.Minute + 1440) % 1440, 0, 1);
            Assert.Equal(OK, sdk.config_setTime(13, 45));
            Assert.Equal(OK, sdk.config_getTime(ref h, ref m));
            Assert.Equal(new[] { 13, 45 }, new[] { h, m });
            // no reader to answer: the error comes back, not an exception
            reader.Disconnect();
            // Waiting for Disconnected ensures the SDK has seen the loss before the next calls.
            Assert.True(waitFor(DeviceState.Disconnected));
            Assert.Equal(RETURN_CODE.RETURN_CODE_NO_DEVICE_CONNECT, sdk.config_setTime(13, 46));
            Assert.Equal(RETURN_CODE.RETURN_CODE_NO_DEVICE_CONNECT, sdk.config_getTime(ref h, ref m));
        }

        [Fact]
        public void SerialNumberIsTheReadersLastSix()
        {
            string serial = "";
            Assert.Equal(OK, sdk.config_getSerialNumber(ref serial));
            Assert.Equal("000001", serial);
        }

        [Fact]
        public void LEDControllerSetThenGet()
        {
            bool msr = true, icc = false;
            Assert.Equal(OK, sdk.config_setLEDController(false, true));
            Assert.Equal(OK, sdk.config_getLEDController(ref msr, ref icc));
            Assert.Equal(new[] { false, true }, new[] { msr, icc });
        }

        [Fact]
        public void BeeperControllerSetThenGet()
        {
            bool firmware = true;
            Assert.Equal(OK, sdk.config_setBeeperController(false));
            Assert.Equal(OK, sdk.config_getBeeperController(ref firmware));
            Assert.False(firmware);
        }

        [Fact]
        public void EncryptionControlSetThenGet()
        {
            bool msr = true, icc = false;
            Assert.Equal(OK, sdk.config_setEncryptionControl(false, true));
            Assert.Equal(OK, sdk.config_getEncryptionControl(ref msr, ref icc));
            Assert.Equal(new[] { false, true }, new[] { msr, icc });
        }

        [Fact]
        public void BaudRateSetThenGetItsIndex()
        {
            int baud = 0;
            Assert.Equal(OK, sdk.config_setBaudRate(9600));
            Assert.Equal(OK, sdk.config_getBaudRate(ref baud));
            // The rate is read back as an index: 9600 gives 3.
            Assert.Equal(3, baud);
        }

        [Fact]
        public void SwipeAndDoneSetThenGet()
        {
            byte swipe = 9, done = 9, delay = 9;
            Assert.Equal(OK, sdk.config_setSwipeandDone(1, 0, 4));
            Assert.Equal(OK, sdk.config_getSwipeandDone(ref swipe, ref done, ref delay));
            Assert.Equal(new byte[] { 1, 0, 4 }, new[] { swipe, done, delay });
        }

        [Fact]
        public void ValuesTheCodeRefusesAreNotSent()
        {
            byte[] info = null;
            // Every call below must fail inside the SDK, so the count of frames the reader
            // received must not change.
            int count = reader.Received.Count;
            Assert.Equal(RETURN_CODE.DLL_ARG_ERROR, sdk.config_setPINKeySlot(0));
            Assert.Equal(RETURN_CODE.DLL_ARG_ERROR, sdk.config_getKeySlotInfo(4, 1, ref info));
            Assert.Equal(RETURN_CODE.DLL_ARG_ERROR, sdk.config_setBluetoothParameters("x", "12", "1234"));
            Assert.Equal(RETURN_CODE.DLL_ARG_ERROR, sdk.config_setMasking(9, 0, 0x2A, 0x30, false));
            Assert.Equal(RETURN_CODE.DLL_ARG_ERROR, sdk.config_setTrackFormat(6));
            Assert.Equal(RETURN_CODE.DLL_ARG_ERROR, sdk.config_setDate(100, 1, 1));
            Assert.Equal(RETURN_CODE.DLL_ARG_ERROR, sdk.config_setSwipeandDone(2, 0, 0));
            Assert.Equal(count, reader.Received.Count);
        }

        [Fact]
        public void ReaderRefusalsGiveItsErrorCodeInEachLayout()
        {
            Assert.Equal(Refused, sdk.config_setPINKeySlot(7));                              // no key in slot 7
            Assert.Equal(Refused, sdk.config_setBluetoothParameters("Counter", "9999", "1234")); // wrong password
            Assert.Equal(Refused, sdk.config_setWhiteList(new byte[0]));                      // nothing to write
            Assert.Equal(Refused, sdk.config_setDate(23, 2, 30));                              // no such day
            Assert.Equal(Refused, sdk.config_setBaudRate(1234));                               // no such rate
            // After these refusals a valid rate is still accepted.
            Assert.Equal(OK, sdk.config_setBaudRate(115200));
        }

        [Fact]
        public void RepliesWithoutValuesKeepDefaults()
        {
            // The starting values differ from the expected ones, so the test shows which outputs
            // are written and which are left alone.
            byte pre = 1, post = 1, ascii = 1, hex = 1, mode = 7;
            bool exp = true, msr = false, icc = true;
            string ssid = "keep", pw = "", a = "", s = "", g = "", serial = "";
            Assert.Equal(OK, sdk.config_getMasking(ref pre, ref post, ref ascii, ref hex, ref exp));
            // A masking reply without values overwrites all five outputs with these values.
            Assert.Equal(new object[] { (byte)0, (byte)0, (byte)0x17, (byte)0x20, false }, new object[] { pre, post, ascii, hex, exp });
            Assert.Equal(OK, sdk.config_getWifiConfig(ref mode, ref ssid, ref pw, ref a, ref s, ref g));
            // The Wi-Fi mode and SSID keep the caller's values.
            Assert.Equal(new object[] { (byte)7, "keep" }, new object[] { mode, ssid });
            reader.SerialNumber = "AUG000000";
            Assert.Equal(OK, sdk.config_getSerialNumber(ref serial));
            // For this reader serial the SDK returns this fixed string, not the last six
            // characters of the serial.
            Assert.Equal("6240-15-21239000123456", serial);
            reader.Encryption = new byte[] { 3 };
            Assert.Equal(OK, sdk.config_getEncryptionControl(ref msr, ref icc));
            // An encryption byte of 3 reads back as both flags true.
            Assert.Equal(new[] { true, true }, new[] { msr, icc });
        }

        [Fact]
        public void ShortRepliesAreErrorsOrKeepValues()
        {
            reader.Model = "Augusta";
            string model = "";
            // A model string this short is an error rather than a result.
            Assert.Equal(RETURN_CODE.IDG_RETURN_CODE_ERROR, sdk.config_getModelNumber(ref model));
            reader.KB = false; // the reader no longer knows KB commands and answers FF
            bool msr = false, icc = false;
            byte option = 9, swipe = 9, done = 9, delay = 9;
            Assert.Equal(RETURN_CODE.IDG_RETURN_CODE_ERROR, sdk.config_getLEDController(ref msr, ref icc));
            Assert.Equal(RETURN_CODE.IDG_RETURN_CODE_ERROR, sdk.config_getTrackFormat(ref option));
            Assert.Equal(OK, sdk.config_getSwipeandDone(ref swipe, ref done, ref delay));
            // Track format failed and swipe-and-done succeeded, yet all four outputs keep their
            // starting 9.
            Assert.Equal(new byte[] { 9, 9, 9, 9 }, new[] { option, swipe, done, delay });
        }
    }
}
