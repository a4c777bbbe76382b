using System;
using System.Collections.Generic;
using IDTechSDK;

namespace Augusta_msr
{	
	/// <summary>
	/// Keeps one instance per controller key, created on demand by classDict; the static entry
	/// points pick the instance and pass it the device connection.
	/// </summary>
	internal class IDTech_msr
	{

		static Dictionary <string, IDTech_msr> _classDict;
		public IDTech_msr()
		{

		}
		/// <summary>
		/// Use this object if we want to make sure we do not have multiple calls 
		/// at the same time to the SDK. If you make simutaneous calls to the SDK you can have threading issues. This is not likely if you are using just one reader you need to start calling from a different thread. In this case any calls to the SDK would be as a result of user selecting something and then firing off a command.
		/// </summary>
		private static object dictLock = new object( );

		/// <summary>
		/// This class implements the SDK attached to a specific controller. The SDK works with any supported reader. Without specifying this parameter the first device we find is used.
		/// </summary>
		/// <param name="ip">The IP address of the controller. This is Optional but recommended. This allows information to be forwarded to the correct controller.</param>
		/// <returns> Returns a reference to the SDK instance.</returns>
		public static IDTech_msr classDict(string ip)
		{
			// Creating the dictionary and checking then adding a key happen under one lock. Two
			// threads asking for the same new key therefore cannot both reach Add, which throws on
			// a duplicate key.
			lock (dictLock)
			{
				if (IDT_Device.singleClassInstance)
				{
					// force to use the one object 
					ip = "only 1 instance of SDK which refers to 1 instance of IDTechDevice";
				}
				if ((ip == null) || (ip.Length == 0))
				{
					// A null or empty key falls back to the general device address, so callers
					// that omit ip share that entry.
					ip = IDT_Device_GeneralInfo.androidDeviceAddress;
				}
				if (_classDict == null)
				{
					_classDict = new Dictionary <string, IDTech_msr>( );
				}
				if (!_classDict.ContainsKey(ip))
				{
					IDTech_msr c = new IDTech_msr( );
					_classDict.Add(ip, c);
					return c;
				}
				else
				{
					return _classDict[ip];
				}
			}
		}

		/// <summary> This method returns the current version of the DLL.</summary>
		/// <returns>The Assembly DLL version.</returns>
		public static string DLL_Version()
		{
			string programName = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductName;
			string version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
			return string.Format("{0} v{1}", programName, version);
		}

		/// <summary> This method starts the process of reading credit card swipes for the supported readers. The method accepts callbacks describing all actions and uses a number of input parameters.
		/// This method automatically turns on capture mode if off.
		///</summary>
		/// <param name="timeout">The maximum number of seconds the reader will wait for a card to be swiped.</param>
		/// <param name="ip">The IP address of the controller. This is Optional but recommended. This allows information to be forwarded to the correct controller.</param>
		/// <param name="cb">The callback is called when all recognized cards are swiped.</param>
		/// <param name="tcb">The timeout callback, called when the timeout has been reached.</param>
		/// <param name="decb">The callback called when the card could not be decoded.</param>
		/// <returns>
		/// On success returns RETURN_CODE.RETURN_CODE_DO_SUCCES in the returns parameter
		/// On failure returns one of the following:
		/// RETURN_CODE_NO_DEVICE_CONNECT
		/// RETURN_CODE_BAD_ARGUMENT
		/// RESPONDING_GENERAL_ERROR
		/// Note:
		/// If timeout occurs, cancelMSRSwipe should be called.
		/// </returns>
		public static RETURN_CODE msr_startMSRSwipe(int timeout, string ip, SwipeCallback cb, TimeoutCallback tcb, FailureCallback decb)
		{
			// get device 
			// we can target the device by ip here
			if ((ip != null) && (ip.Length == 0))
			{
				// Only an empty string is replaced with the device ip; null goes through unchanged
				// to getComm and to classDict.
				ip = IDT_Device._ip;
			}
			IDTechComm DeviceComm = Profile.getComm(IDT_Device.getDeviceType( ), IDT_Device.getConnectionType( ), ip);
			if (DeviceComm == null)
			{
				return RETURN_CODE.RETURN_CODE_NO_DEVICE_CONNECT;
			}
			else
			{
				return classDict(ip).msr_startMSRSwipe(timeout, ip, cb, tcb, decb, DeviceComm);
			}
		}

