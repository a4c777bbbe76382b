/*
 * Tests the reader-configuration calls of sdk against the simulated reader from ReaderTest. Most
 * tests set a value, read it back, and compare it with what was sent or with the reader's own
 * state in reader.Hid. The error paths are checked too. A value the reader refuses must come back
 * as its HidSettings.Refused status. A value the SDK rejects itself must return
 * SDK_REQUEST_INVALID without sending anything. A disconnected reader gives NO_DEVICE_CONNECT, and
 * an old-firmware reader gives SDK_OPER_NA.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IDTechSDK;
using ReaderStandIn;
using Xunit;

namespace IDTechSDK.Tests
{
    /// <summary>Augusta_config (reader settings, HID mode) against the stand-in.</summary>
    public class ConfigTests : ReaderTest
    {
        /// <summary>
        /// The config calls report success as SDK_OK, while the device and EMV tests expect
        /// RETURN_CODE_DO_SUCCESS.
        /// </summary>
        const RETURN_CODE OK = RETURN_CODE.SDK_OK;
        /// <summary>
        /// The reader's refusal status is cast straight to a RETURN_CODE, so these tests expect the
        /// SDK to pass the reader's status through unchanged as the return value.
        /// </summary>
        const RETURN_CODE refused = (RETURN_CODE)Reader.HidSettings.Refused;

        [Fact]
        public void ModelAndSerialNumberComeFromTheReader()
        {
            string model = "", serial = "";
            // Both values are compared with fields held by the reader, so the reply must reach the
            // ref strings without change.
            Assert.Equal(OK, sdk.config_getModelNumber(ref model));
            Assert.Equal(reader.Hid.ModelNumber, model);
            Assert.Equal(OK, sdk.config_getSerialNumber(ref serial));
            Assert.Equal(reader.SerialNumber, serial);
        }

        [Fact]
        public void KeySlotsAreSetAndReadBack()
        {
            int pin = 0, data = 0;
            Assert.Equal(OK, sdk.config_setPINKeySlot(20));
            Assert.Equal(OK, sdk.config_getPINKeySlot(ref pin));
            Assert.Equal(OK, sdk.config_setDataKeySlot(11));
            Assert.Equal(OK, sdk.config_getDataKeySlot(ref data));
            // Both slots are compared in one assertion, so a failure shows the two values side by
            // side.
            Assert.Equal(new[] { 20, 11 }, new[] { pin, data });
        }

        [Fact]
        public void KeySlotStatusAndInfoComeFromTheLoadedKeys()
        {
            byte[] status = null, info = null;
            Assert.Equal(OK, sdk.config_getStatusKeySlots(ref status));
            // The first three status bytes and the 25-byte length follow the keys the reader has
            // loaded.
            Assert.Equal(new byte[] { 1, 1, 0 }, status.Take(3));
            Assert.Equal(25, status.Length);
            // With mode 4 the slot argument 0 is not what comes back: the reply is slot 10's
            // entry, prefixed by its slot number.
            Assert.Equal(OK, sdk.config_getKeySlotInfo(4, 0, ref info));
            Assert.Equal(new byte[] { 10 }.Concat(reader.Hid.KeySlots[10]), info);
            // With mode 5 the named slot 11 is returned, again prefixed by its number.
            Assert.Equal(OK, sdk.config_getKeySlotInfo(5, 11, ref info));
            Assert.Equal(new byte[] { 11 }.Concat(reader.Hid.KeySlots[11]), info);
        }

        [Fact]
        public void MACAddresses()
        {
            byte[] eth = null, wifi = null, ble = null, mac = { 0x02, 0x11, 0x22, 0x33, 0x44, 0x55 };
            Assert.Equal(OK, sdk.config_setEthernetMACAddress(mac));
            Assert.Equal(OK, sdk.config_getEthernetMACAddress(ref eth));
            Assert.Equal(OK, sdk.config_getWiFiMACAddress(ref wifi));
            Assert.Equal(OK, sdk.config_getBLEMACAddress(ref ble));
            // Only the Ethernet address is set, so the WiFi and BLE readings must equal the
            // reader's own MAC[1] and MAC[2].
            Assert.Equal(new[] { mac, reader.Hid.MAC[1], reader.Hid.MAC[2] }, new[] { eth, wifi, ble });
        }

        [Fact]
        public void BluetoothParametersReachTheReader()
        {
            // The second string is checked by the reader: "000000" is accepted here, while
            // "999999" is refused in RefusedValuesGiveTheirErrors. Only the name and the third
            // string are stored where the test can see them.
            Assert.Equal(OK, sdk.config_setBluetoothParameters("Counter 2", "000000", "123456"));
            Assert.Equal("Counter 2", reader.Hid.BluetoothName);
            Assert.Equal("123456", reader.Hid.BluetoothPassword);
        }

        [Fact]
        public void NetworkConfigurationIsSetAndReadBack()
        {
            bool isStatic = false;
            string a = "", s = "", g = "", d = "";
            Assert.Equal(OK, sdk.config_setNetworkConfiguration(true, "10.0.0.7", "255.0.0.0", "10.0.0.1", "10.0.0.2"));
            Assert.Equal(OK, sdk.config_getNetworkConfiguration(ref isStatic, ref a, ref s, ref g, ref d));
            Assert.True(isStatic);
            Assert.Equal(new[] { "10.0.0.7", "255.0.0.0", "10.0.0.1", "10.0.0.2" }, new[] { a, s, g, d });
            // Switching to dynamic addressing takes nulls for the four addresses, and afterwards
            // only isStatic is asserted.
            Assert.Equal(OK, sdk.config_setNetworkConfiguration(false, null, null, null, null));
            Assert.Equal(OK, sdk.config_getNetworkConfiguration(ref isStatic, ref a, ref s, ref g, ref d));
            Assert.False(isStatic);
        }

        [Fact]
        public void WifiConfigurationIsSetAndReadBack()
        {
            // mode starts at 9 and ssid at "none" so that an unwritten value can be told apart
            // from a written one.
            byte mode = 9;
            string ssid = "none", pw = "", a = "", s = "", g = "";
            // never configured: an empty reply leaves the values as they were
            Assert.Equal(OK, sdk.config_getWifiConfig(ref mode, ref ssid, ref pw, ref a, ref s, ref g));
            Assert.Equal("none", ssid);
            // The mode is passed as the hex text "02" and must read back as the byte 2.
            Assert.Equal(OK, sdk.config_setWifiConfig("02", "shop", "secret12", "10.1.1.9", "255.255.0.0", "10.1.1.1"));
            Assert.Equal(OK, sdk.config_getWifiConfig(ref mode, ref ssid, ref pw, ref a, ref s, ref g));
            Assert.Equal(2, mode);
            Assert.Equal(new[] { "shop", "secret12", "10.1.1.9", "255.255.0.0", "10.1.1.1" }, new[] { ssid, pw, a, s, g });
        }

        [Fact]
        public void WirelessWorkModeIsSetAndReadBack()
        {
            byte mode = 0;
            // As with WiFi, the text "03" reads back as the byte 3.
            Assert.Equal(OK, sdk.config_setWirelessWorkMode("03"));
            Assert.Equal(OK, sdk.config_getWirelessWorkMode(ref mode));
            Assert.Equal(3, mode);
        }

        [Fact]
        public void MaskingIsSetAndReadBack()
        {
            byte pre = 0, post = 0, ascii = 0, hex = 0;
            // exp starts true, so reading false below shows the default was written.
            bool exp = true;
            // never set: the reply has no DF803F and the defaults are given
            Assert.Equal(OK, sdk.config_getMasking(ref pre, ref post, ref ascii, ref hex, ref exp));
            Assert.Equal(new byte[] { 6, 4, 8, 0x10 }, new[] { pre, post, ascii, hex });
            Assert.False(exp);
            // The mask character is given as ASCII '*', which must come back as the same byte.
            Assert.Equal(OK, sdk.config_setMasking(4, 2, (byte)'*', 0x0F, true));
            Assert.Equal(OK, sdk.config_getMasking(ref pre, ref post, ref ascii, ref hex, ref exp));
            Assert.Equal(new byte[] { 4, 2, (byte)'*', 0x0F }, new[] { pre, post, ascii, hex });
            Assert.True(exp);
        }

        [Fact]
        public void TrackFormatIsSetAndReadBack()
        {
            byte option = 0;
            Assert.Equal(OK, sdk.config_setTrackFormat(3));
            Assert.Equal(OK, sdk.config_getTrackFormat(ref option));
            Assert.Equal(3, option);
        }

        [Fact]
        public void WhiteListIsSetAndReadBack()
        {
            // a KSN entry (FF), then plain entries; 130 bytes in all, so the length is 81 82
            byte[] ksn = Hex.Bytes("FFFF9876543210E00001"), big = Enumerable.Repeat((byte)0x30, 103).ToArray();
            // The blob is 4 header bytes, the 10-byte KSN, 6 more bytes, a 5-byte entry (01, 03,
            // then 3 bytes) and a 2-byte head with 103 bytes: 4+10+6+5+2+103 = 130.
            byte[] blob = new byte[] { 0xFF, 10, 17, 0 }.Concat(ksn).Concat(Hex.Bytes("000001020304"))
                .Concat(Hex.Bytes("0103414243")).Concat(new byte[] { 0x02, 103 }).Concat(big).ToArray();
            Dictionary<string, string> list = null;
            Assert.Equal(OK, sdk.config_setWhiteList(blob));
            Assert.Equal(OK, sdk.config_getWhiteList(ref list));
            // The KSN entry becomes a key with the value "01020304". Each plain entry becomes a
            // key of its hex bytes with an empty value, including the 103-byte one.
            Assert.Equal(new Dictionary<string, string> { { Hex.Text(ksn), "01020304" }, { "414243", "" }, { Hex.Text(big), "" } }, list);
        }

        [Fact]
        public void ClockRunsAndIsSet()
        {
            int y = 0, mo = 0, d = 0, h = 0, mi = 0;
            Assert.Equal(OK, sdk.config_getDate(ref y, ref mo, ref d));
            // The reader's clock starts at the current date, which getDate reports as year, month
            // and day.
            Assert.Equal(DateTime.Today, new DateTime(y, mo, d));
            // The year is given as two digits: 25 is read back as 2025 below.
            Assert.Equal(OK, sdk.config_setDate(25, 6, 30));
            Assert.Equal(OK, sdk.config_setTime(13, 45));
            Assert.Equal(OK, sdk.config_getDate(ref y, ref mo, ref d));
            Assert.Equal(OK, sdk.config_getTime(ref h, ref mi));
            Assert.Equal(new[] { 2025, 6, 30, 13, 45 }, new[] { y, mo, d, h, mi });
            // no reader to answer: the error comes back, not an exception
            reader.Disconnect();
            // The test waits for the Disconnected state first, so the next calls meet no device
            // instead of racing the disconnect.
            Assert.True(waitFor(DeviceState.Disconnected));
            Assert.Equal(RETURN_CODE.RETURN_CODE_NO_DEVICE_CONNECT, sdk.config_setDate(25, 7, 1));
            Assert.Equal(RETURN_CODE.RETURN_CODE_NO_DEVICE_CONNECT, sdk.config_getDate(ref y, ref mo, ref d));
        }

        [Fact]
        public void LEDAndBeeperControlAreSetAndReadBack()
        {
            // msr and beeper start true and icc starts false, the opposite of the expected
            // results, so each must be written by the getters.
            bool msr = true, icc = false, beeper = true;
            Assert.Equal(OK, sdk.config_setLEDController(false, true));
            Assert.Equal(OK, sdk.config_getLEDController(ref msr, ref icc));
            Assert.Equal(OK, sdk.config_setBeeperController(false));
            Assert.Equal(OK, sdk.config_getBeeperController(ref beeper));
            Assert.Equal(new[] { false, true, false }, new[] { msr, icc, beeper });
            // the 8-byte error frame: the code in its last two bytes
            reader.Answer("9500", cmd => Hex.Bytes("0000000095010C16"));
            // reader.Answer replaces the reply to commands starting 9500 with this frame. The set
            // call must then return the code the frame carries, which the test expects to equal
            // refused.
            Assert.Equal(refused, sdk.config_setLEDController(true, true));
        }

        [Fact]
        public void EncryptionControlIsSetAndReadBack()
        {
            bool msr = false, icc = false;
            Assert.Equal(OK, sdk.config_setEncryptionControl(true, true));
            Assert.Equal(OK, sdk.config_getEncryptionControl(ref msr, ref icc));
            Assert.True(msr && icc);
            // A second round with icc false shows both flags are carried separately.
            Assert.Equal(OK, sdk.config_setEncryptionControl(true, false));
            Assert.Equal(OK, sdk.config_getEncryptionControl(ref msr, ref icc));
            Assert.True(msr && !icc);
        }

        [Fact]
        public void BaudRateIsSetAndReadBackAsItsIndex()
        {
            int baud = 0;
            Assert.Equal(OK, sdk.config_setBaudRate(0x4B));
            Assert.Equal(OK, sdk.config_getBaudRate(ref baud));
            // The rate reads back as an offset from 0x48: 0x4B - 0x48 = 3.
            Assert.Equal(0x4B - 0x48, baud);
        }

        [Fact]
        public void SwipeAndDoneAreSetAndReadBack()
        {
            byte swipe = 0, done = 0, delay = 0;
            Assert.Equal(OK, sdk.config_setSwipeandDone(1, 0, 5));
            Assert.Equal(OK, sdk.config_getSwipeandDone(ref swipe, ref done, ref delay));
            Assert.Equal(new byte[] { 1, 0, 5 }, new[] { swipe, done, delay });
        }

        [Fact]
        public void RefusedValuesGiveTheirErrors()
        {
            byte[] info = null;
            // The count of received commands is taken first, so the next two SDK-side rejections
            // can be shown to have sent nothing.
            int sent = reader.Received.Count;
            // Slot 20 was accepted above, while 35 is rejected by the SDK.
            Assert.Equal(RETURN_CODE.SDK_REQUEST_INVALID, sdk.config_setPINKeySlot(35));
            // Mode 3 is rejected locally, whatever the slot.
            Assert.Equal(RETURN_CODE.SDK_REQUEST_INVALID, sdk.config_getKeySlotInfo(3, 11, ref info));
            Assert.Equal(sent, reader.Received.Count);
            // These four reach the reader and are refused there: key slot 30, password "999999",
            // February 30, and baud byte 0x51.
            Assert.Equal(refused, sdk.config_getKeySlotInfo(5, 30, ref info));
            Assert.Equal(refused, sdk.config_setBluetoothParameters("Counter", "999999", "123456"));
            Assert.Equal(refused, sdk.config_setDate(25, 2, 30));
            Assert.Equal(refused, sdk.config_setBaudRate(0x51));
        }

        [Fact]
        public void AnOlderFirmwareAnswersNotAvailable()
        {
            // OldFirmware makes the reader answer as an older firmware would. Getters and a setter
            // alike must then report SDK_OPER_NA.
            reader.Hid.OldFirmware = true;
            int y = 0, m = 0, d = 0;
            byte option = 0;
            Dictionary<string, string> list = null;
            Assert.Equal(RETURN_CODE.SDK_OPER_NA, sdk.config_getDate(ref y, ref m, ref d));
            Assert.Equal(RETURN_CODE.SDK_OPER_NA, sdk.config_getTrackFormat(ref option));
            Assert.Equal(RETURN_CODE.SDK_OPER_NA, sdk.config_setMasking(4, 4, 0x2A, 0x0F, false));
            Assert.Equal(RETURN_CODE.SDK_OPER_NA, sdk.config_getWhiteList(ref list));
        }
    }
}
