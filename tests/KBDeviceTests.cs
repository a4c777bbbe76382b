/*
 * Tests the reader's device functions in keyboard mode through the SDK, each against a simulated
 * reader whose fields the test sets beforehand or reads afterwards. Each test changes something on
 * the reader object, calls an sdk method, and checks both the return code and the reader's
 * recorded state. The firmware test sets a process-wide task-fault handler and polls a callback
 * list filled from other threads. It also runs several updates in order, because each later step
 * depends on the reader state the earlier one leaves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using IDTechSDK;
using Xunit;

namespace IDTechSDK.Tests
{
    /// <summary>005 (device functions, KB mode) against a KB-mode stand-in.</summary>
    public class KBDeviceTests : ReaderTest
    {
        /// <summary>
        /// Passing true to the base constructor is what puts these tests in keyboard mode; MsrTests
        /// uses the default constructor and runs in HID mode instead.
        /// </summary>
        public KBDeviceTests() : base(true) { }

        [Fact]
        public void FirmwareVersionShortReplyIsAnError()
        {
            string version = "";
            // A version string as short as "V2" is rejected as a malformed answer rather than
            // returned.
            reader.FirmwareVersion = "V2";
            Assert.Equal(RETURN_CODE.RETURN_CODE_ANSWER_ERROR, sdk.device_getFirmwareVersion(ref version));
        }

        [Fact]
        public void BootloaderVersion()
        {
            reader.BootloaderVersion = "Augusta BL V1.23.456";
            string version = "";
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.device_getBootloaderVersion(ref version));
            Assert.Equal("Augusta BL V1.23.456", version);
        }

        [Fact]
        public void RT1050FirmwareVersion()
        {
            reader.RT1050Version = "RT1050 FW V03.22.0001";
            string version = "";
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.device_getRT1050FirmwareVersion(ref version));
            Assert.Equal("RT1050 FW V03.22.0001", version);
        }

        [Fact]
        public void VersionsInfo()
        {
            SpectrumInfoExt info = null;
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.device_getVersions(ref info));
            // The first 13 bytes of info.data come before the text, so only the rest is read as
            // ASCII. It must hold the three versions in order, joined by ';', with nothing else.
            Assert.Equal(reader.FirmwareVersion + ";" + reader.BootloaderVersion + ";" + reader.RT1050Version, Encoding.ASCII.GetString(info.data, 13, info.data.Length - 13));
        }

        [Fact]
        public void DeviceTimeIsTheReadersClock()
        {
            DateTime time = DateTime.MinValue;
            // Date arguments are two-digit year, month, day, so (27, 11, 2) must read back as
            // 2027-11-02, and (21, 40) as 21:40.
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.config_setDate(27, 11, 2));
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.config_setTime(21, 40));
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.device_getDeviceTime(ref time));
            // The returned time must be marked UTC, not merely hold the right digits.
            Assert.Equal(DateTimeKind.Utc, time.Kind);
            Assert.Equal("2027-11-02 21:40", time.ToString("yyyy-MM-dd HH:mm"));
        }

        [Fact]
        public void PAESetThenGet()
        {
            string response = "";
            // A name=value string sets a value and gets "OK"; the bare name then returns the value
            // that was stored.
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.device_sendPAE("MODE=3", ref response, 1000));
            Assert.Equal("OK", response);
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.device_sendPAE("MODE", ref response, 1000));
            Assert.Equal("3", response);
        }

        [Fact]
        public void CardNotificationOverIPOnly()
        {
            // Notifications are refused until the static connection type says IP. This setting is
            // shared by the whole process, not kept per test.
            Assert.Equal(RETURN_CODE.RETURN_CODE_UNSUPPORTED, sdk.device_cardNotification(true, 5, true));
            IDT_Device._connectionType = IDT_DEVICE_ConnectionType.conn_IP;
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.device_cardNotification(true, 5, true));
            Assert.Equal(5, reader.NotificationOption);
            Assert.True(reader.NotificationCaptureMSR);
            Assert.True(IDTechComm.currentComm("").hasNotifications);
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.device_cardNotification(false, 5, false));
            // Disabling resets the option to 0 even though 5 is still passed in, and it clears the
            // flag on the current comm object.
            Assert.Equal(0, reader.NotificationOption);
            Assert.False(IDTechComm.currentComm("").hasNotifications);
            // A 13-byte error frame with 1E at byte 12 carries no code.
            reader.Answer("5290", cmd => ReaderStandIn.Hex.Bytes("52900000000000000000010A1E"));
            // The same enable call that succeeded above now fails, because of the canned reply set
            // on the line before.
            Assert.Equal(RETURN_CODE.RETURN_CODE_ANSWER_ERROR, sdk.device_cardNotification(true, 5, false));
        }

        [Fact]
        public void PINFromLast12AndErrorFrame()
        {
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.device_capturePINFromLast12(4, 12, 30000, "123456789012"));
            Assert.Equal(Tuple.Create(4, 12, 30000, "123456789012"), reader.PinRequest);
            // A PAN that is not all digits is refused with code 0x0A05.
            Assert.Equal((RETURN_CODE)0x0A05, sdk.device_capturePINFromLast12(4, 12, 30000, "12345678901A"));
        }

        /// <summary>
        /// Over the link (FW_DEVICE), then an RT1050 image over TFTP: first to an address whose port
        /// does not parse (DO_ERROR), then from an RT1050 before V03.21 (refused: over USB only),
        /// then to the stand-in's TFTP server (progress, then success about 30 s later, after the
        /// reconnect, with no fault left behind by the finished transfer).
        /// </summary>
        [Fact]
        public void FirmwareUpdate()
        {
            var calls = new List<Tuple<RETURN_CODE, byte[]>>();
            // The callback runs on the SDK's own threads, so both the callback and the poller lock
            // the list.
            FirmwareUpdateCallback cb = (type, data, code) => { lock (calls) calls.Add(Tuple.Create(code, data)); };
            Func<RETURN_CODE, int, bool> seen = (code, seconds) =>
            {
                // Checks every 100 ms for seconds * 10 rounds, so seen(code, 5) gives up after
                // about 5 s. The sleep sits in the loop's iterator, so a hit on the first check
                // returns at once.
                for (int i = 0; i < seconds * 10; i++, System.Threading.Thread.Sleep(100))
                    lock (calls)
                        if (calls.Any(c => c.Item1 == code))
                            return true;
                return false;
            };
            string path = Path.Combine(Path.GetTempPath(), "kbdev_rt1050.bin");
            // 1300 bytes of i * 7 cut to a byte, so the image is not all one value and a wrong
            // byte order would show.
            byte[] image = Enumerable.Range(0, 1300).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(path, image);

            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.device_updateFirmwareType(path, FIRMWARE_TYPE.FW_DEVICE, cb));
            Assert.True(seen(RETURN_CODE.RETURN_CODE_DO_SUCCESS, 5));
            Assert.Equal(image, reader.FirmwareImage);
            reader.FirmwareImage = null;
            calls.Clear();

            // Binding a UDP socket to port 0 gets a free port from the system. The socket is
            // closed again so the reader's TFTP server can take that port.
            UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            reader.TftpPort = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            probe.Close();
            // The call itself succeeds. The unparsable port is only reported later, as DO_ERROR
            // through the callback.
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.device_updateFirmwareType(path, FIRMWARE_TYPE.FW_RT1050, cb, "127.0.0.1:x"));
            Assert.True(seen(RETURN_CODE.RETURN_CODE_DO_ERROR, 5));
            calls.Clear();
            reader.RT1050Version = "RT1050 FW V03.20.0005";
            // An RT1050 older than V03.21 is refused at once, with RESP_INCORRECT as the return
            // value.
            Assert.Equal(RETURN_CODE.RETURN_CODE_RESP_INCORRECT, sdk.device_updateFirmwareType(path, FIRMWARE_TYPE.FW_RT1050, cb, "127.0.0.1:" + reader.TftpPort));
            reader.RT1050Version = "RT1050 FW V03.21.0010";
            var faults = new List<Exception>();
            EventHandler<UnobservedTaskExceptionEventArgs> onFault = (s, e) => { lock (faults) faults.Add(e.Exception.InnerException); };
            // The handler is added before the transfer that succeeds, so any fault from its tasks
            // that nobody observes is collected.
            TaskScheduler.UnobservedTaskException += onFault;

            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.device_updateFirmwareType(path, FIRMWARE_TYPE.FW_RT1050, cb, "127.0.0.1:" + reader.TftpPort));
            Assert.True(seen(RETURN_CODE.RETURN_CODE_DO_SUCCESS, 45));
            Assert.Equal("kbdev_rt1050.bin", reader.FirmwareName);
            Assert.Equal(image, reader.FirmwareImage);
            lock (calls)
            {
                var last = calls.Last(c => c.Item1 == RETURN_CODE.RETURN_CODE_DO_PROGRESS).Item2;
                // The first five bytes of the last progress report must be exactly these values.
                Assert.Equal(new byte[] { 0, 0, 2, 0, 2 }, last.Take(5).ToArray());
                Assert.DoesNotContain(calls, c => c.Item1 == RETURN_CODE.RETURN_CODE_DO_ERROR);
            }
            // Once the transfer is done the device disconnects, and a comm object must still exist
            // afterwards.
            Assert.True(waitFor(DeviceState.Disconnected) && IDTechComm.currentComm("") != null);
            System.Threading.Thread.Sleep(500);
            GC.Collect();
            // Forcing collection and waiting for finalizers makes any faulted task that nobody
            // observed raise UnobservedTaskException now, before the list is checked.
            GC.WaitForPendingFinalizers();
            TaskScheduler.UnobservedTaskException -= onFault;
            lock (faults)
                Assert.Empty(faults);

            reader.FirmwareImage = null;
            calls.Clear();
            // A second TFTP update after the reconnect must also deliver the whole image.
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.device_updateFirmwareType(path, FIRMWARE_TYPE.FW_RT1050, cb, "127.0.0.1:" + reader.TftpPort));
            Assert.True(seen(RETURN_CODE.RETURN_CODE_DO_SUCCESS, 45));
            Assert.Equal(image, reader.FirmwareImage);
        }
    }
}
