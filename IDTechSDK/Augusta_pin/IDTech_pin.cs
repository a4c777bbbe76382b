/*
 * Wraps the PIN-pad operations of a card reader behind static methods that return a RETURN_CODE,
 * plus a helper that returns a version string. The simpler operations send a fixed command through
 * the static IDTechComm.sendCommand and turn the reply's status bytes into a code. The prompt,
 * cancel, beep, PAN-entry, PIN-capture and function-key operations first resolve a connection with
 * Profile.getComm. They then call a private overload on the per-key instance from classDict, which
 * stores callbacks on that connection, sets timeouts and wait flags, sends through executeCommand
 * and, on success, sets flags such as pinpadEvent or starts a timer. pin_promptForInput adds one
 * step: pin_getSecureMessage picks a signed prompt record by message ID and firmware version
 * before the shared prompt builder runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using IDTechSDK;
using static A.KM;
using static A.NM;

namespace Augusta_pin
{
    /// <summary>
    /// Instances hold no fields of their own. The private overloads work only from their arguments,
    /// the connection passed in and static state such as IDT_Device._timeout, so the instance
    /// fetched from classDict acts as a per-key target for those calls.
    /// </summary>
    class IDTech_pin
    {

        /// <summary>
        /// Maps a connection key to its instance. It stays null until the first classDict call
        /// creates it. The shown code adds entries but never removes them, so one instance per
        /// distinct key stays alive for the life of the process.
        /// </summary>
        static Dictionary<string, IDTech_pin> _classDict = null;
        public IDTech_pin()
        { 
        }

        /// <summary>
        /// Serialises every read and write of _classDict inside classDict, including the lazy
        /// creation of the dictionary itself.
        /// </summary>
        private static object dictLock = new object();
        /// <summary>
        /// Returns the instance registered for a key and creates it on the first request. The key
        /// is normalised first: when IDT_Device.singleClassInstance is set, whatever the caller
        /// passed is replaced by M(1), so all callers share one entry. A null or empty key then
        /// falls back to M(14). Example: two calls with key "A" return the same object, and a later
        /// call with "B" adds a second entry.
        /// </summary>
        public static IDTech_pin classDict(string ip)
        {
            // The lock makes the ContainsKey-then-Add pair atomic. Without it, two threads asking
            // for the same new key could both reach Add, and Dictionary.Add throws
            // ArgumentException on the duplicate key.
            lock (dictLock)
            {
                // This override runs before the null/empty test, so in single-instance mode the
                // caller's key, null or not, plays no part in the lookup.
                if (IDT_Device.singleClassInstance)
                {
                    ip = M(1);
                }
                // The public wrappers pass a null ip through unchanged, so this is where a null
                // connection key gets its default entry.
                if ((ip == null) || (ip.Length == 0))
                {
                    ip = M(14);
                }

                if (_classDict == null)
                {
                    _classDict = new Dictionary<string, IDTech_pin>();
                }

                if (!_classDict.ContainsKey(ip))
                { //Add new
                    IDTech_pin newObj = new IDTech_pin();
                    _classDict.Add(ip, newObj);
                    return newObj;
                }
                else
                { //Update & return
                    return _classDict[ip];
                }
            }
        }

        /// <summary>
        /// Reads the product name and the file version from the version resource of the file the
        /// executing assembly was loaded from. It then formats both into the M(21) template as the
        /// first and second format arguments. The file's version info is read once for each
        /// property.
        /// </summary>
        public static string DLL_Version()
        {
            string strProdName = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName;
            string strFileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

            return String.Format(M(21), strProdName, strFileVersion);
        }


        /// <summary>
        /// Sends a fixed command buffer through the static IDTechComm.sendCommand and decodes the
        /// reply. A failed send is returned unchanged. Otherwise pinpadEvent is set from F(24)
        /// before the reply is inspected. If the status byte at F(40) matches F(44), the send
        /// result comes back as is; if not, pinpadEvent is reassigned from F(48) and the reply is
        /// mapped to an error code.
        /// </summary>
        public static RETURN_CODE pin_getPIN(int mode, int PANSource, string iccPAN, int startTimeout, int entryTimeout, string language)
        {
            // The connection is looked up only so that its pinpadEvent flag can be updated below.
            // The command itself goes through the static sendCommand, and a null result just skips
            // the flag updates.
            IDTechComm currentComm = IDTechComm.currentComm("");

            byte[] outdata = new byte[F(4)];
            byte[] buf = new byte[F(8)];

            // Size guard: a command buffer shorter than F(12) returns F(16) without contacting the
            // device.
            if (buf.Length < F(12))
            {
                return (RETURN_CODE)F(16);
            }
            // outdata is passed by ref, so every check after this call reads whichever array
            // sendCommand leaves in it, not necessarily the F(4)-sized one allocated above.
            RETURN_CODE ret = IDTechComm.sendCommand(buf, ref outdata, F(20) != 0, "");
            if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return ret;
            }
            if (currentComm != null)
                currentComm.pinpadEvent = (F(24) != 0);
            // The length equality is tested first, and && stops when it fails, so the byte at
            // F(32) is read only from a reply of exactly F(28) bytes. Such a reply with a zero
            // there yields code F(36) and skips the status mapping.
            if ((outdata.Length == F(28)) && (outdata[F(32)] == 0))
            {
                return (RETURN_CODE)F(36);
            }
            if (outdata[F(40)] != F(44))
            {
                if (currentComm != null)
                    currentComm.pinpadEvent = (F(48) != 0);
                // Replies of length F(52) or F(56) can carry an extended code. When the byte at
                // F(60) equals F(64), the byte at F(68) is shifted left by F(72) bits, the byte at
                // F(76) is added, and the sum is cast to RETURN_CODE.
                if ((outdata.Length == F(52)) || (outdata.Length == F(56)))
                {
                    if (outdata[F(60)] == F(64))
                    {
                        return (RETURN_CODE)((outdata[F(68)] << F(72)) + outdata[F(76)]);
                    }
                }

                // Otherwise, a reply of exactly F(80) bytes marked with F(88) at F(84) maps to
                // F(92) plus the byte at F(96), so each distinct byte value lands on its own code
                // above that base. Any other failed reply falls back to the single code F(100).
                if ((outdata.Length == F(80)) && (outdata[F(84)] == F(88)))
                {
                    return (RETURN_CODE)((F(92)) + outdata[F(96)]);
                }
                else
                {
                    return (RETURN_CODE)F(100);
                }
            }
            return ret;
        }

        /// <summary>
        /// Validates the prompt arguments, sends a fixed command buffer and, on a successful send,
        /// sets creditdebitEvent on the current connection. Each argument check that fails returns
        /// its own code before the device is contacted.
        /// </summary>
        public static RETURN_CODE pin_promptCreditDebit(Object currencySymbolObj, string displayAmount, int timeout)
        {
            IDTechComm currentComm = IDTechComm.currentComm("");

            // The parameter is typed object but is cast straight to string. A non-string argument
            // throws InvalidCastException here, while null passes and skips the symbol length
            // check.
            string currencySymbol = (string)currencySymbolObj;

            int cmdlen = F(104);

            byte[] buf = new byte[F(108)];

            // Accepted timeouts lie between F(116) and F(112), inclusive; any value outside that
            // range returns F(120).
            if ((timeout > F(112)) || (timeout < F(116)))
            {
                return (RETURN_CODE)F(120);
            }
            // A null currency symbol or amount skips its length limit. A non-null symbol longer
            // than F(124), or a non-null amount longer than F(132), is rejected with its own code.
            if (currencySymbol != null)
            {
                if (currencySymbol.Length > F(124))
                {
                    return (RETURN_CODE)F(128);
                }
                cmdlen += currencySymbol.Length;
            }
            if (displayAmount != null)
            {
                if (displayAmount.Length > F(132))
                {
                    return (RETURN_CODE)F(136);
                }
                cmdlen += displayAmount.Length;
            }
            byte[] outdata = new byte[F(140)];

            if (buf.Length < F(144))
            {
                return (RETURN_CODE)F(148);
            }
            RETURN_CODE ret = IDTechComm.sendCommand(buf, ref outdata, F(152) != 0, "");
            if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return ret;
            }
            // creditdebitEvent is set only after a successful send; a failed send returns above
            // and leaves the flag untouched.
            if (currentComm != null)
                currentComm.creditdebitEvent = (F(156) != 0);

            return ret;
        }

        /// <summary>
        /// Checks the timeout and the key type against their ranges, sends through the
        /// five-argument sendCommand overload, and sets pinpadEvent on success.
        /// </summary>
        public static RETURN_CODE pin_getEncryptedOnlinePIN(int keyType, int timeout)
        {
            IDTechComm currentComm = IDTechComm.currentComm("");

            byte[] outdata = new byte[F(160)];

            // Both range checks run before anything is sent. The timeout must lie within
            // F(168)..F(164) and keyType within F(180)..F(176), both inclusive, and each failure
            // has its own return code.
            if ((timeout > F(164)) || (timeout < F(168)))
            {
                return (RETURN_CODE)F(172);
            }
            if ((keyType > F(176)) || (keyType < F(180)))
            {
                return (RETURN_CODE)F(184);
            }

            byte[] buf = new byte[F(188)];

            if (outdata.Length < F(192))
            {
                return (RETURN_CODE)F(196);
            }
            // Here outdata is the array passed first and buf fills the by-ref reply slot, the
            // reverse of the neighbouring methods, which is why the size guard above tests
            // outdata.
            RETURN_CODE ret = IDTechComm.sendCommand(outdata, ref buf, F(200) != 0, F(204), "");
            if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return ret;
            }

            if (currentComm != null)
                currentComm.pinpadEvent = (F(208) != 0);

            return ret;
        }

        /// <summary>
        /// Requires a PAN of at least F(220) characters (null is rejected with the same code) and a
        /// timeout no greater than F(228), then sends a fixed buffer. A successful send sets both
        /// pinpadEvent and pinblockEvent on the current connection.
        /// </summary>
        public static RETURN_CODE pin_getEncryptedPIN(int keyType, string PAN, string message, int timeout)
        {
            IDTechComm currentComm = IDTechComm.currentComm("");

            byte[] outdata = new byte[F(212)];

            byte[] buf = new byte[F(216)];


            if ((PAN == null) || (PAN.Length < F(220)))
            {
                return (RETURN_CODE)F(224);
            }
            if (timeout > F(228))
            {
                return (RETURN_CODE)F(232);
            }
            if (buf.Length < F(236))
            {
                return (RETURN_CODE)F(240);
            }

            RETURN_CODE ret = IDTechComm.sendCommand(buf, ref outdata, F(244) != 0, "");
            if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return ret;
            }
            // Both flags are assigned together, and only when the send succeeded and a current
            // connection exists.
            if (currentComm != null)
            {
                currentComm.pinpadEvent = (F(248) != 0);
                currentComm.pinblockEvent = (F(252) != 0);
            }
            return ret;
        }

        /// <summary>
        /// Sends a fixed command, then scans the reply for a device status byte whose position
        /// depends on the reply's format. addition starts at F(288). A reply longer than F(292)
        /// whose byte at F(296) equals F(300), or whose byte at F(304) equals F(308), switches it
        /// to F(312). The status byte then sits at F(320) + addition, and a non-zero value there
        /// becomes an error code from Common.getIDGError.
        /// </summary>
        public static RETURN_CODE pin_getPAN(bool getCSC, int timeout)
        {
            byte[] outdata = new byte[F(256)];

            byte[] buf = new byte[F(260)];

            if (timeout > F(264))
            {
                return (RETURN_CODE)F(268);
            }
            if (buf.Length < F(272))
            {
                return (RETURN_CODE)F(276);
            }

            RETURN_CODE ret = IDTechComm.sendCommand(buf, ref outdata, F(280) != 0, "");
            if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return ret;
            }
            if (outdata != null)
            {
                // A reply of exactly F(284) bytes skips the status scan and returns the send
                // result.
                if (outdata.Length != F(284))
                {
                    int addition = F(288);
                    // The marker bytes are read only from a reply longer than F(292); a shorter
                    // reply keeps the default offset F(288).
                    if (outdata.Length > F(292))
                    {
                        if (outdata[F(296)] == F(300) || outdata[F(304)] == F(308))
                        {
                            addition = F(312);
                        }
                    }
                    // The length is checked against F(316) + addition before the byte at F(320) +
                    // addition is read. && skips that read when the reply is too short, and a
                    // reply that short counts as success.
                    if ((outdata.Length > F(316) + addition) && (outdata[F(320) + addition] != 0))
                    {
                        // Any pending wait for additional data is cancelled before the error code
                        // is returned.
                        IDTechComm.cancelWaitForAdditionalData("");
                        // getIDGError receives the byte at F(324) together with the status byte,
                        // and its code replaces the send result.
                        return Common.getIDGError(outdata[F(324)], outdata[F(328) + addition]);
                    }
                }
                // Both branches return the send result unchanged when no non-zero status was
                // found; a null reply skips the scan entirely.
                return ret;
            }
            else
                return ret;
        }

        /// <summary>
        /// Uses the same send-and-decode pattern as pin_getPIN without the exact-length zero-byte
        /// check. A status byte other than F(356) at F(352) is mapped through the extended or short
        /// error forms. pinpadEvent is set only for a reply whose status passes.
        /// </summary>
        public static RETURN_CODE pin_promptForKeyInput(int messageID, int languageID, bool maskInput, int minLen, int maxLen)
        {
            IDTechComm currentComm = IDTechComm.currentComm("");

            byte[] outdata = new byte[F(332)];

            byte[] buf = new byte[F(336)];

            if (buf.Length < F(340))
            {
                return (RETURN_CODE)F(344);
            }
            RETURN_CODE ret = IDTechComm.sendCommand(buf, ref outdata, F(348) != 0, "");
            if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return ret;
            }
            if (outdata[F(352)] != F(356))
            {
                if ((outdata.Length == F(360)) || (outdata.Length == F(364)))
                {
                    if (outdata[F(368)] == F(372))
                    {
                        return (RETURN_CODE)((outdata[F(376)] << F(380)) + outdata[F(384)]);
                    }
                }

                if ((outdata.Length == F(388)) && (outdata[F(392)] == F(396)))
                {
                    return (RETURN_CODE)((F(400)) + outdata[F(404)]);
                }
                return (RETURN_CODE)F(408);
            }

            if (currentComm != null)
                currentComm.pinpadEvent = (F(412) != 0);

            return ret;
        }


        /// <summary>
        /// Shows one of a fixed set of signed prompts chosen by messageID. The connection is
        /// resolved from the device type, connection type and key, and no connection gives F(416).
        /// The record from pin_getSecureMessage then supplies the function byte, the lengths, both
        /// lines and the signature to the shared prompt builder on the keyed instance.
        /// </summary>
        public static RETURN_CODE pin_promptForInput(int messageID, Int16 timeout, string ip, SwipeCallback inputCallback, SwipeCallback swipeCallback, FailureCallback failureCallback, TimeoutCallback timeoutCallback, CancelPromptCallback cancelPromptCallback)
        {
            // An empty key is replaced by IDT_Device._ip, but a null key stays null and goes as is
            // to Profile.getComm and classDict, where it gets the default entry. Every public
            // method here that takes ip opens with this same step.
            if (ip != null)
            {
                if (ip.Length == 0)
                {
                    ip = IDT_Device._ip;
                }
            }
            IDTechComm currentComm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (currentComm == null)
            {
                return (RETURN_CODE)F(416);
            }

            // pin_getSecureMessage may query the device for its firmware version the first time it
            // is called for this connection, so this step can involve device traffic before the
            // prompt is sent.
            SecureMessage secureMessageBytes = pin_getSecureMessage(messageID, currentComm, ip);
            // A null or empty signature means pin_getSecureMessage matched no case for this
            // message ID or got no firmware version. Returning here keeps an unsigned prompt from
            // reaching the device.
            if ((secureMessageBytes.signature == null) || secureMessageBytes.signature.Length == 0)
            {
                return (RETURN_CODE)F(420);
            }

            // The resolved connection is passed along so the instance method does not look it up
            // again. Here the key serves only to pick the instance through classDict.
            return classDict(ip).pin_promptForNumericKeyWithSwipe(timeout, secureMessageBytes.function, secureMessageBytes.minLen, secureMessageBytes.maxLen, secureMessageBytes.line1, secureMessageBytes.line2, secureMessageBytes.signature, ip, inputCallback, swipeCallback, failureCallback, timeoutCallback, cancelPromptCallback, currentComm);
        }
        /// <summary>
        /// Public entry point for a prompt whose function byte, lengths, lines and signature come
        /// from the caller instead of from pin_getSecureMessage. It resolves the connection the
        /// same way and forwards to the private builder.
        /// </summary>
        public static RETURN_CODE pin_promptForNumericKeyWithSwipe(Int16 timeout, byte function, int minLen, int maxLen, string line1, string line2, byte[] signature, string ip, SwipeCallback inputCallback, SwipeCallback swipeCallback, FailureCallback failureCallback, TimeoutCallback timeoutCallback, CancelPromptCallback cancelPromptCallback)
        {
            if (ip != null)
            {
                if (ip.Length == 0)
                {
                    ip = IDT_Device._ip;
                }
            }
            IDTechComm currentComm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (currentComm == null)
            {
                return (RETURN_CODE)F(424);
            }

            return classDict(ip).pin_promptForNumericKeyWithSwipe(timeout, function, minLen, maxLen, line1, line2, signature, ip, inputCallback, swipeCallback, failureCallback, timeoutCallback, cancelPromptCallback, currentComm);
        }
        /// <summary>
        /// Validates and packs a two-line prompt with a signature and a timeout, sends it through
        /// the connection and decodes the device status. When the call succeeds, pinpadEvent is set
        /// on the connection.
        /// </summary>
        private RETURN_CODE pin_promptForNumericKeyWithSwipe(Int16 timeout, byte function, int minLen, int maxLen, string line1, string line2, byte[] signature, string ip, SwipeCallback inputCallback, SwipeCallback swipeCallback, FailureCallback failureCallback, TimeoutCallback timeoutCallback, CancelPromptCallback cancelPromptCallback, IDTechComm currentComm)
        {
            byte[] outdata = new byte[F(428)];

            // A non-zero timeout below F(432) is raised to F(436). Zero is left as is and is
            // judged later by the F(472) check.
            if ((timeout < F(432)) && (timeout != 0))
            {
                timeout = (Int16)F(436);
            }
            // The five callbacks and the cleared _lastTransCancelled flag are written before any
            // argument check, so a call that is rejected below still replaces whatever callbacks
            // the connection held.
            currentComm.pinInputCallback = inputCallback;
            currentComm.pinSwipeCallback = swipeCallback;
            currentComm.pinFailureCallback = failureCallback;
            currentComm.pinTimeoutCallback = timeoutCallback;
            currentComm.pinCancelPromptCallback = cancelPromptCallback;
            currentComm._lastTransCancelled = (F(440) != 0);

            // Null lines become empty strings, so the length checks and the encoding below never
            // see null, and an empty line adds no text bytes to the packet.
            if (line1 == null)
            {
                line1 = "";
            }
            if (line2 == null)
            {
                line2 = "";
            }
            if (line1.Length > F(444))
            {
                return (RETURN_CODE)F(448);
            }
            if (line2.Length > F(452))
            {
                return (RETURN_CODE)F(456);
            }
            // The signature is required and must be exactly F(464) bytes long; null and a wrong
            // length each return their own code.
            if (signature == null)
            {
                return (RETURN_CODE)F(460);
            }
            if (signature.Length != F(464))
            {
                return (RETURN_CODE)F(468);
            }
            if (timeout < F(472))
            {
                return (RETURN_CODE)F(476);
            }

            // Encoding.ASCII substitutes '?' for characters outside the ASCII range, so the packet
            // carries single-byte text only.
            byte[] line1Bytes = System.Text.Encoding.ASCII.GetBytes(line1);
            byte[] line2Bytes = System.Text.Encoding.ASCII.GetBytes(line2);

            // The listen timeout is derived from the prompt timeout as (timeout + F(480)) *
            // F(484). It is set on this connection, together with the wait-for-additional-data
            // flag, before the command is sent.
            currentComm._setListenTimeout((timeout + F(480)) * F(484));
            currentComm.c_waitForAdditionalData(F(488) != 0);
            // The packet size is F(492) plus the line1 bytes and, only when line2 is non-empty,
            // its bytes plus F(496) more. Example: a 5-character line1 with an empty line2 gives
            // F(492) + 5, and adding a 3-character line2 gives F(492) + 5 + 3 + F(496).
            int size = F(492) + line1Bytes.Length;
            if (line2Bytes.Length != 0)
            {
                size += line2Bytes.Length + F(496);
            }
            byte[] buf = new byte[size];
            int index = F(500);

            // Fields are written in this order from F(500): the function byte, maxLen, minLen, the
            // message-length byte and the line1 text. For a non-empty line2, the F(536) byte and
            // its text follow, then the signature and two timeout bytes. maxLen and minLen are
            // cast to byte, so values above 255 wrap (300 is written as 44).
            buf[index++] = function;
            buf[index++] = (byte)maxLen;
            buf[index++] = (byte)minLen;
            // messageLength counts F(516) and the line1 bytes and, when line2 is present, F(520)
            // plus the line2 bytes. It is written as a single byte, so it wraps above 255 just
            // like the limits.
            int messageLength = F(516);

            if ((line1Bytes != null) && (line1Bytes.Length != 0))
            {
                messageLength += line1Bytes.Length;
            }
            if ((line2Bytes != null) && (line2Bytes.Length != 0))
            {
                messageLength += F(520);
                messageLength += line2Bytes.Length;
            }

            buf[index++] = (byte)messageLength;

            if (line1Bytes.Length != 0)
            {
                Array.Copy(line1Bytes, F(528), buf, index, line1Bytes.Length);
                index += line1Bytes.Length;
            }

            if (line2Bytes.Length != 0)
            {
                buf[index++] = (byte)F(536);
                Array.Copy(line2Bytes, F(540), buf, index, line2Bytes.Length);
                index += line2Bytes.Length;
            }

            // F(548) signature bytes go in after the text, then the timeout as two bytes: first
            // the value shifted right by F(560) bits and masked with F(564), then the value masked
            // with F(572).
            Array.Copy(signature, F(544), buf, index, F(548));
            index += F(552);
            buf[index++] = (byte)((timeout >> F(560)) & F(564));
            buf[index++] = (byte)(timeout & F(572));

            if (outdata.Length < F(576))
            {
                return (RETURN_CODE)F(580);
            }
            // buf is passed by ref, so the status scan below reads the array executeCommand leaves
            // in it, not necessarily the packet built above.
            RETURN_CODE ret = currentComm.executeCommand(outdata, ref buf, F(584) != 0, F(588));

            // Uses the same status scan as pin_getPAN. The offset switches from F(596) to F(620)
            // when either marker byte matches, and a non-zero status at F(628) + addition cancels
            // the wait for additional data set above and becomes a getIDGError code. That return
            // skips the pinpadEvent update.
            if (buf != null)
            {
                if (buf.Length != F(592))
                {
                    int addition = F(596);
                    if (buf.Length > F(600))
                    {
                        if (buf[F(604)] == F(608) || buf[F(612)] == F(616))
                        {
                            addition = F(620);
                        }
                    }
                    if ((buf.Length > F(624) + addition) && (buf[F(628) + addition] != 0))
                    {
                        IDTechComm.cancelWaitForAdditionalData("");
                        return Common.getIDGError(buf[F(632)], buf[F(636) + addition]);
                    }
                }
            }

            if ((ret == RETURN_CODE.RETURN_CODE_DO_SUCCESS) && (currentComm != null))
                currentComm.pinpadEvent = (F(640) != 0);

            return ret;
        }

        /// <summary>
        /// Public entry point for a single-message numeric prompt. It resolves the key and
        /// connection the same way as the other wrappers and returns F(644) when no connection is
        /// found.
        /// </summary>
        public static RETURN_CODE pin_promptForNumericKey(int timeout, bool maskInput, int minLen, int maxLen, string message, byte[] signature, string ip, SwipeCallback inputCallback, FailureCallback failureCallback, TimeoutCallback timeoutCallback, CancelPromptCallback cancelPromptCallback)
        {
            if (ip != null)
            {
                if (ip.Length == 0)
                {
                    ip = IDT_Device._ip;
                }
            }
            IDTechComm currentComm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (currentComm == null)
            {
                return (RETURN_CODE)F(644);
            }

            return classDict(ip).pin_promptForNumericKey(timeout, maskInput, minLen, maxLen, message, signature, ip, inputCallback, failureCallback, timeoutCallback, cancelPromptCallback, currentComm);
        }
        /// <summary>
        /// Normalises the timeout, stores four callbacks, validates the signature and the timeout,
        /// and packs a mode byte, the length limits, the message and the signature before sending
        /// them through the connection. On success, pinpadEvent is set and, for a timeout above
        /// F(816), the connection's PIN timer starts with that value.
        /// </summary>
        private RETURN_CODE pin_promptForNumericKey(int timeout, bool maskInput, int minLen, int maxLen, string message, byte[] signature, string ip, SwipeCallback inputCallback, FailureCallback failureCallback, TimeoutCallback timeoutCallback, CancelPromptCallback cancelPromptCallback, IDTechComm currentComm)
        {
            byte[] outdata = new byte[F(648)];

            // Timeout handling takes three steps. A non-zero value below F(652) is raised to
            // F(656); a non-zero value still outside F(672)..F(676) is rejected with F(680); and a
            // value above F(684) is lowered to F(688). Zero passes all three unchanged.
            if ((timeout < F(652)) && (timeout != 0))
            {
                timeout = F(656);
            }
            // Callbacks are stored before validation, so a rejected call still replaces the ones
            // already on the connection. This prompt takes no swipe callback.
            currentComm.pinInputCallback = inputCallback;
            currentComm.pinFailureCallback = failureCallback;
            currentComm.pinTimeoutCallback = timeoutCallback;
            currentComm.pinCancelPromptCallback = cancelPromptCallback;

            if (message == null)
            {
                message = "";
            }
            if (signature == null)
            {
                return (RETURN_CODE)F(660);
            }
            if (signature.Length != F(664))
            {
                return (RETURN_CODE)F(668);
            }
            if (((timeout < F(672)) || (timeout > F(676))) && (timeout != 0))
            {
                return (RETURN_CODE)F(680);
            }
            if (timeout > F(684))
            {
                timeout = F(688);
            }

            if (message == null)
            {
                message = "";
            }
            byte[] messageBytes = System.Text.Encoding.ASCII.GetBytes(message);

            // Unlike the two-line builder, this method sets the listen timeout and the wait flag
            // through the static IDTechComm calls with an empty key rather than on currentComm.
            // IDT_Device._timeout records the normalised value.
            IDTechComm.setListenTimeout((timeout + F(692)) * F(696), "");
            IDTechComm.waitForAdditionalData(F(700) != 0, "");
            IDT_Device._timeout = timeout;

            // The packet is F(704) plus the message bytes. From F(708) it holds the mode byte
            // (F(716) when masking, F(724) otherwise), maxLen, minLen, the message text with no
            // length byte in front, and then F(744) signature bytes.
            byte[] buf = new byte[F(704) + messageBytes.Length];
            int index = F(708);

            if (maskInput)
            {
                buf[index++] = (byte)F(716);
            }
            else
            {
                buf[index++] = (byte)F(724);
            }
            buf[index++] = (byte)maxLen;
            buf[index++] = (byte)minLen;

            if (messageBytes.Length != 0)
            {
                Array.Copy(messageBytes, F(736), buf, index, messageBytes.Length);
                index += messageBytes.Length;
            }

            Array.Copy(signature, F(740), buf, index, F(744));
            if (outdata.Length < F(748))
            {
                return (RETURN_CODE)F(752);
            }

            // buf goes in by ref, so the following scan reads whatever executeCommand leaves in
            // it. The scan and its error mapping match pin_getPAN.
            RETURN_CODE ret = currentComm.executeCommand(outdata, ref buf, F(756) != 0, F(760));

            if (buf != null)
            {
                if (buf.Length != F(764))
                {
                    int addition = F(768);
                    if (buf.Length > F(772))
                    {
                        if (buf[F(776)] == F(780) || buf[F(784)] == F(788))
                        {
                            addition = F(792);
                        }
                    }
                    if ((buf.Length > F(796) + addition) && (buf[F(800) + addition] != 0))
                    {
                        IDTechComm.cancelWaitForAdditionalData("");
                        return Common.getIDGError(buf[F(804)], buf[F(808) + addition]);
                    }
                }
            }

            // The PIN timer starts only on success and only for a timeout above F(816). An error
            // return from the scan above skips both this and the pinpadEvent update.
            if ((ret == RETURN_CODE.RETURN_CODE_DO_SUCCESS) && (currentComm != null))
            {
                currentComm.pinpadEvent = (F(812) != 0);
                if (timeout > F(816))
                {
                    currentComm.startPINTimeout(timeout);
                }
            }

            return ret;
        }

        /// <summary>
        /// Public entry point for an amount prompt. It resolves the key and connection like the
        /// other wrappers and returns F(820) when there is no connection.
        /// </summary>
        public static RETURN_CODE pin_promptForAmount(int timeout, int minLen, int maxLen, string message, byte[] signature, string ip, SwipeCallback inputCallback, FailureCallback failureCallback, TimeoutCallback timeoutCallback, CancelPromptCallback cancelPromptCallback)
        {
            if (ip != null)
            {
                if (ip.Length == 0)
                {
                    ip = IDT_Device._ip;
                }
            }
            IDTechComm currentComm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (currentComm == null)
            {
                return (RETURN_CODE)F(820);
            }

            return classDict(ip).pin_promptForAmount(timeout, minLen, maxLen, message, signature, ip, inputCallback, failureCallback, timeoutCallback, cancelPromptCallback, currentComm);
        }
        /// <summary>
        /// Follows the same flow as the numeric-key builder, but the first byte is fixed at F(884)
        /// instead of depending on a mask choice. Before sending, it sets only the
        /// wait-for-additional-data flag and IDT_Device._timeout; this method assigns no listen
        /// timeout.
        /// </summary>
        private RETURN_CODE pin_promptForAmount(int timeout, int minLen, int maxLen, string message, byte[] signature, string ip, SwipeCallback inputCallback, FailureCallback failureCallback, TimeoutCallback timeoutCallback, CancelPromptCallback cancelPromptCallback, IDTechComm currentComm)
        {
            byte[] outdata = new byte[F(824)];

            // Applies the same three timeout steps as pin_promptForNumericKey, with the bounds
            // F(828)/F(832), F(848)..F(852) and F(860)/F(864).
            if ((timeout < F(828)) && (timeout != 0))
            {
                timeout = F(832);
            }
            currentComm.pinInputCallback = inputCallback;
            currentComm.pinFailureCallback = failureCallback;
            currentComm.pinTimeoutCallback = timeoutCallback;
            currentComm.pinCancelPromptCallback = cancelPromptCallback;

            if (message == null)
            {
                message = "";
            }
            if (signature == null)
            {
                return (RETURN_CODE)F(836);
            }
            if (signature.Length != F(840))
            {
                return (RETURN_CODE)F(844);
            }
            if (((timeout < F(848)) || (timeout > F(852))) && (timeout != 0))
            {
                return (RETURN_CODE)F(856);
            }
            if (timeout > F(860))
            {
                timeout = F(864);
            }
            if (message == null)
            {
                message = "";
            }
            byte[] messageBytes = System.Text.Encoding.ASCII.GetBytes(message);

            IDTechComm.waitForAdditionalData(F(868) != 0, "");
            IDT_Device._timeout = timeout;

            // The packet is F(872) plus the message bytes, laid out from F(876) as the F(884)
            // byte, maxLen, minLen, the message text and F(904) signature bytes.
            byte[] buf = new byte[F(872) + messageBytes.Length];
            int index = F(876);

            buf[index++] = (byte)F(884);
            buf[index++] = (byte)maxLen;
            buf[index++] = (byte)minLen;

            if (messageBytes.Length != 0)
            {
                Array.Copy(messageBytes, F(896), buf, index, messageBytes.Length);
                index += messageBytes.Length;
            }

            Array.Copy(signature, F(900), buf, index, F(904));
            if (outdata.Length < F(908))
            {
                return (RETURN_CODE)F(912);
            }

            RETURN_CODE ret = currentComm.executeCommand(outdata, ref buf, F(916) != 0, F(920));

            if (buf != null)
            {
                if (buf.Length != F(924))
                {
                    int addition = F(928);
                    if (buf.Length > F(932))
                    {
                        if (buf[F(936)] == F(940) || buf[F(944)] == F(948))
                        {
                            addition = F(952);
                        }
                    }
                    if ((buf.Length > F(956) + addition) && (buf[F(960) + addition] != 0))
                    {
                        IDTechComm.cancelWaitForAdditionalData("");
                        return Common.getIDGError(buf[F(964)], buf[F(968) + addition]);
                    }
                }
            }

            // On success, pinpadEvent is set and the PIN timer starts for a timeout above F(976).
            if ((ret == RETURN_CODE.RETURN_CODE_DO_SUCCESS) && (currentComm != null))
            {
                currentComm.pinpadEvent = (F(972) != 0);
                if (timeout > F(976))
                {
                    currentComm.startPINTimeout(timeout);
                }
            }

            return ret;
        }

        /// <summary>
        /// Sends a fixed command and maps a status byte other than F(1004) at F(1000) to an error
        /// code. Unlike pin_getPIN there is no short-form branch, so any failed reply that is not
        /// in the extended form becomes F(1036).
        /// </summary>
        public static RETURN_CODE pin_passThoughMode(bool enable)
        {
            byte[] outdata = new byte[F(980)];

            byte[] buf = new byte[F(984)];

            if (buf.Length < F(988))
            {
                return (RETURN_CODE)F(992);
            }
            RETURN_CODE ret = IDTechComm.sendCommand(buf, ref outdata, F(996) != 0, "");
            if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return ret;
            }
            if (outdata[F(1000)] != F(1004))
            {
                if ((outdata.Length == F(1008)) || (outdata.Length == F(1012)))
                {
                    if (outdata[F(1016)] == F(1020))
                    {
                        return (RETURN_CODE)((outdata[F(1024)] << F(1028)) + outdata[F(1032)]);
                    }
                }
                return (RETURN_CODE)F(1036);
            }
            return ret;
        }

        /// <summary>
        /// Public entry point for cancelling a PIN prompt. It uses the same key and connection
        /// resolution and returns F(1040) when no connection is found.
        /// </summary>
        public static RETURN_CODE pin_cancelPINEntry(string ip)
        {
            if (ip != null)
            {
                if (ip.Length == 0)
                {
                    ip = IDT_Device._ip;
                }
            }
            IDTechComm currentComm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (currentComm == null)
            {
                return (RETURN_CODE)F(1040);
            }

            return classDict(ip).pin_cancelPINEntry(ip, currentComm);
        }

        /// <summary>
        /// Cancels in a fixed order: the transaction cancel, then the connection flags, then
        /// pausing the listener, and only then the device command. Because those steps come first,
        /// they take effect even when executeCommand fails or the reply carries an error status.
        /// </summary>
        private RETURN_CODE pin_cancelPINEntry(string ip, IDTechComm currentComm)
        {
            IDTechComm.transactionCancel("");

            if (currentComm != null)
            {
                // pinpadEvent and _waitForSecondResponse are reassigned only when a pin-pad event
                // was flagged; timeoutValid is reassigned in every case.
                if (currentComm.pinpadEvent)
                {
                    currentComm.pinpadEvent = (F(1044) != 0);
                    currentComm._waitForSecondResponse = (F(1048) != 0);
                }
                currentComm.timeoutValid = (F(1052) != 0);
            }

            Profile.pauseListen(currentComm);

            byte[] indata = new byte[F(1056)];

            byte[] outdata = new byte[F(1060)];

            if (outdata.Length < F(1064))
            {
                return (RETURN_CODE)F(1068);
            }
            // outdata is passed first and indata comes back by ref. The status decoding that
            // follows uses the same extended-code pattern as pin_passThoughMode.
            RETURN_CODE ret = currentComm.executeCommand(outdata, ref indata, F(1072) != 0, F(1076));
            if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return ret;
            }
            if (indata[F(1080)] != F(1084))
            {
                if ((indata.Length == F(1088)) || (indata.Length == F(1092)))
                {
                    if (indata[F(1096)] == F(1100))
                    {
                        return (RETURN_CODE)((indata[F(1104)] << F(1108)) + indata[F(1112)]);
                    }
                }
                return (RETURN_CODE)F(1116);
            }
            return ret;
        }

        /// <summary>
        /// Public entry point for a beep. It resolves the key and connection like the other
        /// wrappers and returns F(1120) when there is no connection.
        /// </summary>
        public static RETURN_CODE pin_sendBeep(int frequency, int duration, string ip)
        {
            if (ip != null)
            {
                if (ip.Length == 0)
                {
                    ip = IDT_Device._ip;
                }
            }
            IDTechComm currentComm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (currentComm == null)
            {
                return (RETURN_CODE)F(1120);
            }

            return classDict(ip).pin_sendBeep(frequency, duration, ip, currentComm);
        }
        /// <summary>
        /// Sends a fixed command through the given connection and decodes its status the same way
        /// pin_cancelPINEntry does. A failed execute is returned before the reply is read.
        /// </summary>
        private RETURN_CODE pin_sendBeep(int frequency, int duration, string ip, IDTechComm currentComm)
        {
            byte[] indata = new byte[F(1124)];

            byte[] outdata = new byte[F(1128)];


            if (outdata.Length < F(1132))
            {
                return (RETURN_CODE)F(1136);
            }

            RETURN_CODE ret = (RETURN_CODE)F(1140);
            ret = currentComm.executeCommand(outdata, ref indata, F(1144) != 0, F(1148));
            if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return ret;
            }
            if (indata[F(1152)] != F(1156))
            {
                if ((indata.Length == F(1160)) || (indata.Length == F(1164)))
                {
                    if (indata[F(1168)] == F(1172))
                    {
                        return (RETURN_CODE)((indata[F(1176)] << F(1180)) + indata[F(1184)]);
                    }
                }
                return (RETURN_CODE)F(1188);
            }
            return ret;
        }

        /// <summary>
        /// Public entry point for manual PAN entry with optional extra fields. It resolves the key
        /// and connection like the other wrappers and returns F(1192) when there is no connection.
        /// </summary>
        public static RETURN_CODE pin_getPanEntry(bool csc, bool expDate, bool ADR, bool ZIP, bool mod10CK, UInt16 timeout, bool encPANOnly, string ip, SwipeCallback cb, TimeoutCallback tcb, CancelPromptCallback cbc)
        {
            if (ip != null)
            {
                if (ip.Length == 0)
                {
                    ip = IDT_Device._ip;
                }
            }
            IDTechComm currentComm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (currentComm == null)
            {
                return (RETURN_CODE)F(1192);
            }
            return classDict(ip).pin_getPanEntry(csc, expDate, ADR, ZIP, mod10CK, timeout, encPANOnly, ip, cb, tcb, cbc, currentComm);
        }
        /// <summary>
        /// Registers the card-data, timeout and cancel callbacks on the connection, sends the
        /// command and checks the reply status with the same marker-dependent offset as pin_getPAN.
        /// On success, the connection's manual and emvEvent flags are assigned and the swipe timer
        /// starts with the caller's timeout.
        /// </summary>
        private RETURN_CODE pin_getPanEntry(bool csc, bool expDate, bool ADR, bool ZIP, bool mod10CK, UInt16 timeout, bool encPANOnly, string ip, SwipeCallback cb, TimeoutCallback tcb, CancelPromptCallback cbc, IDTechComm comm)
        {
            byte[] inData = new byte[F(1196)];

            byte[] outData = new byte[F(1200)];

            // IDT_Device._timeout is updated before anything is sent, so it holds this timeout
            // even if the command later fails.
            IDT_Device._timeout = timeout;
            if (comm != null)
            {
                comm.msrCallback = cb;
                comm.msrTimeoutCallback = tcb;
                comm.msrCancelPromptCallback = cbc;
            }

            byte param = (byte)F(1204);
            if (csc)
            {
                param |= (byte)F(1208);
            }
            if (expDate)
            {
                param |= (byte)F(1212);
            }
            if (ADR)
            {
                param |= (byte)F(1216);
            }
            if (ZIP)
            {
                param |= (byte)F(1220);
            }
            if (mod10CK)
            {
                param |= (byte)F(1224);
            }
            byte[] timeoutBytes = System.BitConverter.GetBytes(timeout);

            if (System.BitConverter.IsLittleEndian)
            {
                System.Array.Reverse(timeoutBytes);
            }
            byte[] cmdData = new byte[F(1228)];
            cmdData[F(1232)] = timeoutBytes[F(1236)];
            cmdData[F(1240)] = timeoutBytes[F(1244)];
            cmdData[F(1248)] = param;
            cmdData[F(1252)] = (byte)F(1256);
            if (encPANOnly)
            {
                cmdData[F(1260)] = (byte)F(1264);
            }

            if (inData.Length < F(1268))
            {
                return (RETURN_CODE)F(1272);
            }
            RETURN_CODE ret = comm.executeCommand(inData, ref outData, F(1276) != 0, F(1280));
            // The single result F(1284) is replaced by F(1288) before the status scan; every other
            // result passes through unchanged.
            if (ret == (RETURN_CODE)F(1284))
            {
                ret = (RETURN_CODE)F(1288);
            }

            // Unlike pin_getPAN, this scan runs on any reply with no exact-length test. It returns
            // the getIDGError code without cancelling a wait for additional data.
            int addition = F(1292);
            if (outData.Length > F(1296))
            {
                if (outData[F(1300)] == F(1304) || outData[F(1308)] == F(1312))
                {
                    addition = F(1316);
                }
            }
            if ((outData.Length > F(1320) + addition) && (outData[F(1324) + addition] != 0))
            {
                return Common.getIDGError(outData[F(1328)], outData[F(1332) + addition]);
            }

            // The swipe timer is started with the UInt16 timeout exactly as the caller passed it;
            // this method neither clamps nor range-checks it.
            if (ret == RETURN_CODE.RETURN_CODE_DO_SUCCESS && comm != null)
            {

                comm.manual = (F(1336) != 0);
                comm.emvEvent = (F(1340) != 0);
                comm.startSwipeTimeout(timeout);
            }

            return ret;
        }


        /// <summary>
        /// Public entry point for PIN capture. It resolves the key and connection like the other
        /// wrappers and returns F(1344) when there is no connection.
        /// </summary>
        public static RETURN_CODE pin_capturePin(int timeout, int type, string PAN, int minPIN, int maxPIN, string message, string ip, SwipeCallback inputCallback, FailureCallback failureCallback, TimeoutCallback timeoutCallback, CancelPromptCallback cancelPromptCallback)
        {
            if (ip != null)
            {
                if (ip.Length == 0)
                {
                    ip = IDT_Device._ip;
                }
            }
            IDTechComm currentComm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (currentComm == null)
            {
                return (RETURN_CODE)F(1344);
            }

            return classDict(ip).pin_capturePin(timeout, type, PAN, minPIN, maxPIN, message, ip, inputCallback, failureCallback, timeoutCallback, cancelPromptCallback, currentComm);
        }
        /// <summary>
        /// Normalises the timeout, stores four callbacks and packs the type, PAN and message into
        /// one packet before sending it. On success it sets pinpadEvent and starts the PIN timer.
        /// Unlike the prompt builders, it reads no device status from the reply: the executeCommand
        /// result is the return value.
        /// </summary>
        private RETURN_CODE pin_capturePin(int timeout, int type, string PAN, int minPIN, int maxPIN, string message, string ip, SwipeCallback inputCallback, FailureCallback failureCallback, TimeoutCallback timeoutCallback, CancelPromptCallback cancelPromptCallback, IDTechComm currentComm)
        {
            // Timeout steps: a non-zero value below F(1348) is raised to F(1352), a non-zero value
            // outside F(1356)..F(1360) is rejected, and anything above F(1368) is lowered to
            // F(1372).
            if ((timeout < F(1348)) && (timeout != 0))
            {
                timeout = F(1352);
            }

            if (((timeout < F(1356)) || (timeout > F(1360))) && (timeout != 0))
            {
                return (RETURN_CODE)F(1364);
            }
            if (timeout > F(1368))
            {
                timeout = F(1372);
            }
            // Here the callbacks are stored after the timeout checks, so a rejected timeout leaves
            // the earlier callbacks in place.
            currentComm.pinInputCallback = inputCallback;
            currentComm.pinFailureCallback = failureCallback;
            currentComm.pinTimeoutCallback = timeoutCallback;
            currentComm.pinCancelPromptCallback = cancelPromptCallback;

            byte[] outdata = new byte[F(1376)];

            if (PAN == null)
            {
                PAN = "";
            }
            byte[] PANBytes = System.Text.Encoding.ASCII.GetBytes(PAN);

            if (message == null)
            {
                message = "";
            }
            byte[] messageBytes = System.Text.Encoding.ASCII.GetBytes(message);

            // The listen timeout here is timeout * F(1380), with no added term as in the two-line
            // builder, so a zero timeout sets a zero listen timeout.
            IDTechComm.setListenTimeout(timeout * F(1380), "");
            IDTechComm.waitForAdditionalData(F(1384) != 0, "");
            IDT_Device._timeout = timeout;

            // The packet size is F(1388) plus the PAN and message bytes. From F(1392) it holds the
            // type, the PAN length, the PAN text, maxPIN, minPIN, the message length and the
            // message text. Example: PAN "1234" and an empty message give F(1388) + 4 bytes, with
            // length bytes 4 and 0. Every length and limit is cast to byte, so values over 255
            // wrap.
            byte[] buf = new byte[F(1388) + PANBytes.Length + messageBytes.Length];
            int index = F(1392);

            buf[index++] = (byte)type;
            buf[index++] = (byte)PANBytes.Length;

            if (PANBytes.Length != 0)
            {
                Array.Copy(PANBytes, F(1404), buf, index, PANBytes.Length);
                index += PANBytes.Length;
            }

            buf[index++] = (byte)maxPIN;
            buf[index++] = (byte)minPIN;

            buf[index++] = (byte)messageBytes.Length;

            if (messageBytes.Length != 0)
            {
                Array.Copy(messageBytes, F(1420), buf, index, messageBytes.Length);
                index += messageBytes.Length;
            }

            if (outdata.Length < F(1424))
            {
                return (RETURN_CODE)F(1428);
            }

            RETURN_CODE ret = currentComm.executeCommand(outdata, ref buf, F(1432) != 0, F(1436));

            if ((ret == RETURN_CODE.RETURN_CODE_DO_SUCCESS) && (currentComm != null))
            {
                currentComm.pinpadEvent = (F(1440) != 0);
                if (timeout > F(1444))
                {
                    currentComm.startPINTimeout(timeout);
                }
            }

            return ret;
        }

        /// <summary>
        /// Public entry point for reading a function key. It resolves the key and connection like
        /// the other wrappers and returns F(1448) when there is no connection.
        /// </summary>
        public static RETURN_CODE pin_getFunctionKey(int timeout, string ip, SwipeCallback inputCallback, FailureCallback failureCallback, TimeoutCallback timeoutCallback, CancelPromptCallback cancelPromptCallback)
        {
            if (ip != null)
            {
                if (ip.Length == 0)
                {
                    ip = IDT_Device._ip;
                }
            }
            IDTechComm currentComm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (currentComm == null)
            {
                return (RETURN_CODE)F(1448);
            }

            return classDict(ip).pin_getFunctionKey(timeout, ip, inputCallback, failureCallback, timeoutCallback, cancelPromptCallback, currentComm);
        }
        /// <summary>
        /// Applies the same three timeout steps as pin_capturePin and stores four callbacks. It
        /// then sets the listen timeout to timeout * F(1488) along with the wait flag, and sends a
        /// fixed command. The reply status is not inspected; after a successful execute,
        /// pinpadEvent is set and the PIN timer starts for a timeout above F(1516).
        /// </summary>
        private RETURN_CODE pin_getFunctionKey(int timeout, string ip, SwipeCallback inputCallback, FailureCallback failureCallback, TimeoutCallback timeoutCallback, CancelPromptCallback cancelPromptCallback, IDTechComm currentComm)
        {
            byte[] indata = new byte[F(1452)];

            byte[] outdata = new byte[F(1456)];

            if ((timeout < F(1460)) && (timeout != 0))
            {
                timeout = F(1464);
            }

            if (((timeout < F(1468)) || (timeout > F(1472))) && (timeout != 0))
            {
                return (RETURN_CODE)F(1476);
            }
            if (timeout > F(1480))
            {
                timeout = F(1484);
            }
            currentComm.pinInputCallback = inputCallback;
            currentComm.pinFailureCallback = failureCallback;
            currentComm.pinTimeoutCallback = timeoutCallback;
            currentComm.pinCancelPromptCallback = cancelPromptCallback;

            IDTechComm.setListenTimeout(timeout * F(1488), "");
            IDTechComm.waitForAdditionalData(F(1492) != 0, "");
            IDT_Device._timeout = timeout;

            if (outdata.Length < F(1496))
            {
                return (RETURN_CODE)F(1500);
            }

            RETURN_CODE ret = currentComm.executeCommand(outdata, ref indata, F(1504) != 0, F(1508));

            if ((ret == RETURN_CODE.RETURN_CODE_DO_SUCCESS) && (currentComm != null))
            {
                currentComm.pinpadEvent = (F(1512) != 0);
                if (timeout > F(1516))
                {
                    currentComm.startPINTimeout(timeout);
                }
            }

            return ret;
        }

        /// <summary>
        /// Sends a fixed command and decodes the reply with the same extended and short error forms
        /// as pin_getPIN. A passing status returns the send result without touching any connection
        /// flag.
        /// </summary>
        public static RETURN_CODE pin_setKeypressCapture(bool showKeyValue)
        {
            byte[] outdata = new byte[F(1524)];

            byte[] buf = new byte[F(1528)];

            if (buf.Length < F(1532))
            {
                return (RETURN_CODE)F(1536);
            }
            RETURN_CODE ret = IDTechComm.sendCommand(buf, ref outdata, F(1540) != 0, "");
            if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return ret;
            }
            if (outdata[F(1544)] != F(1548))
            {
                if ((outdata.Length == F(1552)) || (outdata.Length == F(1556)))
                {
                    if (outdata[F(1560)] == F(1564))
                    {
                        return (RETURN_CODE)((outdata[F(1568)] << F(1572)) + outdata[F(1576)]);
                    }
                }

                if ((outdata.Length == F(1580)) && (outdata[F(1584)] == F(1588)))
                {
                    return (RETURN_CODE)((F(1592)) + outdata[F(1596)]);
                }
                return (RETURN_CODE)F(1600);
            }
            return ret;
        }

        /// <summary>
        /// Sends a fixed command through the static sendCommand and decodes the reply the way
        /// pin_getPIN does. Only the fallback failure assigns pinpadEvent (from F(1680)); the two
        /// mapped error returns leave it as it was. On a passing reply, pinpadEvent and cardSwiped
        /// are both assigned.
        /// </summary>
        public static RETURN_CODE pin_getManualPanEntry(bool csc, bool ADR, bool ZIP)
        {
            byte[] outdata = new byte[F(1604)];

            byte[] buf = new byte[F(1608)];

            IDTechComm currentComm = IDTechComm.currentComm("");

            if (buf.Length < F(1612))
            {
                return (RETURN_CODE)F(1616);
            }
            RETURN_CODE ret = IDTechComm.sendCommand(buf, ref outdata, F(1620) != 0, "");
            if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return ret;
            }
            if (outdata[F(1624)] != F(1628))
            {
                if ((outdata.Length == F(1632)) || (outdata.Length == F(1636)))
                {
                    if (outdata[F(1640)] == F(1644))
                    {
                        return (RETURN_CODE)((outdata[F(1648)] << F(1652)) + outdata[F(1656)]);
                    }
                }

                if ((outdata.Length == F(1660)) && (outdata[F(1664)] == F(1668)))
                {
                    return (RETURN_CODE)((F(1672)) + outdata[F(1676)]);
                }
                if (currentComm != null)
                    currentComm.pinpadEvent = (F(1680) != 0);
                return (RETURN_CODE)F(1684);
            }

            if (currentComm != null)
            {
                currentComm.pinpadEvent = (F(1688) != 0);
                currentComm.cardSwiped = (F(1692) != 0);
            }

            return ret;
        }

        /// <summary>
        /// Follows the same send-and-decode flow as pin_getManualPanEntry, but on a passing reply
        /// only pinpadEvent is assigned, from F(1780).
        /// </summary>
        public static RETURN_CODE pin_promptForAmountInput(int messageID, int languageID, int minLen, int maxLen)
        {
            byte[] outdata = new byte[F(1696)];

            byte[] buf = new byte[F(1700)];

            IDTechComm currentComm = IDTechComm.currentComm("");

            if (buf.Length < F(1704))
            {
                return (RETURN_CODE)F(1708);
            }
            RETURN_CODE ret = IDTechComm.sendCommand(buf, ref outdata, F(1712) != 0, "");
            if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return ret;
            }
            if (outdata[F(1716)] != F(1720))
            {
                if ((outdata.Length == F(1724)) || (outdata.Length == F(1728)))
                {
                    if (outdata[F(1732)] == F(1736))
                    {
                        return (RETURN_CODE)((outdata[F(1740)] << F(1744)) + outdata[F(1748)]);
                    }
                }

                if ((outdata.Length == F(1752)) && (outdata[F(1756)] == F(1760)))
                {
                    return (RETURN_CODE)((F(1764)) + outdata[F(1768)]);
                }
                if (currentComm != null)
                    currentComm.pinpadEvent = (F(1772) != 0);
                return (RETURN_CODE)F(1776);
            }

            if (currentComm != null)
                currentComm.pinpadEvent = (F(1780) != 0);

            return ret;
        }

        /// <summary>
        /// Builds the signed prompt record for a message ID. The connection's firmware version is
        /// fetched through IDT_Device.SharedController on first use and stored on the connection,
        /// so later calls skip the query. Whether the version ends with M(58) decides which of two
        /// strings each case decodes with Common.getByteArray into the signature.
        /// </summary>
        static SecureMessage pin_getSecureMessage(int messageID, IDTechComm comm, string ip)
        {
            SecureMessage secureMessageBytes = new SecureMessage();

            if (comm.firmwareVersion == null)
            {
                string version = null;
                // device_getFirmwareVersion fills version through ref. A null result is stored as
                // well, so the query repeats on the next call until a version is obtained.
                IDT_Device.SharedController.device_getFirmwareVersion(ref version, ip);
                comm.firmwareVersion = version;
            }
            // Without a firmware version no signature can be chosen: the record goes back empty.
            if (comm.firmwareVersion == null)
                return secureMessageBytes;
            // tdynamo selects only the signature in each case below; the line text, lengths and
            // function byte do not depend on it.
            bool tdynamo = (comm.firmwareVersion.EndsWith(M(58)));

            // Cases 0 through 8 cover messageID values from F(1784) up to F(1784) + 8; for
            // example, messageID F(1784) + 2 lands in case 2. Any other ID, including one below
            // F(1784), leaves function and both lengths at 0 and the lines and the signature null.
            switch (messageID - F(1784))
            {
                case 0:
                    secureMessageBytes.function = (byte)F(1788);
                    secureMessageBytes.minLen = F(1792);
                    secureMessageBytes.maxLen = F(1796);
                    secureMessageBytes.line1 = M(67);
                    secureMessageBytes.line2 = M(98);
                    if (tdynamo)
                    {
                        secureMessageBytes.signature = Common.getByteArray(M(129));
                    }
                    else
                    {
                        secureMessageBytes.signature = Common.getByteArray(M(1155));
                    }
                    break;
                case 1:
                    secureMessageBytes.function = (byte)F(1800);
                    secureMessageBytes.minLen = F(1804);
                    secureMessageBytes.maxLen = F(1808);
                    secureMessageBytes.line1 = M(2181);
                    // This message has no second line, so the two-line builder adds neither the
                    // separator byte nor any line2 text to the packet.
                    secureMessageBytes.line2 = "";
                    if (tdynamo)
                    {
                        secureMessageBytes.signature = Common.getByteArray(M(2206));
                    }
                    else
                    {
                        secureMessageBytes.signature = Common.getByteArray(M(3232));
                    }
                    break;
                case 2:
                    secureMessageBytes.function = (byte)F(1812);
                    secureMessageBytes.minLen = F(1816);
                    secureMessageBytes.maxLen = F(1820);
                    secureMessageBytes.line1 = M(4258);
                    secureMessageBytes.line2 = M(4271);
                    if (tdynamo)
                    {
                        secureMessageBytes.signature = Common.getByteArray(M(4302));
                    }
                    else
                    {
                        secureMessageBytes.signature = Common.getByteArray(M(5328));
                    }
                    break;
                case 3:
                    secureMessageBytes.function = (byte)F(1824);
                    secureMessageBytes.minLen = F(1828);
                    secureMessageBytes.maxLen = F(1832);
                    secureMessageBytes.line1 = M(6354);
                    secureMessageBytes.line2 = M(6387);
                    if (tdynamo)
                    {
                        secureMessageBytes.signature = Common.getByteArray(M(6410));
                    }
                    else
                    {
                        secureMessageBytes.signature = Common.getByteArray(M(7436));
                    }
                    break;
                case 4:
                    secureMessageBytes.function = (byte)F(1836);
                    secureMessageBytes.minLen = F(1840);
                    secureMessageBytes.maxLen = F(1844);
                    secureMessageBytes.line1 = M(8462);
                    secureMessageBytes.line2 = M(8489);
                    if (tdynamo)
                    {
                        secureMessageBytes.signature = Common.getByteArray(M(8508));
                    }
                    else
                    {
                        secureMessageBytes.signature = Common.getByteArray(M(9534));
                    }
                    break;
                case 5:
                    secureMessageBytes.function = (byte)F(1848);
                    secureMessageBytes.minLen = F(1852);
                    secureMessageBytes.maxLen = F(1856);
                    secureMessageBytes.line1 = M(10560);
                    // Cases 4, 5 and 8 share this second-line string, and cases 2 and 6 share
                    // M(4271); they differ in the first line, the lengths, the function byte and
                    // the signatures.
                    secureMessageBytes.line2 = M(8489);
                    if (tdynamo)
                    {
                        secureMessageBytes.signature = Common.getByteArray(M(10591));
                    }
                    else
                    {
                        secureMessageBytes.signature = Common.getByteArray(M(11617));
                    }
                    break;
                case 6:
                    secureMessageBytes.function = (byte)F(1860);
                    secureMessageBytes.minLen = F(1864);
                    secureMessageBytes.maxLen = F(1868);
                    secureMessageBytes.line1 = M(12643);
                    secureMessageBytes.line2 = M(4271);
                    if (tdynamo)
                    {
                        secureMessageBytes.signature = Common.getByteArray(M(12676));
                    }
                    else
                    {
                        secureMessageBytes.signature = Common.getByteArray(M(13702));
                    }
                    break;
                case 7:
                    secureMessageBytes.function = (byte)F(1872);
                    secureMessageBytes.minLen = F(1876);
                    secureMessageBytes.maxLen = F(1880);
                    secureMessageBytes.line1 = M(14728);
                    secureMessageBytes.line2 = M(14759);
                    if (tdynamo)
                    {
                        secureMessageBytes.signature = Common.getByteArray(M(14792));
                    }
                    else
                    {
                        secureMessageBytes.signature = Common.getByteArray(M(15818));
                    }
                    break;
                case 8:
                    secureMessageBytes.function = (byte)F(1884);
                    secureMessageBytes.minLen = F(1888);
                    secureMessageBytes.maxLen = F(1892);
                    secureMessageBytes.line1 = M(16844);
                    secureMessageBytes.line2 = M(8489);
                    if (tdynamo)
                    {
                        secureMessageBytes.signature = Common.getByteArray(M(16869));
                    }
                    else
                    {
                        secureMessageBytes.signature = Common.getByteArray(M(17895));
                    }
                    break;
            }
            return secureMessageBytes;
        }

        /// <summary>
        /// Holds one prompt definition. A new instance has function 0, both lengths 0, and null
        /// strings and signature, which is the state pin_promptForInput checks for. The two-line
        /// builder later requires the signature to be exactly F(464) bytes.
        /// </summary>
        class SecureMessage
        {
            public byte function;
            public int minLen;
            public int maxLen;
            public string line1;
            public string line2;
            public byte[] signature;
        };


    }
}
