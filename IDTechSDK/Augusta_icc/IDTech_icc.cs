/*
 * Wraps smart-card reader commands as static calls that each build a command from a hex string
 * with Common.getByteArray, refuse it if it is too short, send it through IDTechComm.sendCommand
 * and check the reply before returning a RETURN_CODE. Replies pass on one of two checks: byte 0
 * equal to 0x77 for power-on, reading characteristics and the two status reads, or byte 2 equal to
 * zero for the rest. A failing reply of one of two fixed lengths yields a device error code built
 * from two of its bytes; any other failing reply gives RETURN_CODE_DEVICE_STATUS_FAIL. Results
 * reach the caller through ref parameters, which are written only after the reply check passes.
 * icc_setReadingCharacteristics is the one method that changes the shared comm object, setting its
 * burstMode and autoPoll flags.
 */
using System;
using System.Diagnostics;
using System.Reflection;

using IDTechSDK;

namespace Augusta_icc
{

	internal class IDTech_icc
	{
		public static string DLL_Version()
		{
			string s_ProductName = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName;
			string s_Version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
			return String.Format("{0} v{1}", s_ProductName, s_Version);
		}

		/// <summary>
		/// The command comes from a fixed hex string rather than an IDTCommand constant. On success
		/// the ATR is everything in the reply after its first four bytes.
		/// </summary>
		public static IDTechSDK.RETURN_CODE icc_powerOnICC(ref byte[] ATR, byte interfaces)
		{
			byte[] r = new byte[255];
			byte[] c = Common.getByteArray("4434010100");
			if (c.Length < 5)
			{
				return IDTechSDK.RETURN_CODE.BAD_PARAMETER;
			}
			// r starts as a 255-byte buffer, and the length checks below read r after the call, so
			// they see whatever array sendCommand leaves in it.
			IDTechSDK.RETURN_CODE v_Status = IDTechSDK.IDTechComm.sendCommand(c, ref r, false, "");
			if (v_Status != 0)
			{
				return v_Status;
			}
			
			// A reply that starts with 0x77 but is shorter than 12 bytes is also treated as a
			// failure.
			if (r[0] != 0x77 || r.Length < 12)
			{
				if (r.Length == 13 || r.Length == 15)
				{
					if (r[8] == 0x00)
					{
						// The error code is bytes 10 and 11 read big-endian, so 0x12 then 0x34
						// gives code 0x1234.
						return (IDTechSDK.RETURN_CODE)((r[10] << 8) + r[11]);
					}
				}
				return IDTechSDK.RETURN_CODE.RETURN_CODE_DEVICE_STATUS_FAIL;
			}
			// A 20-byte reply gives a 16-byte ATR copied from reply bytes 4 to 19.
			ATR = new byte[r.Length - 4];
			System.Buffer.BlockCopy(r, 4, ATR, 0, ATR.Length);
			return v_Status;
		}

		/// <summary>
		/// Success needs byte 0 equal to 0x77 and at least 11 bytes, but mode is only written when
		/// the reply is exactly 13 bytes long; any other successful length leaves the caller's
		/// string unchanged.
		/// </summary>
		public static IDTechSDK.RETURN_CODE icc_getReadingCharacteristics(ref string mode)
		{
			 byte[] buffer = new byte[255];
 			 byte[] c = Common.getByteArray(IDTCommand.IDTECH_COMMAND_GET_READING_CHARACTERISTICS);
 			
 			 if(c.Length < 3)
 			 {
 				 return IDTechSDK.RETURN_CODE.BAD_PARAMETER;
 			 }
 
			IDTechSDK.RETURN_CODE v_Status = IDTechSDK.IDTechComm.sendCommand(c, ref buffer, false, "");
		 
			 if(v_Status != 0)
			 {
				 return v_Status;
			 }
 
			// The error lengths here, 12 and 14, are one less than those in icc_powerOnICC, while
			// the error code still comes from bytes 10 and 11.
			if(buffer[0] != 0x77 || buffer.Length < 11)
			{
				if(buffer.Length == 12 || buffer.Length == 14)
				{
					if(buffer[8] == 0x00)
					{
						return (IDTechSDK.RETURN_CODE)((buffer[10] << 8) + buffer[11]);
					}
				}
				return IDTechSDK.RETURN_CODE.RETURN_CODE_DEVICE_STATUS_FAIL;
			}
		 
			// The new string is 11 characters long, with reply byte 9 as its first character and
			// the other ten left as '\0'.
			if(buffer.Length == 13)
			{
				char[] p = new char[11];
				p[0] = (char)buffer[9];
				mode = new string(p);
						
			}
			return v_Status;
		}
		
