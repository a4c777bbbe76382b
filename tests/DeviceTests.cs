/*
 * Tests the device calls of sdk against the reader: clock, card-removal listening, LEDs,
 * indicators, the log and the file system. Each test compares the return code and the state the
 * reader records. File-system failures are expected as one RETURN_CODE built by fileError from the
 * reader's group and status values.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IDTechSDK;
using ReaderStandIn;
using Xunit;

namespace IDTechSDK.Tests
{
    /// <summary>The HID device part (002) through the shared controller against the stand-in.</summary>
    public class DeviceTests : ReaderTest
    {
        const RETURN_CODE OK = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

        /// <summary>
        /// The shift binds tighter than the OR, so FileError fills the byte above the status, which
        /// fills the low byte.
        /// </summary>
        static RETURN_CODE fileError(byte status)
        {
            return (RETURN_CODE)(Reader.FileError << 8 | status);
        }

        [Fact]
        public void SetDateTimeSetsTheReadersClock()
        {
            // The reader's clock is pushed three days off, so landing within three seconds of now
            // shows setDateTime wrote the current time.
            reader.ClockOffset = TimeSpan.FromDays(3);
            Assert.Equal(OK, sdk.device_setDateTime());
            Assert.True(Math.Abs((reader.Clock - DateTime.Now).TotalSeconds) < 3);
            reader.ClockOffset = TimeSpan.FromDays(3);
            // The run is repeated with isSRED set on the current comm profile, and the same
            // outcome is expected.
            Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType, "").isSRED = true;
            Assert.Equal(OK, sdk.device_setDateTime());
            Assert.True(Math.Abs((reader.Clock - DateTime.Now).TotalSeconds) < 3);
        }

        [Fact]
        public void ListenForCardRemovalRaisesCardRemoved()
        {
            reader.Command("insert");
            // _ledStatus is static and is set to 1 here. After the card is removed it must be back
            // at 0.
            IDT_Device._ledStatus = 1;
            // listenForCardRemoval blocks until removal, so it runs on its own task.
            Task listen = Task.Run(() => sdk.device_listenForCardRemoval());
            Thread.Sleep(1200);
            // While the card is still in, no removal event may be recorded, and LED 0 is lit.
            Assert.Null(next(DeviceState.IDT_DEVICE_CARD_REMOVED, 0));
            Assert.Equal(1, reader.LEDs[0][0]);
            reader.Command("remove");
            Assert.True(waitFor(DeviceState.IDT_DEVICE_CARD_REMOVED));
            // After removal the listen call must return within five seconds and LED 0 must be off.
            Assert.True(listen.Wait(5000));
            Assert.Equal(0, reader.LEDs[0][0]);
            Assert.Equal(0, IDT_Device._ledStatus);
        }

        [Fact]
        public void PingAnswers()
        {
            Assert.Equal(OK, sdk.device_pingDevice());
        }

        [Fact]
        public void LedControlSetsTheLed()
        {
            Assert.Equal(OK, sdk.device_controlLED(1, 2, 300, 700));
            Assert.Equal(new[] { 2, 300, 700 }, reader.LEDs[1]);
            // With only a mode, the reader records just [1], with no timing values.
            Assert.Equal(OK, sdk.device_controlLED(1, 1));
            Assert.Equal(new[] { 1 }, reader.LEDs[1]);
            // LED 7 returns the reader's DeviceNoLED status unchanged.
            Assert.Equal((RETURN_CODE)Reader.DeviceNoLED, sdk.device_controlLED(7, 1));
        }

        [Fact]
        public void IndicatorControlSetsTheIndicator()
        {
            Assert.Equal(OK, sdk.device_controlIndicator(2, true));
            Assert.True(reader.Indicators[2]);
            // Indicator 9 returns the reader's 0x0801 status as it stands.
            Assert.Equal((RETURN_CODE)0x0801, sdk.device_controlIndicator(9, true));
        }

        [Fact]
        public void LogReadClearAndEnable()
        {
            string log = null;
            DeviceLogCallback read = data => log = Encoding.ASCII.GetString(data);
            // Logging is off for the insert and on for the removal, so the log holds only "card
            // removed".
            Assert.Equal(OK, sdk.device_logEnable(false));
            reader.Command("insert");
            Assert.Equal(OK, sdk.device_logEnable(true));
            reader.Command("remove");
            Assert.Equal(OK, sdk.device_logRead(read));
            Assert.Equal("card removed", log);
            Assert.Equal(OK, sdk.device_logClear());
            Assert.Equal(OK, sdk.device_logRead(read));
            // After a clear, the callback is still called, with empty data.
            Assert.Equal("", log);
        }

        [Fact]
        public void ExtendedErrorConditionIsSet()
        {
            Assert.Equal(OK, sdk.device_extendedErrorCondition(true));
            Assert.True(reader.ExtendedErrors);
        }

        [Fact]
        public void DirectoriesAreCreatedListedAndDeleted()
        {
            string list = null;
            Assert.Equal(OK, sdk.device_createDirectory("keys"));
            Assert.Equal(OK, sdk.device_listDirectory("", false, false, ref list));
            // Entries are joined by "\n", and directories carry a trailing "/".
            Assert.Equal("data/\nkeys/\nreadme.txt", list);
            Assert.Equal(OK, sdk.device_listDirectory("keys", false, false, ref list));
            // An empty directory lists as "<No Files>".
            Assert.Equal("<No Files>", list);
            Assert.Equal(OK, sdk.device_deleteDirectory("keys"));
            // With the second argument true the listing recurses, which brings in
            // data/terminal.cfg.
            Assert.Equal(OK, sdk.device_listDirectory("", true, false, ref list));
            Assert.Equal("data/\ndata/terminal.cfg\nreadme.txt", list);
            Assert.Equal(fileError(Reader.FileExists), sdk.device_createDirectory("data"));
            Assert.Equal(fileError(Reader.DirectoryNotEmpty), sdk.device_deleteDirectory("data"));
            // With the third argument true this reader reports NoSDCard.
            Assert.Equal(fileError(Reader.NoSDCard), sdk.device_listDirectory("", false, true, ref list));
        }

        [Fact]
        public void DeleteFileRemovesTheFile()
        {
            Assert.Equal(OK, sdk.device_deleteFile("data/terminal.cfg"));
            Assert.DoesNotContain("data/terminal.cfg", reader.FileTree);
            // Deleting the same file again gives the FileNotFound status.
            Assert.Equal(fileError(Reader.FileNotFound), sdk.device_deleteFile("data/terminal.cfg"));
        }
    }
}
