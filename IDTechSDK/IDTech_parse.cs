namespace IDTechSDK
{
    /// <summary>
    /// Decodes the EMV frames that the reader sends by itself while a transaction runs (event kind
    /// 02, and the reply to emv_continueTransactionForCV). Frame layout, byte 0 is the frame type:
    /// <list type="bullet">
    /// <item>01 LCD display request: [1] display mode (EMV_LCD_DISPLAY_MODE), [2..] the lines to
    /// show (ASCII, each ended by 00). Raises EMVCallback.</item>
    /// <item>02 card action request: [1] CARD_ACTION flags. Raises CardAction with data[0] = flags.</item>
    /// <item>03 transaction result: [1..2] EMV_RESULT_CODE (big-endian), [3] flags (01 advise,
    /// 02 reversal, 04 ICC present, 08 contactless, 10 the encrypted tags are AES, else TDES),
    /// then four blocks, each a two-byte big-endian length and TLV: unencrypted tags, masked tags,
    /// encrypted tags, clearing record; the rest is the reader's serial number (ASCII). Raises
    /// TransactionData.</item>
    /// <item>04 transaction failed: [1..2] the reader's error code (big-endian). Raises TransactionFailed.</item>
    /// <item>05 no card or no answer within the transaction's timeout. Raises DeviceTimeout.</item>
    /// <item>06 the cardholder cancelled (no menu selection). Raises TransactionCancelled.</item>
    /// </list>
    /// Frames are taken only while the link is processing EMV. Every result other than GO_ONLINE
    /// and AUTHENTICATE_TRANSACTION, and frames 04-06, end the transaction; a frame that cannot be
    /// read ends it with TransactionFailed (RETURN_CODE_PARSE_ERROR).
    /// </summary>
    public class IDTech_parse
    {
        public void processReceivedData(IDT_DEVICE_Types type, byte[] data, IDTechComm comm)
        {
            if (data == null || data.Length == 0 || (comm != null && !comm.processingEMV))
                return;
            string ip = comm != null ? comm.IP : "";
            try
            {
                switch (data[0])
                {
                    case 0x01:
                        EMV_Callback lcd = new EMV_Callback();
                        lcd.callbackType = EMV_CALLBACK_TYPE.EMV_CALLBACK_LCD_DISPLAY_REQUEST;
                        lcd.lcd_displayMode = (EMV_LCD_DISPLAY_MODE)data[1];
                        lcd.lcd_messages = Common.sub(data, 2, data.Length - 2);
                        IDT_Device.sendCallback(DeviceState.EMVCallback, null, null, lcd, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ip);
                        return;
                    case 0x02:
                        IDT_Device.sendCallback(DeviceState.CardAction, new byte[] { data[1] }, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ip);
                        return;
                    case 0x03:
                        IDTTransactionData result = readResult(data);
                        if (result.emv_resultCode != EMV_RESULT_CODE.EMV_RESULT_CODE_GO_ONLINE && result.emv_resultCode != EMV_RESULT_CODE.EMV_RESULT_CODE_AUTHENTICATE_TRANSACTION)
                            endTransaction(comm);
                        IDT_Device.sendCallback(DeviceState.TransactionData, null, result, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ip);
                        return;
                    case 0x04:
                        RETURN_CODE code = (RETURN_CODE)((data[1] << 8) | data[2]);
                        endTransaction(comm);
                        IDT_Device.sendCallback(DeviceState.TransactionFailed, null, null, null, code, ip);
                        return;
                    case 0x05:
                        endTransaction(comm);
                        IDT_Device.sendCallback(DeviceState.DeviceTimeout, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ip);
                        return;
                    case 0x06:
                        endTransaction(comm);
                        IDT_Device.sendCallback(DeviceState.TransactionCancelled, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ip);
                        return;
                }
            }
            catch (System.Exception)
            {
                endTransaction(comm);
                IDT_Device.sendCallback(DeviceState.TransactionFailed, null, null, null, RETURN_CODE.RETURN_CODE_PARSE_ERROR, ip);
            }
        }

        private static IDTTransactionData readResult(byte[] data)
        {
            IDTTransactionData t = new IDTTransactionData(null);
            t.Event = EVENT_TRANSACTION_DATA_Types.TRANSACTION_DATA_EVENT_EMV_RESULTS;
            t.emv_resultCode = (EMV_RESULT_CODE)((data[1] << 8) | data[2]);
            byte flags = data[3];
            byte[][] blocks = new byte[4][];
            int i = 4;
            for (int k = 0; k < 4; k++)
            {
                int n = (data[i] << 8) | data[i + 1];
                blocks[k] = Common.sub(data, i + 2, n);
                i += 2 + n;
            }
            t.emv_unencryptedTags = blocks[0];
            t.emv_maskedTags = blocks[1];
            t.emv_encryptedTags = blocks[2];
            t.emv_clearingRecord = blocks[3];
            t.emv_hasAdvise = (flags & 0x01) != 0;
            t.emv_hasReversal = (flags & 0x02) != 0;
            t.iccPresent = (flags & 0x04) != 0 ? 1 : 2;
            t.isCTLS = (flags & 0x08) != 0 ? 1 : 2;
            if (blocks[2].Length > 0)
                t.captureEncryptType = (flags & 0x10) != 0 ? CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_AES : CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_TDES;
            t.device_RSN = System.Text.Encoding.ASCII.GetString(data, i, data.Length - i);
            return t;
        }

        /// <summary>The transaction is over: the link stops taking EMV frames and the ICC LED goes off (off the reader thread).</summary>
        private static void endTransaction(IDTechComm comm)
        {
            if (comm != null)
            {
                comm.processingEMV = false;
                comm.emvEvent = false;
            }
            if (IDT_Device._ledStatus > 0)
            {
                IDT_Device._ledStatus = 0;
                IDT_Device.post(() => IDT_Device.sharedController.device_controlLED_ICC(0, 0));
            }
        }
    }
}