		/// <summary>
		/// Only modes 0, 1 and 2 are accepted, and the mode is appended as two hex digits, so 2
		/// becomes "02".
		/// </summary>
		public static IDTechSDK.RETURN_CODE icc_setReadingCharacteristics(int mode)
		{
			if (mode < 0 || mode > 2)
			{
				return IDTechSDK.RETURN_CODE.BAD_PARAMETER;
			}
			byte[] buffer = new byte[255];
			// The resulting command must be at least 12 bytes long, a larger minimum than any
			// other command here.
			byte[] c = Common.getByteArray(IDTCommand.IDTECH_COMMAND_SET_READING_CHARACTERISTICS + mode.ToString("X2"));
			
			if (c.Length < 12)
			{
				return IDTechSDK.RETURN_CODE.BAD_PARAMETER;
			}
			IDTechSDK.RETURN_CODE v_Status = IDTechSDK.IDTechComm.sendCommand(c, ref buffer, false, "");
			if (v_Status != 0)
			{
				return v_Status;
			}
			if (buffer[0] != 0x77)
			{
				if (buffer.Length == 12 || buffer.Length == 14)
				{
					if (buffer[8] == 0x00)
					{
						return (IDTechSDK.RETURN_CODE)((buffer[10] << 8) + buffer[11]);
					}
				}
				return IDTechSDK.RETURN_CODE.RETURN_CODE_DEVICE_STATUS_FAIL;
			}
			// Every valid mode turns burst mode on; only mode 2 turns auto-poll off, so modes 0
			// and 1 both leave auto-poll on.
			bool burstMode = true;
			bool autoPoll = true;
			if (mode == 2)
			{
				burstMode = true;
				autoPoll = false;
			}
 			// The flags go on the comm object for the current device and connection type, and
 			// listening is paused then resumed on it after the flags are set.
 			IDTechSDK.IDTechComm l_Comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), "");
 			if (l_Comm != null)
 			{
 				l_Comm.burstMode = burstMode;
 				l_Comm.autoPoll = autoPoll;
 			}
			IDTechSDK.Profile.pauseListen(l_Comm);
			IDTechSDK.Profile.resumeListen(l_Comm);
			return v_Status;
		}

		public static IDTechSDK.RETURN_CODE icc_powerOffICC()
		{
			byte[] r = new byte[255];
			byte[] c = Common.getByteArray(IDTCommand.IDTECH_COMMAND_POWER_OFF_ICC);
			if(c.Length < 3)
			{
				return IDTechSDK.RETURN_CODE.BAD_PARAMETER;
			}
			IDTechSDK.RETURN_CODE v_Status = IDTechSDK.IDTechComm.sendCommand(c, ref r, false, "");
			 
			if(v_Status != 0)
			{
				return v_Status;
			}
			 
			// Replies to this command and most of the commands below are checked at byte 2, not
			// byte 0. The error status is taken from the last two bytes of a 6- or 8-byte reply
			// whose byte 4 is zero.
			if(r[2] != 0x00)
			{
				if(r.Length == 6 || r.Length == 8)
				{
					if(r[4] == 0x00)
					{
						return (IDTechSDK.RETURN_CODE)((r[r.Length - 2] << 8) + r[r.Length - 1]);
					}
				}
				return IDTechSDK.RETURN_CODE.RETURN_CODE_DEVICE_STATUS_FAIL;
			}
 
			return v_Status;
		}
		
		/// <summary>
		/// Reads the slot status byte (reply byte 12, as icc_getICCReaderStatus reads it) and the ATR
		/// of a seated, powered card (the reply from byte 21).
		/// </summary>
		public static IDTechSDK.RETURN_CODE icc_getICCStatus(ref byte[] status, ref byte[] atr)
		{
			byte[] r = new byte[255];
			byte[] c = Common.getByteArray(IDTCommand.IDTECH_COMMAND_GET_ICC_STATUS);
			if (c.Length < 5)
			{
				return IDTechSDK.RETURN_CODE.BAD_PARAMETER;
			}
			IDTechSDK.RETURN_CODE v_Status;
			// While that comm object is listening for EMV, the command goes through its
			// insertCommand instead of the static sendCommand.
			if (IDTechSDK.Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType, "").isListeningForEMV())
			{
				v_Status = IDTechSDK.Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType, "").insertCommand(c, ref r, false);
			}
			else
			{				
				v_Status = IDTechSDK.IDTechComm.sendCommand(c, ref r, false, "");
			}
			if (v_Status != 0)
			{
				return v_Status;
			}
			
			if (r[0] != 0x77 || r.Length < 21)
			{
				if (r.Length == 12 || r.Length == 14)
				{
					if (r[8] == 0x00)
					{
						return (IDTechSDK.RETURN_CODE)((r[10] << 8) + r[11]);
					}
				}
				return IDTechSDK.RETURN_CODE.RETURN_CODE_DEVICE_STATUS_FAIL;
			}
			// A reply of exactly 21 bytes passes the check and gives an empty ATR array.
			status = new byte[] { r[12] };
			atr = new byte[r.Length - 21];
			System.Buffer.BlockCopy(r, 21, atr, 0, atr.Length);
 
			return v_Status;
		}

		/// <summary>
		/// Sends its command the same way as icc_getICCStatus and applies the same reply check,
		/// then returns only the slot status byte.
		/// </summary>
		public static IDTechSDK.RETURN_CODE icc_getICCReaderStatus(ref byte status)
		{
			byte[] r = new byte[255];
			byte[] c = Common.getByteArray(IDTCommand.IDTECH_COMMAND_GET_ICC_READER_STATUS);
			if(c.Length < 5)
			{
				return IDTechSDK.RETURN_CODE.BAD_PARAMETER;
			}
			IDTechSDK.RETURN_CODE v_Status;
			if (IDTechSDK.Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType, "").isListeningForEMV())
			{
				v_Status = IDTechSDK.Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType, "").insertCommand(c, ref r, false);
			}
			else
			{				
				v_Status = IDTechSDK.IDTechComm.sendCommand(c, ref r, false, "");
			}
			 
			if(v_Status != 0)
			{
				return v_Status;
			}
			
			if(r[0] != 0x77 || r.Length < 21)
			{
				if(r.Length == 12 || r.Length == 14)
				{
					if(r[8] == 0x00)
	 				{
		 				return (IDTechSDK.RETURN_CODE)((r[10] << 8) + r[11]);
 					}
				}
				return IDTechSDK.RETURN_CODE.RETURN_CODE_DEVICE_STATUS_FAIL;
			}
					
			// The scratch array d is 8 bytes shorter than the reply. The loop copies r[i+1] to d[i]
			// from index 9, so the status byte returned, d[11], is reply byte 12.
			byte[] d = new byte[r.Length-8];
			
			// The loop runs while i is below r.Length - 9, so d[11] is filled only when the reply
			// has at least 21 bytes, which the check above guarantees; with 21 bytes, i goes 9,
			// 10, 11.
			for(int i = 9; i < r.Length-9; i++)
			{
				d[i] = r[i+1];
			}

		 	status = d[11];
				
  			return v_Status;
		}

		/// <summary>
		/// The APDU is a hex string appended straight after the command bytes; a null or empty
		/// string is refused before any bytes are built.
		/// </summary>
		public static IDTechSDK.RETURN_CODE icc_exchangeAPDU(String c_APDU, ref byte[] reData)
		{
			byte[] r = new byte[255];
			byte[] c;
 			
			if(c_APDU == null || c_APDU.Length == 0)
			{
				return IDTechSDK.RETURN_CODE.BAD_PARAMETER;
			}
			
			c = Common.getByteArray(IDTCommand.IDTECH_COMMAND_EXCHANGE_APDU + c_APDU);
			if(c.Length < 5)
			{
				return IDTechSDK.RETURN_CODE.BAD_PARAMETER;
			}
		
 
			IDTechSDK.RETURN_CODE v_Status = IDTechSDK.IDTechComm.sendCommand(c, ref r, false, "");
			 
			if(v_Status != 0)
			{
				return v_Status;
			}

 
			if(r[2] != 0x00)
			{
				if(r.Length == 6 || r.Length == 8)
				{
					if(r[4] == 0x00)
 					{
 						return (IDTechSDK.RETURN_CODE)((r[r.Length - 2] << 8) + r[r.Length - 1]);
 					}
				}
				return IDTechSDK.RETURN_CODE.RETURN_CODE_DEVICE_STATUS_FAIL;
			}
			// reData gets the whole reply, header bytes included, not just the card's response.
			reData = r;
			return v_Status;		
		}
		
		/// <summary>
		/// Builds, sends and checks its command like icc_exchangeAPDU, but with the
		/// encrypted-exchange command prefix.
		/// </summary>
		public static IDTechSDK.RETURN_CODE icc_exchangeEncryptedAPDU(String c_APDU, ref byte[] reData)
		{
			byte[] r = new byte[255];
			byte[] c;
			
			if(c_APDU == null || c_APDU.Length == 0)
			{
				return IDTechSDK.RETURN_CODE.BAD_PARAMETER;
			}
			
			c = Common.getByteArray(IDTCommand.IDTECH_COMMAND_EXCHANGE_ENCRYPTED_APDU + c_APDU);
			if(c.Length < 5)
			{
				return IDTechSDK.RETURN_CODE.BAD_PARAMETER;
			}
			IDTechSDK.RETURN_CODE v_Status = IDTechSDK.IDTechComm.sendCommand(c, ref r, false, "");
			 
			if(v_Status != 0)
			{
				return v_Status;
			}
 
			if(r[2] != 0x00)
			{
				if(r.Length == 6 || r.Length == 8)
				{
					if(r[4] == 0x00)
	 				{
		 				return (IDTechSDK.RETURN_CODE)((r[r.Length - 2] << 8) + r[r.Length - 1]);
 					}
				}
				return IDTechSDK.RETURN_CODE.RETURN_CODE_DEVICE_STATUS_FAIL;
			}
			reData = r;
			return v_Status;		
		}

		public static IDTechSDK.RETURN_CODE icc_getAPDU_KSN(ref byte[] ksn)
		{
			byte[] r = new byte[255];
			byte[] c = Common.getByteArray(IDTCommand.IDTECH_COMMAND_GET_APDU_KSN);
			if(c.Length < 5)
			{
				return IDTechSDK.RETURN_CODE.BAD_PARAMETER;
			}
			IDTechSDK.RETURN_CODE v_Status = IDTechSDK.IDTechComm.sendCommand(c, ref r, false, "");
			 
			if(v_Status != 0)
			{
				return v_Status;
			}
 
			if(r[2] != 0x00 || r.Length < 5)
			{
				if(r.Length == 6 || r.Length == 8)
				{
					if(r[4] == 0x00)
 					{
 						return (IDTechSDK.RETURN_CODE)((r[r.Length - 2] << 8) + r[r.Length - 1]);
 					}
				}
				return IDTechSDK.RETURN_CODE.RETURN_CODE_DEVICE_STATUS_FAIL;
			}
					
			int len = r.Length;

			// ksn is replaced with a new 10-byte array before the length test, so a reply of the
			// wrong length still leaves the caller with ten zero bytes.
			ksn = new byte[10];
			
			// Only a 16-byte reply is accepted, which is six header bytes followed by the ten KSN
			// bytes; any other length returns SDKERR_DATA_CORRUPTED.
			if(len-6 != 10)
			{
				return IDTechSDK.RETURN_CODE.SDKERR_DATA_CORRUPTED;
			}
			
			// The KSN is the last ten bytes of the reply, bytes 6 to 15.
			for(int i = 6; i < len; i++)
			{
				ksn[i-6] = r[i];
			}
				
 			return v_Status;
		}
		
		/// <summary>
		/// Returns the whole reply, as icc_exchangeAPDU does, leaving the caller to find the option
		/// inside it.
		/// </summary>
		public static IDTechSDK.RETURN_CODE icc_getExpiryDateOption(ref byte[] reData)
		{
			byte[] r = new byte[255];
			byte[] c = Common.getByteArray(IDTCommand.IDTECH_COMMAND_GET_EXPIRY_DATE_OPTION);
			if(c.Length < 5)
			{
				return IDTechSDK.RETURN_CODE.BAD_PARAMETER;
			}
 
			IDTechSDK.RETURN_CODE v_Status = IDTechSDK.IDTechComm.sendCommand(c, ref r, false, "");
			 
			if(v_Status != 0)
			{
				return v_Status;
			}
 
			if(r[2] != 0x00)
			{
				if(r.Length == 6 || r.Length == 8)
				{
					if(r[4] == 0x00)
 					{
 						return (IDTechSDK.RETURN_CODE)((r[r.Length - 2] << 8) + r[r.Length - 1]);
 					}
				}
				return IDTechSDK.RETURN_CODE.RETURN_CODE_DEVICE_STATUS_FAIL;
			}
			reData = r;
			return v_Status;		
		}
		
		/// <summary>
		/// Accepts only 0x00 or 0x06. The value is not sent itself; it picks which of two fixed
		/// commands goes out, 0x00 the clear one and 0x06 the secure one.
		/// </summary>
		public static IDTechSDK.RETURN_CODE icc_setKeyTypeForICCDUKPT(byte encryption)
		{
			byte[] r = new byte[255];
 			byte[] c;
 			 			
 			if(encryption != 0x00 && encryption != 0x06)
 			{
 				return IDTechSDK.RETURN_CODE.BAD_PARAMETER;
 			}
 			
 			String command;
 			if(encryption == 0x00)
 			{
 				command = IDTCommand.IDTECH_COMMAND_SET_CLEAR_KEYTYPE;
 			}
 			else
 			{
 				command = IDTCommand.IDTECH_COMMAND_SET_SECURE_KEYTYPE;
 			}
 			c = Common.getByteArray(command);
 			if(c.Length < 6)
 			{
 				return IDTechSDK.RETURN_CODE.BAD_PARAMETER;
 			}
			IDTechSDK.RETURN_CODE v_Status = IDTechSDK.IDTechComm.sendCommand(c, ref r, false, "");
			if(v_Status != 0)
			{
				return v_Status;
			}
			if(r[2] != 0x00)
			{
				if(r.Length == 6 || r.Length == 8)
				{
					if(r[4] == 0x00)
	 				{
		 				return (IDTechSDK.RETURN_CODE)((r[r.Length - 2] << 8) + r[r.Length - 1]);
 					}
				}
				return IDTechSDK.RETURN_CODE.RETURN_CODE_DEVICE_STATUS_FAIL;
			}
			return v_Status;
 		}

 		/// <summary>
 		/// The key type is reply byte 5, the first byte after the header that the error path also
 		/// reads.
 		/// </summary>
 		public static IDTechSDK.RETURN_CODE icc_getKeyTypeForICCDUKPT(ref byte type)
 		{
			byte[] r = new byte[255];
 			byte[] c = Common.getByteArray(IDTCommand.IDTECH_COMMAND_GET_SECURITY_KEY_TYPE);
 			if(c.Length < 5)
 			{
 				return IDTechSDK.RETURN_CODE.BAD_PARAMETER;
 			}
 
			IDTechSDK.RETURN_CODE v_Status = IDTechSDK.IDTechComm.sendCommand(c, ref r, false, "");
		 
			if(v_Status != 0)
			{
				return v_Status;
			}
 
			if(r[2] != 0x00 || r.Length < 5)
			{
				if(r.Length == 6 || r.Length == 8)
				{
					if(r[4] == 0x00)
 					{
 						return (IDTechSDK.RETURN_CODE)((r[r.Length - 2] << 8) + r[r.Length - 1]);
 					}
				}
				return IDTechSDK.RETURN_CODE.RETURN_CODE_DEVICE_STATUS_FAIL;
			}
	 
			type = r[5];
		 
			return v_Status;	
		}

 		/// <summary>
 		/// Reads its command's reply in the same way as icc_getKeyTypeForICCDUKPT, taking the
 		/// format from reply byte 5.
 		/// </summary>
 		public static IDTechSDK.RETURN_CODE icc_getKeyFormatForICCDUKPT(ref byte format)
 		{
 			byte[] r = new byte[255];
			byte[] c = Common.getByteArray(IDTCommand.IDTECH_COMMAND_GET_KEY_FORMAT);
			if(c.Length < 5)
			{
				return IDTechSDK.RETURN_CODE.BAD_PARAMETER;
			}
		 
			IDTechSDK.RETURN_CODE v_Status = IDTechSDK.IDTechComm.sendCommand(c, ref r, false, "");
			
			if(v_Status != 0)
			{
				return v_Status;
			}
			
			if(r[2] != 0x00 || r.Length < 5)
			{
				if(r.Length == 6 || r.Length == 8)
				{
					if(r[4] == 0x00)
 					{
 						return (IDTechSDK.RETURN_CODE)((r[r.Length - 2] << 8) + r[r.Length - 1]);
 					}
				}
				return IDTechSDK.RETURN_CODE.RETURN_CODE_DEVICE_STATUS_FAIL;
			}

 			format = r[5];

 			return v_Status;
 		}

		/// <summary>
		/// Accepts the same two values as icc_setKeyTypeForICCDUKPT and picks between the clear and
		/// encrypted key-format commands in the same way.
		/// </summary>
		public static IDTechSDK.RETURN_CODE icc_setKeyFormatForICCDUKPT(byte encryption)
		{
		    byte[] r = new byte[255];
 			byte[] c;
 			
 			if(encryption != 0x00 && encryption != 0x06)
 			{
 				return IDTechSDK.RETURN_CODE.BAD_PARAMETER;
 			}

 			String command;
 			if(encryption == 0x00)
 			{
 				command = IDTCommand.IDTECH_COMMAND_SET_CLEAR_KEY_FORMAT;
 			}
 			else
 			{
 				command = IDTCommand.IDTECH_COMMAND_SET_ENCRYPTED_KEY_FORMAT;
 			}
			c = Common.getByteArray(command);
			if(c.Length < 6)
			{
				return IDTechSDK.RETURN_CODE.BAD_PARAMETER;
			}
			IDTechSDK.RETURN_CODE v_Status = IDTechSDK.IDTechComm.sendCommand(c, ref r, false, "");

			if(v_Status != 0)
			{
				return v_Status;
			}
			
			if(r[2] != 0x00)
			{
				if(r.Length == 6 || r.Length == 8)
				{
					if(r[4] == 0x00)
 					{
 						return (IDTechSDK.RETURN_CODE)((r[r.Length - 2] << 8) + r[r.Length - 1]);
 					}
				}
				return IDTechSDK.RETURN_CODE.RETURN_CODE_DEVICE_STATUS_FAIL;
			}
			return v_Status;		
		}
		
		/// <summary>
		/// prePan and postPan follow the command bytes, in that order.
		/// </summary>
		public static IDTechSDK.RETURN_CODE icc_setClearPANID(byte prePan, byte postPan)
		{
			byte[] r = new byte[255];
			// Each value becomes two hex digits, so prePan 4 and postPan 4 append "0404", and the
			// command must then be at least 8 bytes long.
			byte[] c = Common.getByteArray(IDTCommand.IDTECH_COMMAND_SET_CLEAR_PANID + prePan.ToString("X2") + postPan.ToString("X2"));
 			
			if(c.Length < 8)
			{
				return IDTechSDK.RETURN_CODE.BAD_PARAMETER;
			}
		 
						IDTechSDK.RETURN_CODE v_Status = IDTechSDK.IDTechComm.sendCommand(c, ref r, false, "");
			if(v_Status != 0)
			{
				return v_Status;
			}
			if(r[2] != 0x00)
			{
				if(r.Length == 6 || r.Length == 8)
				{
					if(r[4] == 0x00)
 					{
 						return (IDTechSDK.RETURN_CODE)((r[r.Length - 2] << 8) + r[r.Length - 1]);
 					}
				}
				return IDTechSDK.RETURN_CODE.RETURN_CODE_DEVICE_STATUS_FAIL;
			}
			return v_Status;
		}
		
		public static IDTechSDK.RETURN_CODE icc_getClearPANID(ref byte prePan, ref byte postPan)
		{
			byte[] r = new byte[255];
			byte[] c = Common.getByteArray(IDTCommand.IDTECH_COMMAND_GET_CLEAR_PANID);
 			
			if(c.Length < 5)
			{
				return IDTechSDK.RETURN_CODE.BAD_PARAMETER;
			}
		 
						IDTechSDK.RETURN_CODE v_Status = IDTechSDK.IDTechComm.sendCommand(c, ref r, false, "");
			if(v_Status != 0)
			{
				return v_Status;
			}
			if(r[2] != 0x00 || r.Length < 5)
			{
				if(r.Length == 6 || r.Length == 8)
				{
					if(r[4] == 0x00)
 					{
 						return (IDTechSDK.RETURN_CODE)((r[r.Length - 2] << 8) + r[r.Length - 1]);
 					}
				}
				return IDTechSDK.RETURN_CODE.RETURN_CODE_DEVICE_STATUS_FAIL;
			}
			
			// Both values are counted back from the end of the reply, with prePan one byte after
			// postPan, so a 10-byte reply gives prePan from byte 5 and postPan from byte 4.
			prePan = r[r.Length - 5];
			postPan = r[r.Length - 6];
			 
			return v_Status;
		}

		public static IDTechSDK.RETURN_CODE icc_setICCNotification(bool turnOn)
		{
			byte[] r = new byte[255];
			byte[] c;
 			
			// Notification is off unless turnOn is true.
			string s_cmd = IDTCommand.IDTECH_COMMAND_SET_ICC_NOTIFICATION_OFF;
			if(turnOn)
			{
				s_cmd = IDTCommand.IDTECH_COMMAND_SET_ICC_NOTIFICATION_ON;
			}
			c = Common.getByteArray(s_cmd);
			if(c.Length < 6)
			{
				return IDTechSDK.RETURN_CODE.BAD_PARAMETER;
			}
			IDTechSDK.RETURN_CODE v_Status = IDTechSDK.IDTechComm.sendCommand(c, ref r, false, "");
			 
			 if(v_Status != 0)
			 {
				 return v_Status;
			 }
 
			if(r[2] != 0x00)
			{
				if(r.Length == 6 || r.Length == 8)
				{
					if(r[4] == 0x00)
 					{
 						return (IDTechSDK.RETURN_CODE)((r[r.Length - 2] << 8) + r[r.Length - 1]);
 					}
				}
				return IDTechSDK.RETURN_CODE.RETURN_CODE_DEVICE_STATUS_FAIL;
			}
			return v_Status;
		}

		public static IDTechSDK.RETURN_CODE icc_enable(bool withNotification)
		{
			byte[] r = new byte[255];
			byte[] c;
			// Enable and disable are the only commands here sent with sendCommand's third argument
			// set to true; every other call passes false.
			bool wait = true;
			if(withNotification)
			{
				c = Common.getByteArray(IDTCommand.IDTECH_COMMAND_ICC_ENABLE_WITH_NOTIFICATION);
			}
  			else
 			{
 				c = Common.getByteArray(IDTCommand.IDTECH_COMMAND_ICC_ENABLE);
 			}
			if(c.Length < 5)
			{
				return IDTechSDK.RETURN_CODE.BAD_PARAMETER;
			}
			IDTechSDK.RETURN_CODE v_Status = IDTechSDK.IDTechComm.sendCommand(c, ref r, wait, "");
			 
			if(v_Status != 0)
			{
				return v_Status;
			}
 
			if(r[2] != 0x00)
			{
				if(r.Length == 6 || r.Length == 8)
				{
					if(r[4] == 0x00)
 					{
 						return (IDTechSDK.RETURN_CODE)((r[r.Length - 2] << 8) + r[r.Length - 1]);
 					}
				}
				return IDTechSDK.RETURN_CODE.RETURN_CODE_DEVICE_STATUS_FAIL;
			}
			return v_Status;				
  		}
		
		/// <summary>
		/// Sends one fixed command with the same true third argument as icc_enable, and uses the
		/// byte-2 reply check.
		/// </summary>
		public static IDTechSDK.RETURN_CODE icc_disable()
		{
			byte[] r = new byte[255];
			byte[] c;
			bool wait = true;
			
			c = Common.getByteArray(IDTCommand.IDTECH_COMMAND_ICC_DISABLE);
			if(c.Length < 5)
			{
				return IDTechSDK.RETURN_CODE.BAD_PARAMETER;
			}
			IDTechSDK.RETURN_CODE v_Status = IDTechSDK.IDTechComm.sendCommand(c, ref r, wait, "");
			 
			if(v_Status != 0)
			{
				return v_Status;
			}
					
			if(r[2] != 0x00)
			{
				if(r.Length == 6 || r.Length == 8)
				{
					if(r[4] == 0x00)
 					{
 						return (IDTechSDK.RETURN_CODE)((r[r.Length - 2] << 8) + r[r.Length - 1]);
 					}
				}
				return IDTechSDK.RETURN_CODE.RETURN_CODE_DEVICE_STATUS_FAIL;
			}
			return v_Status;				
 		}
		
		public static IDTechSDK.RETURN_CODE icc_getFunctionStatus(ref bool enabled, ref bool withNotification)
		{
			byte[] r = new byte[255];
			byte[] c = Common.getByteArray(IDTCommand.IDTECH_COMMAND_GET_ICC_FUNCTION_STATUS);
			if(c.Length < 5)
			{
				return IDTechSDK.RETURN_CODE.BAD_PARAMETER;
			}
			IDTechSDK.RETURN_CODE v_Status = IDTechSDK.IDTechComm.sendCommand(c, ref r, false, "");
			 
			if(v_Status != 0)
			{
				return v_Status;
			}
 
			if(r[2] != 0x00 || r.Length < 5)
			{
				if(r.Length == 6 || r.Length == 8)
				{
					if(r[4] == 0x00)
 					{
 						return (IDTechSDK.RETURN_CODE)((r[r.Length - 2] << 8) + r[r.Length - 1]);
 					}
				}
				return IDTechSDK.RETURN_CODE.RETURN_CODE_DEVICE_STATUS_FAIL;
			}
	 
			// Status 0 clears enabled and leaves withNotification as the caller passed it; 1 means
			// enabled without notification; 2 means enabled with notification; any other value
			// leaves both ref arguments unchanged.
			byte status = r[5];
			if(status == 0x00)
			{
				enabled = false;
			}
			if(status == 0x01)
			{
				enabled = true;
				withNotification = false;
			}
			if(status == 0x02)
			{
				enabled = true;
				withNotification = true;
			}
			return v_Status;		
		}				
	}

}
