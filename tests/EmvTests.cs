/*
 * Runs the EMV calls of IDT_Augusta.SharedController against the reader. Storage round trips are
 * covered for AIDs, terminal data, CAPKs, CRL, exceptions and logs, along with whole transactions
 * driven through callbacks. The exact frames sent for callback answers are checked, as are the
 * frame parser and hex helper. Tests watch the events list filled by record, waiting with until,
 * result and next, and the raw commands in reader.Received, found by sent. record can also
 * complete a GO_ONLINE result from inside the callback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using IDTechSDK;
using ReaderStandIn;
using Xunit;

namespace IDTechSDK.Tests
{
    /// <summary>003 EMV through IDT_Augusta.SharedController against the stand-in.</summary>
    public class EmvTests : ReaderTest
    {
        const RETURN_CODE OK = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        /// <summary>
        /// Missing items are reported by this code: reading absent terminal data, or removing an
        /// AID twice.
        /// </summary>
        const RETURN_CODE REFUSED = RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID;
        static readonly byte[] Aid = Common.getByteArray("a0000000031010");
        static readonly byte[] AidTlv = Common.getByteArray("9f01065649534130305f2a0208409f09020096");
        static readonly byte[] Terminal = Common.getByteArray("5F3601029F1A0208409F3501219F33036028C89F1C083837363534333231");
        /// <summary>
        /// The first six bytes of Capk are the key's identity for retrieve and remove.
        /// CapksRoundTrip builds a second key that differs only in the sixth byte.
        /// </summary>
        static readonly byte[] Capk = Common.getByteArray("a000000003500101" + new string('1', 40) + "00010001" + "1000" + new string('A', 32));
        /// <summary>When set, the GO_ONLINE result is completed from inside the callback, as the demo does; the answer is kept in completed.</summary>
        byte[] autoComplete;
        /// <summary>
        /// completed is nullable, so Assert.Equal(OK, completed) fails if the callback never
        /// completed anything.
        /// </summary>
        RETURN_CODE? completed;

        public EmvTests()
        {
            // _ledStatus is static and other tests change it, so each EMV test starts from 0.
            IDT_Device._ledStatus = 0;
        }

        protected override void record(IDT_DEVICE_Types type, DeviceState state, byte[] data, IDTTransactionData cardData, EMV_Callback emvCallback, RETURN_CODE code)
        {
            // Completion runs before base.record stores the event, so by the time a test sees
            // GO_ONLINE, completed already holds the answer.
            if (state == DeviceState.TransactionData && autoComplete != null && cardData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CODE_GO_ONLINE)
                completed = sdk.emv_completeTransaction(false, autoComplete, null, null, null);
            base.record(type, state, data, cardData, emvCallback, code);
        }

        Tuple<DeviceState, byte[], IDTTransactionData, EMV_Callback, RETURN_CODE> until(Func<Tuple<DeviceState, byte[], IDTTransactionData, EMV_Callback, RETURN_CODE>, bool> match, int ms = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            // Monitor.Wait releases the lock while waiting, so recording can add events. It wakes
            // on a pulse or when the remaining time is up.
            lock (events)
                while (true)
                {
                    // Each wake scans the whole list from the start, so an event recorded before
                    // the call is found at once.
                    var e = events.FirstOrDefault(match);
                    int left = (int)(end - DateTime.Now).TotalMilliseconds;
                    // Once time runs out, the last scan's result is returned, which is null if
                    // nothing matched.
                    if (e != null || left <= 0)
                        return e;
                    Monitor.Wait(events, left);
                }
        }

        Tuple<DeviceState, byte[], IDTTransactionData, EMV_Callback, RETURN_CODE> result(EMV_RESULT_CODE code)
        {
            // Events are never removed, so a second call with the same code finds the same event.
            return until(e => e.Item1 == DeviceState.TransactionData && e.Item3.emv_resultCode == code);
        }

        static Dictionary<string, string> tags(byte[] tlv) { return Common.processTLVUnencrypted(tlv, true); }

        /// <summary>The n-th command received that starts with prefix (hex), waiting for it up to two seconds.</summary>
        string sent(string prefix, int n = 1)
        {
            // 40 tries 50 ms apart make the two-second wait.
            for (int i = 0; i < 40; i++)
            {
                // The reader appends to Received from its own thread, so the list is read under
                // its lock.
                lock (reader.Received)
                {
                    // Commands are compared as upper-case hex, so prefixes must be written in
                    // upper case.
                    string[] found = reader.Received.Select(Common.getHexStringFromBytes).Where(c => c.StartsWith(prefix)).ToArray();
                    if (found.Length >= n)
                        return found[n - 1];
                }
                Thread.Sleep(50);
            }
            return null;
        }

        /// <summary>Stores the AID and terminal data, starts a transaction with the card seated and waits for the menu request.</summary>
        EMV_Callback startToMenu(int timeout = 5)
        {
            Assert.Equal(OK, sdk.emv_setApplicationData(Aid, AidTlv));
            Assert.Equal(OK, sdk.emv_setTerminalData(Terminal));
            // With the card already seated, no insert step is needed before the menu appears.
            reader.CardSeated = true;
            Assert.Equal(OK, sdk.emv_startTransaction(1.00, 0.00, 2, 0, timeout, null, false));
            var menu = next(DeviceState.EMVCallback);
            Assert.NotNull(menu);
            return menu.Item4;
        }

        [Fact]
        public void TerminalDataRoundTrips()
        {
            byte[] tlv = null;
            // Before any terminal data is stored, and again after removal, the read is refused.
            Assert.Equal(REFUSED, sdk.emv_retrieveTerminalData(ref tlv));
            Assert.Equal(OK, sdk.emv_setTerminalData(Terminal));
            Assert.Equal(OK, sdk.emv_retrieveTerminalData(ref tlv));
            Assert.Equal(Terminal, tlv);
            Assert.Equal(OK, sdk.emv_removeTerminalData());
            Assert.Equal(REFUSED, sdk.emv_retrieveTerminalData(ref tlv));
        }

        [Fact]
        public void ApplicationDataRoundTrips()
        {
            byte[] tlv = null;
            byte[][] list = null;
            Assert.Equal(REFUSED, sdk.emv_retrieveApplicationData(Aid, ref tlv));
            Assert.Equal(OK, sdk.emv_setApplicationData(Aid, AidTlv));
            Assert.Equal(OK, sdk.emv_setApplicationData(Common.getByteArray("a0000000041010"), AidTlv));
            Assert.Equal(OK, sdk.emv_retrieveApplicationData(Aid, ref tlv));
            Assert.Equal(AidTlv, tlv);
            Assert.Equal(OK, sdk.emv_retrieveAIDList(ref list));
            // Both stored AIDs are listed, in the order they were added.
            Assert.Equal(new[] { "A0000000031010", "A0000000041010" }, list.Select(Common.getHexStringFromBytes));
            Assert.Equal(OK, sdk.emv_removeApplicationData(Aid));
            // Removing an AID that is already gone is refused.
            Assert.Equal(REFUSED, sdk.emv_removeApplicationData(Aid));
            Assert.Equal(OK, sdk.emv_retrieveAIDList(ref list));
            Assert.Equal(new[] { "A0000000041010" }, list.Select(Common.getHexStringFromBytes));
            Assert.Equal(OK, sdk.emv_removeAllApplicationData());
            Assert.Equal(OK, sdk.emv_retrieveAIDList(ref list));
            // After removeAll the list is empty rather than null.
            Assert.Empty(list);
            // A 16-byte AID is stored and removed in the same way as the 7-byte one.
            byte[] longAid = Common.getByteArray("A0000000031010010203040506070809");
            Assert.Equal(OK, sdk.emv_setApplicationData(longAid, AidTlv));
            Assert.Equal(OK, sdk.emv_removeApplicationData(longAid));
            Assert.Equal(REFUSED, sdk.emv_retrieveApplicationData(longAid, ref tlv));
        }

        [Fact]
        public void CapksRoundTrip()
        {
            byte[] key = null, keys = null;
            // other keeps everything after the first 8 bytes and changes the sixth byte from 50 to
            // 51.
            byte[] other = Common.getByteArray("a000000003510101" + Common.getHexStringFromBytes(Capk).Substring(16));
            Assert.Equal(OK, sdk.emv_setCAPK(Capk));
            Assert.Equal(OK, sdk.emv_setCAPK(other));
            Assert.Equal(OK, sdk.emv_retrieveCAPK(Capk.Take(6).ToArray(), ref key));
            Assert.Equal(Capk, key);
            Assert.Equal(OK, sdk.emv_retrieveCAPKList(ref keys));
            // The list holds only each key's six identity bytes, concatenated.
            Assert.Equal("A00000000350A00000000351", Common.getHexStringFromBytes(keys));
            Assert.Equal(OK, sdk.emv_removeCAPK(Capk.Take(6).ToArray()));
            Assert.Equal(REFUSED, sdk.emv_retrieveCAPK(Capk.Take(6).ToArray(), ref key));
            Assert.Equal(OK, sdk.emv_removeCAPKIDG(other.Take(12).ToArray()));
            // A second removal passes the reader's ErrNotFound through, unlike the AID calls,
            // which give REFUSED.
            Assert.Equal((RETURN_CODE)Reader.ErrNotFound, sdk.emv_removeCAPKIDG(other.Take(12).ToArray()));
            Assert.Equal(OK, sdk.emv_setCAPK(Capk));
            Assert.Equal(OK, sdk.emv_removeAllCAPK());
            Assert.Equal(OK, sdk.emv_retrieveCAPKList(ref keys));
            Assert.Empty(keys);
            // When the reader answers this command with twelve zero bytes, removeCAPKIDG reports
            // RETURN_CODE_NOT_SUPPORTED.
            reader.Answer("DF917E0C", c => new byte[12]);
            Assert.Equal(RETURN_CODE.RETURN_CODE_NOT_SUPPORTED, sdk.emv_removeCAPKIDG(other.Take(12).ToArray()));
        }

        [Fact]
        public void CrlRoundTrips()
        {
            // entries holds two 9-byte entries, and Take(9) below is the first.
            byte[] entries = Common.getByteArray("A00000000350000001A00000000350000002"), list = null, status = null;
            Assert.Equal(OK, sdk.emv_setCRL(entries));
            Assert.StartsWith("DF9079801200A0", sent("DF9079"));
            Assert.Equal(OK, sdk.emv_retrieveCRLList(ref list));
            Assert.Equal(entries, list);
            Assert.Equal(OK, sdk.emv_getCRLStatus(ref status));
            // The status is two bytes, high byte first, giving the entry count: 2.
            Assert.Equal(new byte[] { 0, 2 }, status);
            Assert.Equal(OK, sdk.emv_removeCRL(entries.Take(9).ToArray()));
            Assert.Equal(OK, sdk.emv_retrieveCRLList(ref list));
            // Removing the first entry leaves only the second 9 bytes.
            Assert.Equal(entries.Skip(9), list);
            Assert.Equal(OK, sdk.emv_removeAllCRL());
            Assert.Equal(OK, sdk.emv_retrieveCRLList(ref list));
            Assert.Empty(list);
        }

        [Fact]
        public void ExceptionsRoundTrip()
        {
            byte[] a = Common.getByteArray("41111111111111110000"), b = Common.getByteArray("54545454545454540000"), list = null;
            Assert.Equal(OK, sdk.emv_setException(a));
            Assert.Equal(OK, sdk.emv_setException(b));
            Assert.Equal(OK, sdk.emv_retrieveExceptionList(ref list));
            // The list comes back as the 10-byte entries concatenated in the order set.
            Assert.Equal(a.Concat(b), list);
            Assert.Equal(OK, sdk.emv_removeException(a));
            Assert.Equal((RETURN_CODE)Reader.ErrNotFound, sdk.emv_removeException(a));
            Assert.Equal(OK, sdk.emv_retrieveExceptionList(ref list));
            Assert.Equal(b, list);
            Assert.Equal(OK, sdk.emv_removeAllExceptions());
            // list is reset first, so Assert.Null shows an empty list leaves the ref null, unlike
            // the CRL list.
            list = null;
            Assert.Equal(OK, sdk.emv_retrieveExceptionList(ref list));
            Assert.Null(list);
        }

        [Fact]
        public void TerminalIdAndMajorConfigurationRoundTrip()
        {
            string id = "";
            // configuration starts at -1, so the value 1 must be written by the getter.
            int configuration = -1;
            Assert.Equal(OK, sdk.emv_setTerminalID("TERM0042"));
            Assert.Equal(OK, sdk.emv_getTerminalID(ref id));
            Assert.Equal("TERM0042", id);
            Assert.Equal(OK, sdk.emv_setTerminalMajorConfiguration(1));
            Assert.Equal(OK, sdk.emv_getTerminalMajorConfiguration(ref configuration));
            Assert.Equal(1, configuration);
        }

        [Fact]
        public void KernelVersionAndCheckValuesComeFromTheReader()
        {
            string version = "", kernel = "", config = "", changed = "";
            reader.KernelVersion = "Kernel V9.1";
            Assert.Equal(OK, sdk.emv_getEMVKernelVersion(ref version));
            Assert.Equal("Kernel V9.1", version);
            Assert.Equal(OK, sdk.emv_getEMVKernelCheckValue(ref kernel));
            Assert.Equal(16, kernel.Length);
            Assert.Equal(OK, sdk.emv_getEMVConfigurationCheckValue(ref config));
            sdk.emv_setTerminalData(Terminal);
            Assert.Equal(OK, sdk.emv_getEMVConfigurationCheckValue(ref changed));
            // Storing terminal data must change the configuration check value.
            Assert.NotEqual(config, changed);
        }

        [Fact]
        public void TransactionLogCalls()
        {
            byte[] record = null, status = null;
            int remaining = -1;
            // Two log records and one amount entry are loaded, so the log status reads 2 and the
            // exemption status reads 1.
            reader.TransactionLog.AddRange(new[] { Common.getByteArray("9F0206000000000100"), Common.getByteArray("9F0206000000000200") });
            reader.AmountLog.Add(Common.getByteArray("000000000100"));
            Assert.Equal(OK, sdk.emv_getTransactionLogStatus(ref status));
            Assert.Equal(new byte[] { 0, 2 }, status);
            Assert.Equal(OK, sdk.emv_getTransactionLogRecord(ref record, ref remaining));
            // Reading one of the two records leaves 1 remaining.
            Assert.Equal(1, remaining);
            Assert.Equal("000000019F0206000000000100", Common.getHexStringFromBytes(record));
            Assert.Equal(OK, sdk.emv_getExemptionLogStatus(ref status));
            Assert.Equal(new byte[] { 0, 1 }, status);
            Assert.Equal(OK, sdk.emv_removeTransactionAmountLog());
            Assert.Equal(OK, sdk.emv_getExemptionLogStatus(ref status));
            Assert.Equal(new byte[] { 0, 0 }, status);
            Assert.Equal(OK, sdk.emv_clearTransactionLog());
            Assert.Equal(OK, sdk.emv_getTransactionLogStatus(ref status));
            Assert.Equal(new byte[] { 0, 0 }, status);
            // Once the log is cleared, reading a record passes the reader's ErrNotFound through.
            Assert.Equal((RETURN_CODE)Reader.ErrNotFound, sdk.emv_getTransactionLogRecord(ref record, ref remaining));
        }

        [Fact]
        public void TransactionRunsToApprovalWithCompleteFromTheCallback()
        {
            Assert.Equal(OK, sdk.emv_setApplicationData(Aid, AidTlv));
            Assert.Equal(OK, sdk.emv_setTerminalData(Terminal));
            // 0x30 0x30 is ASCII "00", which tag 8A must carry in the final result.
            autoComplete = new byte[] { 0x30, 0x30 };
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as the decimal separator. The amount must still arrive as
            // 000000001234, and the culture is restored in finally for other tests.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(OK, sdk.emv_startTransaction(12.34, 0.00, 2, 0, 5, null, false));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            // No card is seated, so the first event asks for an insert.
            Assert.Equal((byte)CARD_ACTION.INSERT, next(DeviceState.CardAction).Item2[0]);
            reader.Command("insert");
            EMV_Callback menu = next(DeviceState.EMVCallback).Item4;
            Assert.Equal(EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MENU, menu.lcd_displayMode);
            // The menu item is the AID as text, ended by a NUL.
            Assert.Equal("A0000000031010\0", Encoding.ASCII.GetString(menu.lcd_messages));
            Assert.Equal(OK, sdk.emv_callbackResponseLCD(menu.lcd_displayMode, 1));
            Assert.Equal("4342000EAA00E0FF820001FFFFFF04450101", sent("4342"));
            var online = tags(result(EMV_RESULT_CODE.EMV_RESULT_CODE_GO_ONLINE).Item3.emv_unencryptedTags);
            Assert.Equal("000000001234", online["9F02"]);
            Assert.Equal("A0000000031010", online["4F"]);
            // 0840 is the 9F1A value stored in Terminal.
            Assert.Equal("0840", online["9F1A"]);
            Assert.Equal("00", online["9C"]);
            IDTTransactionData final = result(EMV_RESULT_CODE.EMV_RESULT_CODE_APPROVED).Item3;
            // By now record has completed the GO_ONLINE result from inside the callback.
            Assert.Equal(OK, completed);
            Assert.Equal("010D2201010A023030DF790272", sent("010D"));
            Assert.Equal("3030", tags(final.emv_unencryptedTags)["8A"]);
            // The masked PAN keeps the first six and last four digits, with zeros between.
            Assert.Equal("4111110000001111", tags(final.emv_maskedTags)["5A"]);
            Assert.Equal(1, final.iccPresent);
            Assert.Equal(2, final.isCTLS);
            Assert.Equal(reader.SerialNumber, final.device_RSN);
            IDTTransactionData stored = null;
            // The stored result is read back with a list of tags, and it must match the approved
            // transaction.
            Assert.Equal(OK, sdk.emv_retrieveTransactionResult(Common.getByteArray("9F029F039F214F5F2A9F1A9F359F338A95"), ref stored));
            Assert.Equal(EMV_RESULT_CODE.EMV_RESULT_CODE_APPROVED, stored.emv_resultCode);
            Assert.Equal(new[] { "3030", "A0000000031010", "0840" }, new[] { "8A", "4F", "9F1A" }.Select(t => tags(stored.emv_unencryptedTags)[t]));
            // An approved transaction adds one record to the reader's log.
            Assert.Single(reader.TransactionLog);
            Assert.Equal(OK, sdk.emv_callbackResponseLCD(EMV_LCD_DISPLAY_MODE.ADD_SELECTION, 0));
            Assert.NotNull(sent("DFEE190113"));
        }

        [Fact]
        public void CancelEndsTheTransaction()
        {
            startToMenu();
            // A second start while a transaction is running is rejected.
            Assert.Equal(RETURN_CODE.RETURN_CODE_INVALID_PARAMETER, sdk.emv_startTransaction(1.00, 0.00, 2, 0, 5, null, false));
            Assert.Equal(OK, sdk.emv_cancelTransaction());
            Assert.True(waitFor(DeviceState.TransactionCancelled));
            Assert.Equal(OK, sdk.emv_startTransaction(1.00, 0.00, 2, 0, 5, null, false));
            Assert.Equal(OK, sdk.emv_cancelTransaction());
            // When the reader answers the start command with this frame, startTransaction reports
            // INVALID_PARAMETER.
            reader.Answer("DFEE2201", c => Hex.Bytes("DFEE22000000010000000000000000000003"));
            Assert.Equal(RETURN_CODE.RETURN_CODE_INVALID_PARAMETER, sdk.emv_startTransaction(1.00, 0.00, 2, 0, 5, null, false));
        }

        [Fact]
        public void NoCardGivesDeviceTimeout()
        {
            Assert.Equal(OK, sdk.emv_startTransaction(1.00, 0.00, 2, 0, 1, null, false));
            // Substring offsets count hex characters, so offset 8 is the fifth byte of the start
            // command.
            Assert.Equal("DFEE3C020001", sent("DFEE2201").Substring(8, 12));
            Assert.Equal("9F02", sent("DFEE2201").Substring(20, 4));
            Assert.True(waitFor(DeviceState.DeviceTimeout, 4000));
            // After the timeout the comm must no longer be marked as processing EMV.
            Assert.False(IDTechComm.currentComm("").processingEMV);
        }

        [Fact]
        public void ActivateThenMenuWithoutSelectionCancels()
        {
            Assert.Equal(OK, sdk.emv_setApplicationData(Aid, AidTlv));
            reader.CardSeated = true;
            Assert.Equal(OK, sdk.emv_activateTransaction(5, Common.getByteArray("9F0206000000000500"), false));
            Assert.Equal("9F02", sent("DFEE2201").Substring(20, 4));
            // Answering the menu with 0 selects nothing and cancels the transaction.
            Assert.Equal(OK, sdk.emv_callbackResponseLCD(next(DeviceState.EMVCallback).Item4.lcd_displayMode, 0));
            Assert.True(waitFor(DeviceState.TransactionCancelled));
        }

        [Fact]
        public void AuthenticateAddsTagsOrCancelsWithoutCard()
        {
            EMV_Callback menu = startToMenu();
            // The extra tag is sent before the menu is answered, and must show up in the GO_ONLINE
            // tags.
            Assert.Equal(OK, sdk.emv_authenticateTransaction(Common.getByteArray("9F530152")));
            sdk.emv_callbackResponseLCD(menu.lcd_displayMode, 1);
            Assert.Equal("52", tags(result(EMV_RESULT_CODE.EMV_RESULT_CODE_GO_ONLINE).Item3.emv_unencryptedTags)["9F53"]);
            Assert.Equal(OK, sdk.emv_cancelTransaction());
            reader.CardSeated = false;
            Assert.Equal(OK, sdk.emv_startTransaction(1.00, 0.00, 2, 0, 5, null, false));
            IDT_Device._ledStatus = 0;
            // With no card, a null authenticate is rejected and raises ERROR.
            Assert.Equal(RETURN_CODE.RETURN_CODE_INVALID_PARAMETER, sdk.emv_authenticateTransaction(null));
            Assert.True(waitFor(DeviceState.ERROR));
            // The count runs inside until under the events lock, and includes the earlier explicit
            // cancel, so two are expected.
            Assert.NotNull(until(e => events.Count(x => x.Item1 == DeviceState.TransactionCancelled) == 2));
        }

        [Fact]
        public void CompleteDeclinesOrIsRefused()
        {
            // With no transaction running, completing is rejected.
            Assert.Equal(RETURN_CODE.RETURN_CODE_INVALID_PARAMETER, sdk.emv_completeTransaction(false, new byte[] { 0x30, 0x30 }, null, null, null));
            // ASCII "05" as the response code makes the transaction end declined.
            autoComplete = new byte[] { 0x30, 0x35 };
            sdk.emv_callbackResponseLCD(startToMenu().lcd_displayMode, 1);
            Assert.NotNull(result(EMV_RESULT_CODE.EMV_RESULT_CODE_DECLINED));
        }

        [Fact]
        public void CardRemovedFailsTheTransaction()
        {
            startToMenu();
            reader.Command("remove");
            // Removing the card after the menu fails the transaction, with the reader's
            // ErrCardRemoved as its code.
            Assert.Equal((RETURN_CODE)Reader.ErrCardRemoved, next(DeviceState.TransactionFailed).Item5);
        }

        [Fact]
        public void ContinueForCardholderVerification()
        {
            startToMenu();
            Assert.Equal(OK, sdk.emv_continueTransactionForCV(0, Common.getByteArray("1122334455667788")));
            // 09 counts the mode byte and the 8 data bytes that follow it.
            Assert.Equal("DFEE2B09001122334455667788", sent("DFEE2B"));
            var message = until(e => e.Item1 == DeviceState.EMVCallback && e.Item4.lcd_displayMode == EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MESSAGE);
            Assert.Equal("PIN OK\0", Encoding.ASCII.GetString(message.Item4.lcd_messages));
            // Cancelling leaves no transaction running after the test.
            sdk.emv_cancelTransaction();
        }

        [Fact]
        public void PinAndMsrAnswersAreFramed()
        {
            Assert.Equal(OK, sdk.emv_callbackResponsePIN(EMV_PIN_MODE.NOPIN, null, null));
            Assert.Equal("AA00000002FFFFFF00", sent("AA"));
            Assert.Equal(OK, sdk.emv_callbackResponsePIN(EMV_PIN_MODE.ENCRYPT_ONLINE, null, Common.getByteArray("12345678")));
            Assert.Equal("AA0000000206020412345678", sent("AA", 2));
            Assert.Equal(OK, sdk.emv_callbackResponsePIN((EMV_PIN_MODE)4, Common.getByteArray("FFFF9876543210E00001"), Common.getByteArray("12345678")));
            // 0A is the 10-byte KSN's length and 04 the 4-byte PIN block's length, each placed
            // before its bytes.
            Assert.Equal("AA000000021104" + "0AFFFF9876543210E00001" + "0412345678", sent("AA", 3));
            Assert.Equal(OK, sdk.emv_callbackResponseMSR(Encoding.ASCII.GetBytes(";4111=3012?")));
            // 0B matches the 11 bytes of the track text.
            Assert.StartsWith("DFEE1D000B00", sent("DFEE1D"));
        }

        [Fact]
        public void FrameDecoding()
        {
            IDTechComm comm = IDTechComm.currentComm("");
            var parse = new IDTech_parse();
            parse.processReceivedData(IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA, new byte[] { 0x02, 0x01 }, comm);
            comm.processingEMV = true;
            // The fragments are fed to a fresh parser with processingEMV set. They must end in a
            // TransactionFailed event carrying PARSE_ERROR.
            parse.processReceivedData(IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA, new byte[] { 0x03, 0x00, 0x02, 0x00, 0x00, 0x05 }, comm);
            Assert.Equal(RETURN_CODE.RETURN_CODE_PARSE_ERROR, next(DeviceState.TransactionFailed).Item5);
            Assert.False(comm.processingEMV);
            // The bad frame must clear processingEMV and must not raise a card action.
            Assert.False(waitFor(DeviceState.CardAction, 200));
        }

        [Fact]
        public void GetByteArrayReadsThePartsHexForms()
        {
            // An odd trailing digit becomes a padded byte (7 gives 07), and the ':' is dropped.
            Assert.Equal("DF917007", Common.getHexStringFromBytes(Common.getByteArray("DF9170" + "7" + ":")));
            Assert.Equal("DF918301", Common.getHexStringFromBytes(Common.getByteArray("DF9183" + "1")));
            // Spaces, '-' and 'W' split the groups, and each one-digit group is padded: "3" gives
            // 03.
            Assert.Equal("0445030102", Common.getHexStringFromBytes(Common.getByteArray("04W 45 3 1-2")));
        }
    }
}
