/*
 * Checks connection handling. With a reader attached, the firmware version is read and the Sending
 * and Receiving states are raised. With no listener on the port, the connect attempt reports
 * ConnectionFailed, and a later call returns RETURN_CODE_UNSUPPORTED.
 */
using System;
using IDTechSDK;
using Xunit;

namespace IDTechSDK.Tests
{
    public class ConnectionTests : ReaderTest
    {
        [Fact]
        public void FirmwareVersionComesFromTheReader()
        {
            reader.FirmwareVersion = "Augusta FW V9.99.123";
            string version = "";
            // Device calls report success as RETURN_CODE_DO_SUCCESS rather than SDK_OK.
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, sdk.device_getFirmwareVersion(ref version));
            Assert.Equal("Augusta FW V9.99.123", version);
            Assert.True(waitFor(DeviceState.Sending) && waitFor(DeviceState.Receiving));
        }
    }

    public class NoReaderTests
    {
        [Fact]
        public void NoReaderGivesConnectionFailed()
        {
            // This test expects nothing to be listening on the port given by freePort.
            IDTechComm.ReaderPort = ReaderTest.freePort();
            bool failed = false;
            var done = new System.Threading.ManualResetEvent(false);
            IDT_Augusta.setCallback((t, state, d, c, e, r) =>
            {
                if (state == DeviceState.ConnectionFailed) { failed = true; done.Set(); }
                // Connected also releases the wait, so a connection that wrongly succeeds fails at
                // once on failed instead of timing out.
                if (state == DeviceState.Connected) done.Set();
            });
            Assert.True(done.WaitOne(5000));
            Assert.True(failed);
            string version = "";
            Assert.Equal(RETURN_CODE.RETURN_CODE_UNSUPPORTED, IDT_Augusta.SharedController.device_getFirmwareVersion(ref version));
        }
    }
}