		RETURN_CODE msr_startMSRSwipe(int timeout, string ip, SwipeCallback cb, TimeoutCallback tcb, FailureCallback decb, IDTechComm comm)
		{
			if (comm != null)
			{
				// add options
				comm.msrCallback = cb;
				comm.msrDecodeErrorCallback = decb;
				comm.msrTimeoutCallback = tcb;
				// Clears any saved setting from an earlier swipe, so that cancel only restores a
				// setting captured during this start.
				comm._lastMSRSetting = null;
			}
			do
			{
				byte[] command;
				byte[] Temp = new byte [50];
				bool sent = false;

				// Key status and encryption state are read once, then the flag is cleared at the
				// end of this block. Later swipes skip the queries until something sets the flag
				// again.
				if (IDT_Device.needCheckDataKeyExist)
				{
					//try to update isEncryptionEnabled or isCheckDataKeyExist	
					byte[] Data = null;
					RETURN_CODE ret;
					ret = IDT_Device.sharedController.device_getKeyStatus(ref Data);
					// On failure or null data, isCheckDataKeyExist keeps its previous value.
					if (ret == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
					{
						if (Data != null)
						{
							//0x00 = “No Encryption" IsCheckDataKeyExist = False
							//0x01 = “Required for Data Confirmation" IsCheckDataKeyExist = True
							//0x02 = "Reserved" IsCheckDataKeyExist = False !!!!
							if (Data[IDT_Device_GeneralInfo.ReadingDataNumber_KeyStatus] == (byte) DATA_STORAGE_ITEM_KEY_STATUS.DATA_STORAGE_ITEM_KEY_STATUS_USED_FOR_CONFIRM)
							{
								IDT_Device.isCheckDataKeyExist = true;
							}
							else if (Data[IDT_Device_GeneralInfo.ReadingDataNumber_KeyStatus] == (byte) DATA_STORAGE_ITEM_KEY_STATUS.DATA_STORAGE_ITEM_KEY_STATUS_RESERVED_VALUE)
							{
								IDT_Device.isCheckDataKeyExist = false;
							}
							else
							{
								IDT_Device.isCheckDataKeyExist = false;
							}
						}
					}
					bool isEncryptionEnabled = false;
					bool isEncryptionConfigurable = false;
					// isMSREncryptionEnabled is only updated when the query succeeds; otherwise
					// the previous value stands.
					if (IDT_Device.SharedController.config_getEncryptionControl(ref  isEncryptionEnabled, ref  isEncryptionConfigurable) == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
					{
						IDT_Device.isMSREncryptionEnabled = isEncryptionEnabled;
					}
					IDT_Device.needCheckDataKeyExist = false;
				}


				sent = false;
				// The timeout is given in seconds and the listener takes milliseconds; for
				// example, 30 becomes 30000.
				comm._setListenTimeout(timeout * 1000);
                command = Common.getByteArray("0x80 0x20 0x02");
                RETURN_CODE r;
                r = comm.executeCommand(command, ref Temp, sent, 0x00);

				// we may not have errors but unlike other commands the buffer may only contain 1 byte: The response status. lets make it work
				if ((Temp != null) && (Temp.Length == Common.MSR_START_RESPONDLEN) && (Temp[0] != IDT_Device_GeneralInfo.Command_Response_Success))
				{
					// Try to retrieve again
					comm._lastMSRSetting = Common.getHexStringFromBytes(new byte [] { Temp [0] });
					// A short pause lets the reader settle before the follow-up command.
					Common.pause(20);
					command = Common.getByteArray("0x80 0x21");
					r = comm.executeCommand(command, ref Temp, sent, 0x00);
					if (r != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
					{
						return r;
					}
				}

				// save off status
				if (comm != null)
				{
					// cardSwiped stays true while the swipe is pending. Both the failure path and
					// the normal exit below set it back to false.
					comm.cardSwiped = true;
				}

				// try to check device capability

				command = Common.getByteArray("0x80 0x6C 0x08 0x02 0x00 0x00 0x00 0x00 0x00 0x00 0x00 0x00");
				comm.c_waitForAdditionalData(false);

				if (command.Length < 2 + 2 + 0x08)
				{
					return RETURN_CODE.RETURN_CODE_BAD_ARGUMENT;
				}
				r = comm.executeCommand(command, ref Temp, sent, 2000);


				if (r != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
				{
					if (comm != null)
					{
						comm.cardSwiped = false;
					}
					return r;
				}

				if (Temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] != IDT_Device_GeneralInfo.Command_Response_Success)
				{
					if ((Temp.Length == IDT_Device_GeneralInfo.Command_Response_Min_Length || Temp.Length == IDT_Device_GeneralInfo.Command_Response_Fail_Length) && (Temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] == IDT_Device_GeneralInfo.Command_Response_Fail))
					{
						// The device error code becomes the high byte and the extended code the
						// low byte. For example, error 0x08 with extended 0x05 gives RETURN_CODE
						// 0x0805 (2053).
						return (RETURN_CODE) ((((byte) Temp [IDT_Device_GeneralInfo.Command_Response_Error_ErrorCode]) << 8) + Temp [IDT_Device_GeneralInfo.Command_Response_Error_ExtendError]);
					}
					else
					{
						return RETURN_CODE.RESPONDING_GENERAL_ERROR;
					}
				}

				CARD_ACTION cardAction = CARD_ACTION.CARD_ACTION_SWIPE;
				byte[] cardActionData = new byte [20];
				// Only the first byte carries the card action; the other 19 bytes stay zero.
				cardActionData [0] = (byte) cardAction;
				// Listeners are told about the swipe event only after the capability check
				// succeeds.
				IDT_Device.sendCallback(DeviceState.CardAction, cardActionData, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ip);

				if (comm != null)
				{
					comm.cardSwiped = false;
				}
				// r is returned from inside a do/while(false), so the loop body always runs
				// exactly once.
				return r;
			}
			while (false);
		}


		/// <summary> This method turns on capture mode on the reader.</summary>
		/// <param name="isBufferMode">If this variable is true the mode is buffer mode. Other modes are not supported.</param>
		/// <param name="withNotification">If this variable is true card capture generates a notification</param>
		/// <returns>
		///RETURN_CODE_DO_SUCCESS If the operation succeeds.
		/// Error codes:
		///RETURN_CODE_NOT_SUPPORT, RETURN_CODE_BAD_ARGUMENT, RESPONDING_GENERAL_ERROR
		///</returns>
		public static RETURN_CODE msr_captureMode(bool isBufferMode,bool withNotification = false)
		{
			byte[] temp = new byte [50];
			byte[] command = new byte [50];
			bool sent = false;

			if (isBufferMode)
			{
				if (withNotification)
				{
					command = Common.getByteArray("0x80 0x1E");
				}
				else
				{
				command = Common.getByteArray("0x80 0x21");
				}
			}
			else
			{
				return RETURN_CODE.RETURN_CODE_NOT_SUPPORT;
			}
			if (command.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_BAD_ARGUMENT;
			}

			RETURN_CODE ret;
			ret = IDTechComm.sendCommand(command, ref temp, sent, "");
			if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
			{
				return ret;
			}

			if (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] != IDT_Device_GeneralInfo.Command_Response_Success)
			{
				if ((temp.Length == IDT_Device_GeneralInfo.Command_Response_Min_Length || temp.Length == IDT_Device_GeneralInfo.Command_Response_Fail_Length) && (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] == IDT_Device_GeneralInfo.Command_Response_Fail))
				{
					return (RETURN_CODE) ((((byte) temp [IDT_Device_GeneralInfo.Command_Response_Error_ErrorCode]) << 8) + temp [IDT_Device_GeneralInfo.Command_Response_Error_ExtendError]);
				}
				else
				{
					return RETURN_CODE.RESPONDING_GENERAL_ERROR;
				}
			}
			return ret;
		}

		/// <summary> This method disable card capture</summary>
		///<returns>
		///RETURN_CODE_DO_SUCCESS If the operation succeeds.
		/// Error codes:
		///RETURN_CODE_BAD_ARGUMENT, RESPONDING_GENERAL_ERROR
		///</returns>
		public static RETURN_CODE msr_disable()
		{
			byte[] temp = new byte [50];
			byte[] command = new byte [50];
			bool sent = false;

			command = Common.getByteArray("0x80 0x60");

			if (command.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_BAD_ARGUMENT;
			}

			RETURN_CODE ret;
			ret = IDTechComm.sendCommand(command, ref temp, sent, "");
			if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
			{
				return ret;
			}

			if (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] != IDT_Device_GeneralInfo.Command_Response_Success)
			{
				if ((temp.Length == IDT_Device_GeneralInfo.Command_Response_Min_Length || temp.Length == IDT_Device_GeneralInfo.Command_Response_Fail_Length) && (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] == IDT_Device_GeneralInfo.Command_Response_Fail))
				{
					return (RETURN_CODE) ((((byte) temp [IDT_Device_GeneralInfo.Command_Response_Error_ErrorCode]) << 8) + temp [IDT_Device_GeneralInfo.Command_Response_Error_ExtendError]);
				}
				else
				{
					return RETURN_CODE.RESPONDING_GENERAL_ERROR;
				}
			}
			return ret;
		}

		/// <summary> Get status of card capture</summary>
		/// <param name="enable">Get if card capture is active</param>
		/// <param name="isBufferMode">True if BufferMode</param>
		/// <param name="withNotification">True if capture generates a notification</param>
		///<returns>
		///RETURN_CODE_DO_SUCCESS If the operation succeeds. If fail the return value is set to the error code of the response. 
		/// Error codes:
		///RETURN_CODE_BAD_ARGUMENT, RESPONDING_GENERAL_ERROR
		///</returns>
		public static RETURN_CODE msr_getFunctionStatus(ref bool enable, ref bool isBufferMode,ref bool withNotification)
		{
			byte[] temp = new byte [50];
			byte[] command = new byte [50];
			bool sent = false;
			command = Common.getByteArray("0x80 0x6C 0x00 0x03 0x01 0x00 0x00 0x00 0x00 0x00 0x00 0x00");

			if (command.Length < 5)
			{
				return RETURN_CODE.RETURN_CODE_BAD_ARGUMENT;
			}

			RETURN_CODE ret;
			ret = IDTechComm.sendCommand(command, ref temp, sent, "");
			if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
			{
				return ret;
			}

			if (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] != IDT_Device_GeneralInfo.Command_Response_Success)
			{
				if ((temp.Length == IDT_Device_GeneralInfo.Command_Response_Min_Length || temp.Length == IDT_Device_GeneralInfo.Command_Response_Fail_Length) && (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] == IDT_Device_GeneralInfo.Command_Response_Fail))
				{
					return (RETURN_CODE) ((((byte) temp [IDT_Device_GeneralInfo.Command_Response_Error_ErrorCode]) << 8) + temp [IDT_Device_GeneralInfo.Command_Response_Error_ExtendError]);
				}
				else
				{
					return RETURN_CODE.RESPONDING_GENERAL_ERROR;
				}
			}

			// Only the listed status values set the ref outputs. Any other value leaves enable,
			// isBufferMode and withNotification as the caller passed them.
			byte status = temp [IDT_Device_GeneralInfo.ReadingDataNumber_ErrorFirstByte];
			if (status == (byte) STATUS_CARD_CAPTURE_BUFFER.STATUS_CARD_CAPTURE_BUFFER_RESERVED_VALUE)
			{
				enable = false;
			}
			else if (status == (byte) STATUS_CARD_CAPTURE_BUFFER.STATUS_CARD_CAPTURE_BUFFER_IN_PROGRESS)
			{
				enable = true;
				isBufferMode = false;
				withNotification = false;
			}
			else if (status == (byte) STATUS_CARD_CAPTURE_BUFFER.STATUS_CARD_CAPTURE_BUFFER_IN_PROGRESS_WITH_NOTIFICATION) {
				enable = true;
				isBufferMode = false;
				withNotification = true;
			}
			else if (status == (byte)STATUS_CARD_CAPTURE_BUFFER.STATUS_CARD_CAPTURE_BUFFER_ONE_TIME || status == (byte) STATUS_CARD_CAPTURE_BUFFER.STATUS_CARD_CAPTURE_BUFFER_ONE_TIME_WITH_NOTIFICATION)
			{
				enable = true;
				isBufferMode = true;
				withNotification = status == (byte) STATUS_CARD_CAPTURE_BUFFER.STATUS_CARD_CAPTURE_BUFFER_ONE_TIME_WITH_NOTIFICATION;
			}
			return ret;
		}


		/// <summary> This method is called when we want to ignore all track data read.</summary>
		/// <returns>
		/// RETURN_CODE_DO_SUCCESS If the operation succeeds.
		/// Error codes:
		/// RETURN_CODE_BAD_ARGUMENT
		///</returns>
		public static RETURN_CODE msr_flushTrackData()
		{
			byte[] temp = new byte [50];
			byte[] command = new byte [50];

			command = Common.getByteArray("0x80 0x68");

			if (command.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_BAD_ARGUMENT;
			}
			// the reader discards the track data it keeps
			RETURN_CODE result = IDTechComm.sendCommand(command, ref temp, false, "");
			return result;
		}

		/// <summary> Switch USB keyboard mode</summary>
		/// <param name="bIsUSBKeyboardMode">Set true if switching in to USB Keyboard mode</param>
		/// <returns>
		/// RETURN_CODE_DO_SUCCESS If the operation succeeds.
		/// Error codes:
		/// RETURN_CODE_BAD_ARGUMENT
		///</returns>
		public static RETURN_CODE msr_switchUSBInterfaceMode(bool bIsUSBKeyboardMode)
		{
			byte[] temp = new byte [50];
			byte[] command = new byte [50];
			bool needConnect = false;

			if (bIsUSBKeyboardMode)
			{
				command = Common.getByteArray("0x80 0xEB 0x02");
			}
			else
			{
				command = Common.getByteArray("0x80 0xEB 0x01");
			}

			needConnect = false;
			if (command.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_BAD_ARGUMENT;
			}

			RETURN_CODE ret = IDTechComm.sendCommand(command, ref temp, needConnect, "");
			if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
			{
				return ret;
			}
			// After the mode switch the USB device is closed. The code then waits 100 ms, checks
			// for the disconnect, waits 2000 ms and checks for a reconnect. The call blocks for at
			// least about 2.1 seconds.
			Profile.closeDevice(IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA, DEVICE_INTERFACE_Types.INTERFACE_TYPE_USB, "");
			Common.pause(100);
			IDTechComm.checkForDisconect( );
			Common.pause(2000);
			IDTechComm.checkForConnect( );
			return ret;
		}


		/// <summary> This method cancels a card swipe.</summary>
		/// <param name="ip">The IP address of the controller. This is Optional but recommended. This allows information to be forwarded to the correct controller.</param>
		///<returns>
		///  RETURN_CODE_DO_SUCCESS If the operation succeeds.
		///  Error codes:
		///  RETURN_CODE_NO_DEVICE_CONNECT, RETURN_CODE_BAD_ARGUMENT, RESPONDING_GENERAL_ERROR
		///</returns>
		public static RETURN_CODE msr_cancelMSRSwipe(string ip)
		{
			if ((ip != null) && (ip.Length == 0))
			{
				ip = IDT_Device._ip;
			}
			IDTechComm DeviceComm = Profile.getComm(IDT_Device.getDeviceType( ), IDT_Device.getConnectionType( ), ip);
			if (DeviceComm == null)
			{
				return RETURN_CODE.RETURN_CODE_NO_DEVICE_CONNECT;
			}
			else
			{
				return classDict(ip).msr_cancelMSRSwipe(ip, DeviceComm);
			}
		}


		RETURN_CODE msr_cancelMSRSwipe(string ip, IDTechComm comm)
		{
			// A manual connection gets an extra 100 ms pause just before cancel returns.
			bool pauseAfterCancel = false;
			do
			{
				// if we have a comm then we should check other stuff
				if (comm != null)
				{
					if (comm.manual)
					{
						pauseAfterCancel = true;
					}
				}

				// update sdk status
				if (comm != null)
				{
					// update sdk status
					IDT_Device.resetSDKStatus(ip);
					// determine if we have a timeout
					comm.timeoutValid = false;
				}
				comm.c_cancelWaitForAdditionalData( );
				// The pause gives the wait loop time to stop before new commands go out.
				Common.pause(100);

				// now process the request
				byte[] temp = new byte [50];
				byte[] command = new byte [50];
				bool sent = false;

				// Both listener flags are cleared so the next swipe starts from a fresh wait
				// state.
				comm._cancelListenForDataLoop = false;
				comm._waitForAdditionalData_BufferMode = false;
				command = Common.getByteArray("0x80 0x21");
				sent = false;

				if (command.Length < 2)
				{
					return RETURN_CODE.RETURN_CODE_BAD_ARGUMENT;
				}

				RETURN_CODE r = comm.executeCommand(command, ref temp, sent, 0x00);
				if (r != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
				{
					return r;
				}

				if (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] != IDT_Device_GeneralInfo.Command_Response_Success)
				{
					if ((temp.Length == IDT_Device_GeneralInfo.Command_Response_Min_Length || temp.Length == IDT_Device_GeneralInfo.Command_Response_Fail_Length) && (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] == IDT_Device_GeneralInfo.Command_Response_Fail))
					{
						return (RETURN_CODE) ((((byte) temp [IDT_Device_GeneralInfo.Command_Response_Error_ErrorCode]) << 8) + temp [IDT_Device_GeneralInfo.Command_Response_Error_ExtendError]);
					}
					else
					{
						return RETURN_CODE.RESPONDING_GENERAL_ERROR;
					}
				}
				// Restores the status byte saved by msr_startMSRSwipe and then clears it, so it is
				// sent back at most once. The result of the restore command is not checked.
				if (comm._lastMSRSetting != null)
				{
					byte[] restoreCommand = Common.getByteArray("0x80 0x20" + comm._lastMSRSetting);
					byte[] temp2 = new byte [50];
					comm.executeCommand(restoreCommand, ref temp2, false, 0x00);
					comm._lastMSRSetting = null;
				}
				if (comm != null)
				{
					comm.cardSwiped = false;
				}
				if (pauseAfterCancel)
				{
					Common.pause(100);
				}
				return r;
			}
			while (false);
		}


		/// <summary> This method sets the MSR track value.</summary>
		/// <param name="val">Track value</param>
		/// <param name="ip">The IP address of the controller. This is Optional but recommended. This allows information to be forwarded to the correct controller.</param>
		/// <returns>
		///RETURN_CODE_DO_SUCCESS If the operation succeeds.
		/// Error codes:
		///RETURN_CODE_NO_DEVICE_CONNECT, RETURN_CODE_BAD_ARGUMENT, RESPONDING_GENERAL_ERROR
		///</returns>
		public static RETURN_CODE msr_setMSRTrack(int val, string ip)
		{
			if ((ip != null) && (ip.Length == 0))
			{
				ip = IDT_Device._ip;
			}
			IDTechComm DeviceComm = Profile.getComm(IDT_Device.getDeviceType( ), IDT_Device.getConnectionType( ), ip);
			if (DeviceComm == null)
			{
				return RETURN_CODE.RETURN_CODE_NO_DEVICE_CONNECT;
			}
			else
			{
				return classDict(ip).msr_setMSRTrack(val, ip, DeviceComm);
			}
		}


		RETURN_CODE msr_setMSRTrack(int val, string ip, IDTechComm comm)
		{
			byte[] temp = new byte [50];
			byte[] command = new byte [50];
			bool sent = false;

			command = Common.getByteArray("0x80 0x79" + ((byte) val).ToString("X2"));

			if (command.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_BAD_ARGUMENT;
			}
			RETURN_CODE r = comm.executeCommand(command, ref temp, sent, 0x00);
			if (r != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
			{
				return r;
			}

			// A minimum-length response with a zero byte at the error offset is treated as a
			// general error.
			if ((temp.Length == IDT_Device_GeneralInfo.Command_Response_Min_Length) && (temp[IDT_Device_GeneralInfo.ReadingDataNumber_ErrorFirstByte + IDT_Device_GeneralInfo.Command_Response_Error_Offset] == 0))
			{
				return RETURN_CODE.RESPONDING_GENERAL_ERROR;
			}

			// When the message byte reports a CBC change or init, the error byte is read one
			// position after ErrorFirstByte instead of at the default message offset.
			int offset = IDT_Device_GeneralInfo.Command_Response_Error_Msg_Offset;
			if (temp.Length > IDT_Device_GeneralInfo.Command_Response_Error_Msg_Offset)
			{
				if ((temp[IDT_Device_GeneralInfo.Command_Response_Error_Msg_Offset] == (byte) STATUS_CBC_MSG.MSG_CBC_CHANGED) || (temp[IDT_Device_GeneralInfo.Command_Response_Error_Msg_Offset] == (byte) STATUS_CBC_MSG.MSG_CBC_INIT))
				{
					offset = 0x01;
				}
			}
			// A non-zero byte at the chosen offset is turned into an SDK error through
			// getIDGError.
			if (temp != null && temp.Length > offset && temp[IDT_Device_GeneralInfo.ReadingDataNumber_ErrorFirstByte + offset] != 0)
			{
				return Common.getIDGError(temp [IDT_Device_GeneralInfo.Command_Response_Error_ErrorCode], temp [IDT_Device_GeneralInfo.ReadingDataNumber_ErrorFirstByte + offset]);
			}
			return r;
		}


		/// <summary> This method retrieves the MSR track value.</summary>
		/// <param name="val">Track value</param>
		/// <param name="ip">The IP address of the controller. This is Optional but recommended. This allows information to be forwarded to the correct controller.</param>
		/// <returns>
		///RETURN_CODE_DO_SUCCESS If the operation succeeds.
		/// Error codes:
		///RETURN_CODE_NO_DEVICE_CONNECT, RETURN_CODE_BAD_ARGUMENT, RESPONDING_GENERAL_ERROR
		///</returns>
		public static RETURN_CODE msr_getMSRTrack(ref int val, string ip)
		{
			if ((ip != null) && (ip.Length == 0))
			{
				ip = IDT_Device._ip;
			}
			IDTechComm DeviceComm = Profile.getComm(IDT_Device.getDeviceType( ), IDT_Device.getConnectionType( ), ip);
			if (DeviceComm == null)
			{
				return RETURN_CODE.RETURN_CODE_NO_DEVICE_CONNECT;
			}
			else
			{
				return classDict(ip).msr_getMSRTrack(ref val, ip, DeviceComm);
			}
		}


		RETURN_CODE msr_getMSRTrack(ref int val, string ip, IDTechComm comm)
		{
			byte[] temp = new byte [50];
			byte[] command = new byte [50];
			bool sent = false;

			command = Common.getByteArray("0x80 0x7A");

			if (command.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_BAD_ARGUMENT;
			}
			RETURN_CODE r = comm.executeCommand(command, ref temp, sent, 0x00);
			if (r != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
			{
				return r;
			}

			if ((temp.Length == IDT_Device_GeneralInfo.Command_Response_Min_Length) && (temp[IDT_Device_GeneralInfo.ReadingDataNumber_ErrorFirstByte + IDT_Device_GeneralInfo.Command_Response_Error_Offset] == 0))
			{
				return RETURN_CODE.RESPONDING_GENERAL_ERROR;
			}

			int offset = IDT_Device_GeneralInfo.Command_Response_Error_Msg_Offset;
			if (temp.Length > IDT_Device_GeneralInfo.Command_Response_Error_Msg_Offset)
			{
				if ((temp[IDT_Device_GeneralInfo.Command_Response_Error_Msg_Offset] == (byte) STATUS_CBC_MSG.MSG_CBC_CHANGED) || (temp[IDT_Device_GeneralInfo.Command_Response_Error_Msg_Offset] == (byte) STATUS_CBC_MSG.MSG_CBC_INIT))
				{
					offset = 0x01;
				}
			}
			if (temp != null && temp.Length > offset && temp[IDT_Device_GeneralInfo.ReadingDataNumber_ErrorFirstByte + offset] != 0)
			{
				return Common.getIDGError(temp [IDT_Device_GeneralInfo.Command_Response_Error_ErrorCode], temp [IDT_Device_GeneralInfo.ReadingDataNumber_ErrorFirstByte + offset]);
			}

			// The track value is a single byte (0 to 255). If the response is too short, val keeps
			// the caller's value.
			if (temp.Length > IDT_Device_GeneralInfo.MSR_TRACK_VALUE_OFFSET)
			{
				val = temp [IDT_Device_GeneralInfo.MSR_TRACK_VALUE_OFFSET];
			}
			return r;
		}


		/// <summary> This method retrieves the white list. </summary>
		/// <param name="value">White list return value</param>
		/// <returns>
		///RETURN_CODE_DO_SUCCESS If the operation succeeds.
		/// Error codes:
		///RETURN_CODE_BAD_ARGUMENT, RESPONDING_GENERAL_ERROR
		///</returns>
		public static RETURN_CODE msr_RetrieveWhiteList(ref byte[] value)
		{
			byte[] temp = new byte [50];
			byte[] command = new byte [50];
			bool sent = false;
			command = Common.getByteArray("0x80 0x67");

			if (command.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_BAD_ARGUMENT;
			}

			RETURN_CODE ret;
			ret = IDTechComm.sendCommand(command, ref temp, sent, "");
			if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
			{
				return ret;
			}

			// A success header is not enough. The response must also reach two bytes past the
			// message offset before any data byte is read.
			if (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] != IDT_Device_GeneralInfo.Command_Response_Success || temp.Length < IDT_Device_GeneralInfo.Command_Response_Error_Msg_Offset + 0x02)
			{
				if ((temp.Length == IDT_Device_GeneralInfo.Command_Response_Min_Length || temp.Length == IDT_Device_GeneralInfo.Command_Response_Fail_Length) && (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] == IDT_Device_GeneralInfo.Command_Response_Fail))
				{
					return (RETURN_CODE) ((((byte) temp [IDT_Device_GeneralInfo.Command_Response_Error_ErrorCode]) << 8) + temp [IDT_Device_GeneralInfo.Command_Response_Error_ExtendError]);
				}
				else
				{
					return RETURN_CODE.RESPONDING_GENERAL_ERROR;
				}
			}
			// The white-list length is a big-endian 16-bit value; for example, bytes 0x01 0x2C
			// give 300.
			int len = temp [IDT_Device_GeneralInfo.Command_Response_Error_Msg_Offset] * 256 + temp [IDT_Device_GeneralInfo.Command_Response_Min_Length];
			// value is only replaced when the read status is success and the length exceeds the
			// error length. Otherwise the caller's array is left as it was.
			if (temp [IDT_Device_GeneralInfo.Command_Response_Fail_Length] == (byte) STATUS_WL_Cmd.STATUS_WL_READ_SUCCESS && len > IDT_Device_GeneralInfo.Command_Response_Error_Length)
			{
				value = new byte [len];
				Buffer.BlockCopy(temp, IDT_Device_GeneralInfo.Command_Response_Error_Msg_Offset + 0x03, value, IDT_Device_GeneralInfo.ReadingDataNumber_BinaryResults, len);
			}
			return ret;
		}


		/// <summary> This method sets the white list. </summary>
		/// <param name="val">White list to set</param>
		/// <param name="MAC">MAC to verify</param>
		/// <returns>
		///RETURN_CODE_DO_SUCCESS If the operation succeeds.
		/// Error codes:
		///RETURN_CODE_BAD_ARGUMENT, RESPONDING_GENERAL_ERROR
		///</returns>
		public static RETURN_CODE msr_setWhiteList(byte[] val, byte[] MAC)
		{
			byte[] temp = new byte [50];
			byte[] command = new byte [50];
			bool sent = false;
			if (val == null)
			{
				return RETURN_CODE.RETURN_CODE_BAD_ARGUMENT;
			}
			// A null MAC is replaced by 8 zero bytes; maclen is taken from that array.
			if (MAC == null)
			{
				MAC = new byte [8];
			}
			int whitelistLen = val.Length;
			int maclen = MAC.Length;
			// The frame is the command, then the encoded data length, then the list bytes, then the
			// MAC.
			command = Common.getByteArray("0x80 0x66" + Common.getDataLength(whitelistLen) + Common.getHexStringFromBytes(val) + Common.getHexStringFromBytes(MAC));
			if (command.Length < 5)
			{
				return RETURN_CODE.RETURN_CODE_BAD_ARGUMENT;
			}

			RETURN_CODE ret;
			ret = IDTechComm.sendCommand(command, ref temp, sent, "");
			if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
			{
				return ret;
			}

			if (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] != IDT_Device_GeneralInfo.Command_Response_Success)
			{
				if ((temp.Length == IDT_Device_GeneralInfo.Command_Response_Min_Length || temp.Length == IDT_Device_GeneralInfo.Command_Response_Fail_Length) && (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] == IDT_Device_GeneralInfo.Command_Response_Fail))
				{
					return (RETURN_CODE) ((((byte) temp [IDT_Device_GeneralInfo.Command_Response_Error_ErrorCode]) << 8) + temp [IDT_Device_GeneralInfo.Command_Response_Error_ExtendError]);
				}
				else
				{
					return RETURN_CODE.RESPONDING_GENERAL_ERROR;
				}
			}
			return ret;
		}

		/// <summary> This method returns a value pertaining to a setting from the reader</summary>
		///<param name="setting">The setting to get</param>
		///<param name="value">The value pertaining to the setting returned</param>
		///<returns>
		/// RETURN_CODE_DO_SUCCESS If the operation succeeds.
		/// Error codes:
		/// RETURN_CODE_BAD_ARGUMENT, RESPONDING_GENERAL_ERROR
		///</returns>
		public static RETURN_CODE msr_getSetting(byte setting, ref byte value)
		{
			byte[] temp = new byte [50];
			byte[] command = new byte [50];
			bool sent = false;
			// The setting id is appended as two hex digits; for example, setting 0x17 gives "8078
			// 17".
			command = Common.getByteArray("0x80 0x78" + setting.ToString("X2"));

			if (command.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_BAD_ARGUMENT;
			}

			RETURN_CODE ret;
			ret = IDTechComm.sendCommand(command, ref temp, sent, "");
			if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
			{
				return ret;
			}

			if (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] != IDT_Device_GeneralInfo.Command_Response_Success || temp.Length < IDT_Device_GeneralInfo.Command_Response_Error_Msg_Offset + 0x02)
			{
				if ((temp.Length == IDT_Device_GeneralInfo.Command_Response_Min_Length || temp.Length == IDT_Device_GeneralInfo.Command_Response_Fail_Length) && (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] == IDT_Device_GeneralInfo.Command_Response_Fail))
				{
					return (RETURN_CODE) ((((byte) temp [IDT_Device_GeneralInfo.Command_Response_Error_ErrorCode]) << 8) + temp [IDT_Device_GeneralInfo.Command_Response_Error_ExtendError]);
				}
				else
				{
					return RETURN_CODE.RESPONDING_GENERAL_ERROR;
				}
			}
			// The setting value is the single byte at the message offset; longer values are
			// ignored here.
			value = temp [IDT_Device_GeneralInfo.Command_Response_Error_Msg_Offset];

			return ret;
		}


		/// <summary> This method returns multiple values of a setting</summary>
		///<param name="setting">The setting to get</param>
		///<param name="value">The value pertaining to the setting returned</param>
		///<returns>
		/// RETURN_CODE_DO_SUCCESS If the operation succeeds.
		/// Error codes:
		/// RETURN_CODE_BAD_ARGUMENT, RESPONDING_GENERAL_ERROR
		///</returns>
		public static RETURN_CODE msr_getSettings(byte setting, ref byte[] value)
		{
			byte[] temp = new byte [50];
			byte[] command = new byte [50];
			bool sent = false;

			command = Common.getByteArray("0x80 0x78" + setting.ToString("X2"));

			if (command.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_BAD_ARGUMENT;
			}

			RETURN_CODE ret;
			ret = IDTechComm.sendCommand(command, ref temp, sent, "");
			if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
			{
				return ret;
			}

			if (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] != IDT_Device_GeneralInfo.Command_Response_Success || temp.Length < IDT_Device_GeneralInfo.Command_Response_Error_Msg_Offset + 0x02)
			{
				if ((temp.Length == IDT_Device_GeneralInfo.Command_Response_Min_Length || temp.Length == IDT_Device_GeneralInfo.Command_Response_Fail_Length) && (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] == IDT_Device_GeneralInfo.Command_Response_Fail))
				{
					return (RETURN_CODE) ((((byte) temp [IDT_Device_GeneralInfo.Command_Response_Error_ErrorCode]) << 8) + temp [IDT_Device_GeneralInfo.Command_Response_Error_ExtendError]);
				}
				else
				{
					return RETURN_CODE.RESPONDING_GENERAL_ERROR;
				}
			}

			// The first data byte is a length that must be above 2. Byte 3 must equal that length
			// plus 2; for example, length 4 needs byte 3 to be 6. If either check fails, value is
			// left unchanged.
			if ((temp [IDT_Device_GeneralInfo.Command_Response_Error_Msg_Offset] > 0x02) && (temp [0x03] == temp [IDT_Device_GeneralInfo.Command_Response_Error_Msg_Offset] + 0x02))
			{
				value = new byte [temp [IDT_Device_GeneralInfo.Command_Response_Error_Msg_Offset]];
				Buffer.BlockCopy(temp, IDT_Device_GeneralInfo.Command_Response_Error_Msg_Offset + 1, value, IDT_Device_GeneralInfo.ReadingDataNumber_BinaryResults, temp [IDT_Device_GeneralInfo.Command_Response_Error_Msg_Offset]);
			}

			return ret;
		}


		/// <summary> This method returns a byte indicating if the PAN ID is clear.</summary>
		/// <param name="value">The return byte</param>
		///<returns>
		/// RETURN_CODE_DO_SUCCESS If the operation succeeds.
		/// Error codes:
		/// RETURN_CODE_BAD_ARGUMENT, RESPONDING_GENERAL_ERROR
		///</returns>
		public static RETURN_CODE msr_getClearPANID(ref byte value)
		{
			byte[] temp = new byte [50];
			byte[] command = new byte [50];
			bool sent = false;

			command = Common.getByteArray("0x80 0x78 0x17");

			if (command.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_BAD_ARGUMENT;
			}

			RETURN_CODE ret;
			ret = IDTechComm.sendCommand(command, ref temp, sent, "");
			if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
			{
				return ret;
			}

			if (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] != IDT_Device_GeneralInfo.Command_Response_Success || temp.Length < IDT_Device_GeneralInfo.Command_Response_Error_Msg_Offset + 0x02)
			{
				if ((temp.Length == IDT_Device_GeneralInfo.Command_Response_Min_Length || temp.Length == IDT_Device_GeneralInfo.Command_Response_Fail_Length) && (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] == IDT_Device_GeneralInfo.Command_Response_Fail))
				{
					return (RETURN_CODE) ((((byte) temp [IDT_Device_GeneralInfo.Command_Response_Error_ErrorCode]) << 8) + temp [IDT_Device_GeneralInfo.Command_Response_Error_ExtendError]);
				}
				else
				{
					return RETURN_CODE.RESPONDING_GENERAL_ERROR;
				}
			}
			value = temp [IDT_Device_GeneralInfo.Command_Response_Error_Msg_Offset];

			return ret;
		}


		/// <summary> This method returns the expiration mask setting.</summary>
		/// <param name="value">The return byte</param>
		///<returns>
		/// RETURN_CODE_DO_SUCCESS If the operation succeeds.
		/// Error codes:
		/// RETURN_CODE_BAD_ARGUMENT, RESPONDING_GENERAL_ERROR
		///</returns>
		public static RETURN_CODE msr_getExpirationMask(ref byte value)
		{
			byte[] temp = new byte [50];
			byte[] command = new byte [50];
			bool sent = false;

			command = Common.getByteArray("0x80 0x78 0x18");

			if (command.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_BAD_ARGUMENT;
			}

			RETURN_CODE ret;
			ret = IDTechComm.sendCommand(command, ref temp, sent, "");
			if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
			{
				return ret;
			}

			if (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] != IDT_Device_GeneralInfo.Command_Response_Success || temp.Length < IDT_Device_GeneralInfo.Command_Response_Error_Msg_Offset + 0x02)
			{
				if ((temp.Length == IDT_Device_GeneralInfo.Command_Response_Min_Length || temp.Length == IDT_Device_GeneralInfo.Command_Response_Fail_Length) && (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] == IDT_Device_GeneralInfo.Command_Response_Fail))
				{
					return (RETURN_CODE) ((((byte) temp [IDT_Device_GeneralInfo.Command_Response_Error_ErrorCode]) << 8) + temp [IDT_Device_GeneralInfo.Command_Response_Error_ExtendError]);
				}
				else
				{
					return RETURN_CODE.RESPONDING_GENERAL_ERROR;
				}
			}
			value = temp [IDT_Device_GeneralInfo.Command_Response_Error_Msg_Offset];

			return ret;
		}


		/// <summary> This method returns the swipe encryption type. </summary>
		/// <param name="encryption">The return byte</param>
		///<returns>
		/// RETURN_CODE_DO_SUCCESS If the operation succeeds.
		/// Error codes:
		/// RETURN_CODE_BAD_ARGUMENT, RESPONDING_GENERAL_ERROR
		///</returns>
		public static RETURN_CODE msr_getSwipeEncryption(ref byte encryption)
		{
			byte[] temp = new byte [50];
			byte[] command = new byte [50];
			bool sent = false;

			command = Common.getByteArray("0x80 0x78 0x24");

			if (command.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_BAD_ARGUMENT;
			}

			RETURN_CODE ret;
			ret = IDTechComm.sendCommand(command, ref temp, sent, "");
			if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
			{
				return ret;
			}

			if (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] != IDT_Device_GeneralInfo.Command_Response_Success || temp.Length < IDT_Device_GeneralInfo.Command_Response_Error_Msg_Offset + 0x02)
			{
				if ((temp.Length == IDT_Device_GeneralInfo.Command_Response_Min_Length || temp.Length == IDT_Device_GeneralInfo.Command_Response_Fail_Length) && (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] == IDT_Device_GeneralInfo.Command_Response_Fail))
				{
					return (RETURN_CODE) ((((byte) temp [IDT_Device_GeneralInfo.Command_Response_Error_ErrorCode]) << 8) + temp [IDT_Device_GeneralInfo.Command_Response_Error_ExtendError]);
				}
				else
				{
					return RETURN_CODE.RESPONDING_GENERAL_ERROR;
				}
			}
			encryption = temp [IDT_Device_GeneralInfo.Command_Response_Error_Msg_Offset];

			return ret;
		}


		/// <summary> This method returns the swipe encryption forced option.</summary>
		/// <param name="option">The return byte</param>
		///<returns>
		/// RETURN_CODE_DO_SUCCESS If the operation succeeds.
		/// Error codes:
		/// RETURN_CODE_BAD_ARGUMENT, RESPONDING_GENERAL_ERROR
		///</returns>
		public static RETURN_CODE msr_getSwipeForcedEncryptionOption(ref byte option)
		{
			byte[] temp = new byte [50];
			byte[] command = new byte [50];
			bool sent = false;

			command = Common.getByteArray("0x80 0x78 0x2B");

			if (command.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_BAD_ARGUMENT;
			}

			RETURN_CODE ret;
			ret = IDTechComm.sendCommand(command, ref temp, sent, "");
			if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
			{
				return ret;
			}

			if (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] != IDT_Device_GeneralInfo.Command_Response_Success || temp.Length < IDT_Device_GeneralInfo.Command_Response_Error_Msg_Offset + 0x02)
			{
				if ((temp.Length == IDT_Device_GeneralInfo.Command_Response_Min_Length || temp.Length == IDT_Device_GeneralInfo.Command_Response_Fail_Length) && (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] == IDT_Device_GeneralInfo.Command_Response_Fail))
				{
					return (RETURN_CODE) ((((byte) temp [IDT_Device_GeneralInfo.Command_Response_Error_ErrorCode]) << 8) + temp [IDT_Device_GeneralInfo.Command_Response_Error_ExtendError]);
				}
				else
				{
					return RETURN_CODE.RESPONDING_GENERAL_ERROR;
				}
			}

			option = temp [IDT_Device_GeneralInfo.Command_Response_Error_Msg_Offset];

			return ret;
		}


		/// <summary> This method returns the swipe mask option.</summary>
		/// <param name="option">The return byte</param>
		///<returns>
		/// RETURN_CODE_DO_SUCCESS If the operation succeeds.
		/// Error codes:
		/// RETURN_CODE_BAD_ARGUMENT, RESPONDING_GENERAL_ERROR
		///</returns>
		public static RETURN_CODE msr_getSwipeMaskOption(ref byte option)
		{
			byte[] temp = new byte [50];
			byte[] command = new byte [50];
			bool sent = false;

			command = Common.getByteArray("0x80 0x78 0x26");

			if (command.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_BAD_ARGUMENT;
			}

			RETURN_CODE ret;
			ret = IDTechComm.sendCommand(command, ref temp, sent, "");
			if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
			{
				return ret;
			}

			if (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] != IDT_Device_GeneralInfo.Command_Response_Success || temp.Length < IDT_Device_GeneralInfo.Command_Response_Error_Msg_Offset + 0x02)
			{
				if ((temp.Length == IDT_Device_GeneralInfo.Command_Response_Min_Length || temp.Length == IDT_Device_GeneralInfo.Command_Response_Fail_Length) && (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] == IDT_Device_GeneralInfo.Command_Response_Fail))
				{
					return (RETURN_CODE) ((((byte) temp [IDT_Device_GeneralInfo.Command_Response_Error_ErrorCode]) << 8) + temp [IDT_Device_GeneralInfo.Command_Response_Error_ExtendError]);
				}
				else
				{
					return RETURN_CODE.RESPONDING_GENERAL_ERROR;
				}
			}

			option = temp [IDT_Device_GeneralInfo.Command_Response_Error_Msg_Offset];

			return ret;
		}



		/// <summary> This method sets a device setting to a value.</summary>
		/// <param name="setting">The setting to set</param>
		/// <param name="val">The value to set the setting</param>
		/// <returns>
		/// RETURN_CODE_DO_SUCCESS If the operation succeeds.
		/// Error codes:
		/// RETURN_CODE_BAD_ARGUMENT, RESPONDING_GENERAL_ERROR
		///</returns>
		public static RETURN_CODE msr_setSetting(byte setting, byte val)
		{
			byte[] temp = new byte [50];
			byte[] command = new byte [50];
			bool sent = false;

			// The fixed "01" is the length of the single value byte; for example, setting 0x24
			// with value 0x05 sends "8077 24 01 05".
			command = Common.getByteArray("0x80 0x77" + setting.ToString("X2") + "01" + val.ToString("X2"));
			if (command.Length < 5)
			{
				return RETURN_CODE.RETURN_CODE_BAD_ARGUMENT;
			}

			RETURN_CODE ret;
			ret = IDTechComm.sendCommand(command, ref temp, sent, "");
			if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
			{
				return ret;
			}

			if (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] != IDT_Device_GeneralInfo.Command_Response_Success)
			{
				if ((temp.Length == IDT_Device_GeneralInfo.Command_Response_Min_Length || temp.Length == IDT_Device_GeneralInfo.Command_Response_Fail_Length) && (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] == IDT_Device_GeneralInfo.Command_Response_Fail))
				{
					return (RETURN_CODE) ((((byte) temp [IDT_Device_GeneralInfo.Command_Response_Error_ErrorCode]) << 8) + temp [IDT_Device_GeneralInfo.Command_Response_Error_ExtendError]);
				}
				else
				{
					return RETURN_CODE.RESPONDING_GENERAL_ERROR;
				}
			}
			return ret;
		}


		/// <summary> This method sets a device setting to a value.</summary>
		/// <param name="setting">The setting to set</param>
		/// <param name="val">The value to set the setting</param>
		/// <returns>
		/// RETURN_CODE_DO_SUCCESS If the operation succeeds.
		/// Error codes:
		/// RETURN_CODE_BAD_ARGUMENT, RESPONDING_GENERAL_ERROR
		///</returns>
		public static RETURN_CODE msr_setSetting(byte setting, byte[] val)
		{
			byte[] temp = new byte [50];
			byte[] command = new byte [50];
			bool sent = false;

			if (val == null)
			{
				return RETURN_CODE.RETURN_CODE_BAD_ARGUMENT;
			}
			int len = val.Length;
			// The outer length counts the inner length byte plus the data. For 3 data bytes this
			// sends "04 03" followed by the data, so val must be under 255 bytes for the outer
			// length to fit one byte.
			command = Common.getByteArray("0x80 0x77" + setting.ToString("X2") + (len + 1).ToString("X2") + len.ToString("X2") + Common.getHexStringFromBytes(val));
			if (command.Length < 5)
			{
				return RETURN_CODE.RETURN_CODE_BAD_ARGUMENT;
			}

			RETURN_CODE ret;
			ret = IDTechComm.sendCommand(command, ref temp, sent, "");
			if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
			{
				return ret;
			}

			if (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] != IDT_Device_GeneralInfo.Command_Response_Success)
			{
				if ((temp.Length == IDT_Device_GeneralInfo.Command_Response_Min_Length || temp.Length == IDT_Device_GeneralInfo.Command_Response_Fail_Length) && (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] == IDT_Device_GeneralInfo.Command_Response_Fail))
				{
					return (RETURN_CODE) ((((byte) temp [IDT_Device_GeneralInfo.Command_Response_Error_ErrorCode]) << 8) + temp [IDT_Device_GeneralInfo.Command_Response_Error_ExtendError]);
				}
				else
				{
					return RETURN_CODE.RESPONDING_GENERAL_ERROR;
				}
			}
			return ret;
		}


		/// <summary> This method sets the clear PANID option.</summary>
		/// <param name="val">The value to set</param>
		///<returns>
		/// RETURN_CODE_DO_SUCCESS If the operation succeeds.
		/// Error codes:
		/// RETURN_CODE_BAD_ARGUMENT, RESPONDING_GENERAL_ERROR
		///</returns>
		public static RETURN_CODE msr_setClearPANID(byte val)
		{
			byte[] temp = new byte [50];
			byte[] command = new byte [50];
			bool sent = false;

			command = Common.getByteArray("0x80 0x77 0x17 01" + val.ToString("X2"));

			if (command.Length < 5)
			{
				return RETURN_CODE.RETURN_CODE_BAD_ARGUMENT;
			}

			RETURN_CODE ret;
			ret = IDTechComm.sendCommand(command, ref temp, sent, "");
			if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
			{
				return ret;
			}

			if (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] != IDT_Device_GeneralInfo.Command_Response_Success)
			{
				if ((temp.Length == IDT_Device_GeneralInfo.Command_Response_Min_Length || temp.Length == IDT_Device_GeneralInfo.Command_Response_Fail_Length) && (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] == IDT_Device_GeneralInfo.Command_Response_Fail))
				{
					return (RETURN_CODE) ((((byte) temp [IDT_Device_GeneralInfo.Command_Response_Error_ErrorCode]) << 8) + temp [IDT_Device_GeneralInfo.Command_Response_Error_ExtendError]);
				}
				else
				{
					return RETURN_CODE.RESPONDING_GENERAL_ERROR;
				}
			}
			return ret;
		}


		/// <summary> This method sets the expiration mask option.</summary>
		/// <param name="mask">The value to set</param>
		///<returns>
		/// RETURN_CODE_DO_SUCCESS If the operation succeeds.
		/// Error codes:
		/// RETURN_CODE_BAD_ARGUMENT, RESPONDING_GENERAL_ERROR
		///</returns>
		public static RETURN_CODE msr_setExpirationMask(bool mask)
		{
			byte[] temp = new byte [50];
			byte[] command = new byte [50];
			bool sent = false;

			// true is sent as 0x01 and false as 0x00.
			byte val = (byte) (mask ? 0x01 : 0x00);
			command = Common.getByteArray("0x80 0x77 0x18 01" + val.ToString("X2"));

			if (command.Length < 5)
			{
				return RETURN_CODE.RETURN_CODE_BAD_ARGUMENT;
			}
			RETURN_CODE ret;
			ret = IDTechComm.sendCommand(command, ref temp, sent, "");
			if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
			{
				return ret;
			}

			if (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] != IDT_Device_GeneralInfo.Command_Response_Success)
			{
				if ((temp.Length == IDT_Device_GeneralInfo.Command_Response_Min_Length || temp.Length == IDT_Device_GeneralInfo.Command_Response_Fail_Length) && (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] == IDT_Device_GeneralInfo.Command_Response_Fail))
				{
					return (RETURN_CODE) ((((byte) temp [IDT_Device_GeneralInfo.Command_Response_Error_ErrorCode]) << 8) + temp [IDT_Device_GeneralInfo.Command_Response_Error_ExtendError]);
				}
				else
				{
					return RETURN_CODE.RESPONDING_GENERAL_ERROR;
				}
			}
			return ret;
		}



		/// <summary> This method sets the swipe encryption option.</summary>
		///<param name="encryption">The value to set</param>
		///<returns>
		/// RETURN_CODE_DO_SUCCESS If the operation succeeds.
		/// Error codes:
		/// RETURN_CODE_BAD_ARGUMENT, RESPONDING_GENERAL_ERROR
		///</returns>
		public static RETURN_CODE msr_setSwipeEncryption(byte encryption)
		{
			byte[] temp = new byte [50];
			byte[] command = new byte [50];
			bool sent = false;

			// The stored value is the caller's encryption type plus 3; for example, 1 becomes
			// 0x04. The byte cast wraps values of 253 and above.
			byte val = (byte) (0x03 + encryption);
			command = Common.getByteArray("0x80 0x77 0x24 01" + val.ToString("X2"));
			if (command.Length < 5)
			{
				return RETURN_CODE.RETURN_CODE_BAD_ARGUMENT;
			}

			RETURN_CODE ret;
			ret = IDTechComm.sendCommand(command, ref temp, sent, "");
			if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
			{
				return ret;
			}

			if (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] != IDT_Device_GeneralInfo.Command_Response_Success)
			{
				if ((temp.Length == IDT_Device_GeneralInfo.Command_Response_Min_Length || temp.Length == IDT_Device_GeneralInfo.Command_Response_Fail_Length) && (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] == IDT_Device_GeneralInfo.Command_Response_Fail))
				{
					return (RETURN_CODE) ((((byte) temp [IDT_Device_GeneralInfo.Command_Response_Error_ErrorCode]) << 8) + temp [IDT_Device_GeneralInfo.Command_Response_Error_ExtendError]);
				}
				else
				{
					return RETURN_CODE.RESPONDING_GENERAL_ERROR;
				}
			}
			return ret;
		}


		/// <summary> This method sets the swipe encryption force option.</summary>
		/// <param name="track1">Track1</param>
		/// <param name="track2">Track2</param>
		/// <param name="track3">Track3</param>
		/// <param name="track3card0">Track3 Card0 forced encryption option</param>
		///<returns>
		/// RETURN_CODE_DO_SUCCESS If the operation succeeds.
		/// Error codes:
		/// RETURN_CODE_BAD_ARGUMENT, RESPONDING_GENERAL_ERROR
		///</returns>
		public static RETURN_CODE msr_setSwipeForcedEncryptionOption(bool track1, bool track2, bool track3, bool track3card0)
		{
			byte[] temp = new byte [50];
			byte[] command = new byte [50];
			bool sent = false;

			// Each track has its own bit: track1 0x02, track2 0x04, track3 0x08, card0 0x01. For
			// example, track1 and track3 give 0x0A, and all four give 0x0F.
			byte val = 0x00;
			val += (byte) (track1 ? 0x02 : 0x00);
			val += (byte) (track2 ? 0x04 : 0x00);
			val += (byte) (track3 ? 0x08 : 0x00);
			val += (byte) (track3card0 ? 0x01 : 0x00);


			command = Common.getByteArray("0x80 0x77 0x2B 01" + val.ToString("X2"));
			if (command.Length < 5)
			{
				return RETURN_CODE.RETURN_CODE_BAD_ARGUMENT;
			}

			RETURN_CODE ret;
			ret = IDTechComm.sendCommand(command, ref temp, sent, "");
			if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
			{
				return ret;
			}

			if (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] != IDT_Device_GeneralInfo.Command_Response_Success)
			{
				if ((temp.Length == IDT_Device_GeneralInfo.Command_Response_Min_Length || temp.Length == IDT_Device_GeneralInfo.Command_Response_Fail_Length) && (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] == IDT_Device_GeneralInfo.Command_Response_Fail))
				{
					return (RETURN_CODE) ((((byte) temp [IDT_Device_GeneralInfo.Command_Response_Error_ErrorCode]) << 8) + temp [IDT_Device_GeneralInfo.Command_Response_Error_ExtendError]);
				}
				else
				{
					return RETURN_CODE.RESPONDING_GENERAL_ERROR;
				}
			}
			return ret;
		}

		/// <summary> This method sets the swipe mask option. track1 track2, track3 can be masked or not masked.</summary>
		/// <param name="track1">Track1</param>
		/// <param name="track2">Track2</param>
		/// <param name="track3">Track3</param>
		///<returns>
		/// RETURN_CODE_DO_SUCCESS If the operation succeeds.
		/// Error codes:
		/// RETURN_CODE_BAD_ARGUMENT, RESPONDING_GENERAL_ERROR
		///</returns>
		public static RETURN_CODE msr_setSwipeMaskOption(bool track1, bool track2, bool track3)
		{
			byte[] temp = new byte [50];
			byte[] command = new byte [50];
			bool sent = false;

			// Uses the same track bits as the forced-encryption option: track1 0x02, track2 0x04,
			// track3 0x08. For example, all three give 0x0E.
			byte val = 0x00;
			val += (byte) (track1 ? 0x02 : 0x00);
			val += (byte) (track2 ? 0x04 : 0x00);
			val += (byte) (track3 ? 0x08 : 0x00);

			command = Common.getByteArray("0x80 0x77 0x26 01" + val.ToString("X2"));
			if (command.Length < 5)
			{
				return RETURN_CODE.RETURN_CODE_BAD_ARGUMENT;
			}

			RETURN_CODE ret;
			ret = IDTechComm.sendCommand(command, ref temp, sent, "");
			if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
			{
				return ret;
			}

			if (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] != IDT_Device_GeneralInfo.Command_Response_Success)
			{
				if ((temp.Length == IDT_Device_GeneralInfo.Command_Response_Min_Length || temp.Length == IDT_Device_GeneralInfo.Command_Response_Fail_Length) && (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] == IDT_Device_GeneralInfo.Command_Response_Fail))
				{
					return (RETURN_CODE) ((((byte) temp [IDT_Device_GeneralInfo.Command_Response_Error_ErrorCode]) << 8) + temp [IDT_Device_GeneralInfo.Command_Response_Error_ExtendError]);
				}
				else
				{
					return RETURN_CODE.RESPONDING_GENERAL_ERROR;
				}
			}
			return ret;
		}



		/// <summary> This method retrieves the track data of the last card swipe and parses it into the transaction data.</summary>
		/// <param name="card">The data is returned here.</param>
		/// <returns>
		/// RETURN_CODE_DO_SUCCESS If the operation succeeds. Not success if a bad argument, timeout or IO error occurs.
		/// </returns>
		public static RETURN_CODE msr_getMSRData(ref IDTTransactionData card)
		{
			byte[] temp = new byte [1024];
			byte[] command = new byte [50];
			bool sent = false;

			command = Common.getByteArray("0x80 0x6D");

			if (command.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_BAD_ARGUMENT;
			}

			RETURN_CODE r = IDTechComm.sendCommand(command, ref temp, sent, "");
			// A null response is retried once. A second null returns END_OF_STREAM before r is
			// examined.
			if (temp == null)
			{
				r = IDTechComm.sendCommand(command, ref temp, sent, "");
			}
			if (temp == null)
			{
				return RETURN_CODE.RETURN_CODE_END_OF_STREAM;
			}

			if (r != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
			{
				return r;
			}

			// Only an explicit fail header is treated as an error here. Any other header goes on
			// to parsing.
			if (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] == IDT_Device_GeneralInfo.Command_Response_Fail)
			{
				if ((temp.Length == IDT_Device_GeneralInfo.Command_Response_Min_Length || temp.Length == IDT_Device_GeneralInfo.Command_Response_Fail_Length) && (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] == IDT_Device_GeneralInfo.Command_Response_Fail))
				{
					return (RETURN_CODE) ((((byte) temp [IDT_Device_GeneralInfo.Command_Response_Error_ErrorCode]) << 8) + temp [IDT_Device_GeneralInfo.Command_Response_Error_ExtendError]);
				}
				else
				{
					return RETURN_CODE.RESPONDING_GENERAL_ERROR;
				}
			}
			// card is replaced with a new object even when parsing finds no track data, so the
			// caller's previous object is discarded.
			card = new IDTTransactionData(null);
			// the allowEncrypt gets sucked in at the IDT Device level.
			if (IDT_Device.allowEncrypt)
			{
				for (int i = 0; i < temp.Length; i += 2)
				{
					temp [i] = (byte) (temp [i] ^ 0xFF);
				}
			}
            
            Common.parserEnhancedEncryptionMSRFormat(card, temp, IDT_Device.allowEncrypt);


			return r;
		}


		/// <summary> This method removes the track data from the device.</summary>
		///<returns>
		/// RETURN_CODE_DO_SUCCESS If the operation succeeds.
		/// Error codes:
		/// RETURN_CODE_BAD_ARGUMENT, RESPONDING_GENERAL_ERROR
		///</returns>
		public static RETURN_CODE msr_clearMSRData()
		{
			byte[] temp = new byte [50];
			byte[] command = new byte [50];
			bool sent = false;

			command = Common.getByteArray("0x80 0x6E");

			if (command.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_BAD_ARGUMENT;
			}
			RETURN_CODE r;
			r = IDTechComm.sendCommand(command, ref temp, sent, "");
			if (r != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
			{
				return r;
			}

			if (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] != IDT_Device_GeneralInfo.Command_Response_Success)
			{
				if ((temp.Length == IDT_Device_GeneralInfo.Command_Response_Min_Length || temp.Length == IDT_Device_GeneralInfo.Command_Response_Fail_Length) && (temp[IDT_Device_GeneralInfo.ReadingDataNumber_Header] == IDT_Device_GeneralInfo.Command_Response_Fail))
				{
					return (RETURN_CODE) ((((byte) temp [IDT_Device_GeneralInfo.Command_Response_Error_ErrorCode]) << 8) + temp [IDT_Device_GeneralInfo.Command_Response_Error_ExtendError]);
				}
				else
				{
					return RETURN_CODE.RESPONDING_GENERAL_ERROR;
				}
			}
			return r;
		}
	}
}

// ********************************************** End of file ***************************************************************************
