/*
 * Reads a version string from the reader, sends a UID and session-timeout command, and loads the
 * firmware image held in firmwareFile onto the device. device_getVersion and device_setUID each
 * build a command buffer, send it through IDTechSDK.IDTechComm.sendCommand and return a
 * RETURN_CODE. updateFirmwareIDG parses the image text into block, header, init and finish
 * records. It then drives the device through a fixed sequence of commands and sends the blocks one
 * by one with retries. Progress and final status reach the caller only through
 * IDT_Device.sendFirmwareUpdateCallback, and the idTechComm flags firmwareUpdate and
 * infirmwareUpdate are written at the start and on the exit paths.
 */
using System;
using System.Text;
using A;

namespace Augusta_device
{
	internal partial class IDTech_device
	{
		public static IDTechSDK.RETURN_CODE device_getVersion(byte version, ref string response)
		{
			byte[] received = new byte[G.S(2900)];
			byte[] command = new byte[G.S(2904)];
			// The command buffer is sized from a constant, so this guard returns a fixed error
			// code before anything is sent if the buffer is shorter than the required minimum.
			if (command.Length < G.S(2908))
			{
				return (IDTechSDK.RETURN_CODE)G.S(2912);
			}
			IDTechSDK.RETURN_CODE result = IDTechSDK.IDTechComm.sendCommand(command, ref received, G.S(2916) != 0, "");
			if (result != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
			{
				return result;
			}
			// A reply is accepted only when its status byte matches the expected value and it is
			// long enough; any other reply is mapped to an error code below.
			if (received[G.S(2920)] != G.S(2924) || received.Length < G.S(2928))
			{
				// For replies of either of two exact lengths with a matching marker byte, the code
				// is built from two reply bytes: the first is shifted left as the high part and
				// the second is added as the low part.
				if (received.Length == G.S(2932) || received.Length == G.S(2936))
				{
					if (received[G.S(2940)] == G.S(2944))
					{
						return (IDTechSDK.RETURN_CODE)((received[G.S(2948)] << G.S(2952)) + received[G.S(2956)]);
					}
				}
				// A reply of a third exact length with its own marker gives a constant base plus
				// one reply byte.
				if (received.Length == G.S(2960) && received[G.S(2964)] == G.S(2968))
				{
					return (IDTechSDK.RETURN_CODE)(G.S(2972) + received[G.S(2976)]);
				}
				// Any other malformed reply falls back to one generic error code.
				return (IDTechSDK.RETURN_CODE)G.S(2980);
			}
			// The payload leaves out the reply's leading and trailing framing bytes, and the loop
			// copies each byte from a fixed offset into payload.
			byte[] payload = new byte[received.Length - G.S(2984)];
			for (int i = G.S(2988); i < received.Length - G.S(3000); i += G.S(2996))
			{
				payload[i] = received[i + G.S(2992)];
			}
			// response is written only on this success path, so on every earlier return the
			// caller's string is left as passed.
			response = Encoding.ASCII.GetString(payload);
			return result;
		}

		public static IDTechSDK.RETURN_CODE device_setUID(string UID, int keyType, ref IDTechSDK.SpectrumInfo info, int sessionTimeout)
		{
			// UID must have one exact length and keyType must lie in a closed range, and each
			// check fails with its own fixed code before any buffer is built.
			if (UID.Length != G.S(3004))
			{
				return (IDTechSDK.RETURN_CODE)G.S(3008);
			}
			if (keyType < G.S(3012) || keyType > G.S(3016))
			{
				return (IDTechSDK.RETURN_CODE)G.S(3020);
			}
			byte[] received = new byte[G.S(3024)];
			byte[] command = new byte[G.S(3028)];
			byte[] parameters = new byte[G.S(3032)];
			// parameters holds a leading constant byte followed by sessionTimeout split into a low
			// part and a shifted part, each masked so only the bits that fit in a byte are kept.
			parameters[G.S(3036)] = (byte)G.S(3040);
			parameters[G.S(3044)] = (byte)(sessionTimeout & G.S(3048));
			parameters[G.S(3052)] = (byte)((sessionTimeout >> G.S(3056)) & G.S(3060));
			if (command.Length < G.S(3064))
			{
				return (IDTechSDK.RETURN_CODE)G.S(3068);
			}
			IDTechSDK.RETURN_CODE result = IDTechSDK.IDTechComm.sendCommand(command, ref received, G.S(3072) != 0, G.S(3076), "");
			return result;
		}

		/// <summary>
		/// Runs the whole update on the calling thread and reports through callbacks rather than a
		/// return value; each failure reports its code with the current progress bytes and stops.
		/// </summary>
		private static void updateFirmwareIDG()
		{
			// idTechComm may be null, so every flag write below is guarded and the block transfer
			// refuses to start without it.
			IDTechSDK.IDTechComm idTechComm = IDTechSDK.IDTechComm.currentComm("");
			string ip_address = IDTechSDK.IDT_Device._ip;
			int count = G.S(3080);
			// The image is read as UTF-8 text and split on four separators, with the split option
			// taken from a constant.
			string firmwareText = Encoding.UTF8.GetString(firmwareFile);
			string[] separators = new string[G.S(3084)];
			separators[G.S(3088)] = H.K(343);
			separators[G.S(3092)] = H.K(348);
			separators[G.S(3096)] = H.K(351);
			separators[G.S(3100)] = H.K(356);
			string[] lines = firmwareText.Split(separators, (StringSplitOptions)G.S(3104));
			// The first pass counts lines with one block prefix so that blocks can be sized before
			// parsing.
			for (int i = G.S(3108); i < lines.Length; i += G.S(3116))
			{
				if (lines[i].StartsWith(H.K(359)))
				{
					count += G.S(3112);
				}
			}
			bool interleaved = (byte)G.S(3120) != 0;
			int offset = G.S(3124);
			if (count == 0)
			{
				for (int i = G.S(3128); i < lines.Length; i += G.S(3136))
				{
					if (lines[i].StartsWith(H.K(422)))
					{
						count += G.S(3132);
					}
				}
				if (count > G.S(3140))
				{
					interleaved = (byte)G.S(3144) != 0;
					offset = G.S(3148);
				}
			}
			// With no block lines in either form, the update ends with a fixed code and null
			// progress, since no progress buffer exists yet.
			if (count == 0)
			{
				if (idTechComm != null)
				{
					idTechComm.firmwareUpdate = G.S(3152) != 0;
				}
				IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDTechSDK.IDT_Device._deviceType, null, (IDTechSDK.RETURN_CODE)G.S(3156), ip_address);
				return;
			}
			byte[][] blocks = new byte[count][];
			byte[] headerData = null;
			byte[] initData = null;
			byte[] finishData = null;
			// count is reused here as the write index into blocks.
			count = G.S(3160);
			for (int j = G.S(3164); j < lines.Length; j += G.S(3308))
			{
				// Lines with either block prefix become blocks; header, init and finish lines
				// replace their arrays, so a later line of the same kind overwrites an earlier
				// one, and other lines are skipped.
				if (lines[j].StartsWith(H.K(359)) || lines[j].StartsWith(H.K(422)))
				{
					byte[] blockBytes = IDTechSDK.Common.getByteArray(lines[j].Substring(G.S(3168)));
					// Each record stores its own length as a high byte times a multiplier plus a
					// low byte, read at positions shifted back by offset, and a constant is added
					// to that length.
					int length = blockBytes[G.S(3172) - offset] * G.S(3176) + blockBytes[G.S(3180) - offset];
					blocks[count] = new byte[length + G.S(3184)];
					// In the interleaved form, source walks the decoded line, skipping any index
					// divisible by the modulus and filling the destination in order until it is
					// full; with a modulus of 3, for example, indices 3 and 6 would be dropped
					// while 4 and 5 were copied.
					if (interleaved)
					{
						int k = G.S(3188);
						int source = G.S(3192);
						while (k < blocks[count].Length)
						{
							if (source % G.S(3196) != 0)
							{
								blocks[count][k] = blockBytes[source];
								k += G.S(3200);
							}
							source += G.S(3204);
						}
					}
					else
					{
						// The plain form copies the leading bytes directly, so the decoded line
						// must be at least as long as the block.
						Array.Copy(blockBytes, blocks[count], blocks[count].Length);
					}
					count += G.S(3208);
				}
				else if (lines[j].StartsWith(H.K(481)) || lines[j].StartsWith(H.K(544)))
				{
					byte[] headerBytes = IDTechSDK.Common.getByteArray(lines[j].Substring(G.S(3212)));
					// The header length is decoded the same way as a block length and copied by
					// the same interleaved or plain rule.
					headerData = new byte[headerBytes[G.S(3216) - offset] * G.S(3220) + headerBytes[G.S(3224) - offset] + G.S(3228)];
					if (interleaved)
					{
						int l = G.S(3232);
						int source = G.S(3236);
						while (l < headerData.Length)
						{
							if (source % G.S(3240) != 0)
							{
								headerData[l] = headerBytes[source];
								l += G.S(3244);
							}
							source += G.S(3248);
						}
					}
					else
					{
						Array.Copy(headerBytes, headerData, headerData.Length);
					}
				}
				else if (lines[j].StartsWith(H.K(603)) || lines[j].StartsWith(H.K(666)))
				{
					byte[] initBytes = IDTechSDK.Common.getByteArray(lines[j].Substring(G.S(3252)));
					int high = initBytes[G.S(3256) - offset] * G.S(3260);
					int low = initBytes[G.S(3264) - offset];
					initData = new byte[high + low + G.S(3268)];
					// Init and finish records are never de-interleaved: their bytes are copied
					// from a position shifted by offset into a fixed destination index.
					Array.Copy(initBytes, G.S(3272) - offset, initData, G.S(3276), initData.Length);
				}
				else
				{
					if (!lines[j].StartsWith(H.K(725)) && !lines[j].StartsWith(H.K(788)))
					{
						continue;
					}
					byte[] finishBytes = IDTechSDK.Common.getByteArray(lines[j].Substring(G.S(3280)));
					int high = finishBytes[G.S(3284) - offset] * G.S(3288);
					int low = finishBytes[G.S(3292) - offset];
					finishData = new byte[high + low + G.S(3296)];
					Array.Copy(finishBytes, G.S(3300) - offset, finishData, G.S(3304), finishData.Length);
				}
			}
			// progress carries the block counter and an adjusted block total as high and low
			// bytes; at this point only the total is filled in.
			int blockTotal = blocks.Length;
			byte[] progress = new byte[G.S(3312)];
			progress[G.S(3316)] = (byte)(((blockTotal - G.S(3320)) >> G.S(3324)) & G.S(3328));
			progress[G.S(3332)] = (byte)((blockTotal - G.S(3336)) & G.S(3340));
			IDTechSDK.RETURN_CODE returnCode = (IDTechSDK.RETURN_CODE)G.S(3344);
			IDTechSDK.IDT_DEVICE_Types deviceType = IDTechSDK.IDT_Device._deviceType;
			IDTechSDK.DEVICE_INTERFACE_Types connectionType = IDTechSDK.IDT_Device._connectionType;
			byte[] returnData = null;
			// The update sequence runs only when there are more blocks than a threshold; otherwise
			// it reports the initial returnCode and ends.
			if (blocks.Length > G.S(3348))
			{
				if (idTechComm != null)
				{
					idTechComm.firmwareUpdate = G.S(3352) != 0;
				}
				IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, progress, (IDTechSDK.RETURN_CODE)G.S(3356), ip_address);
				// The current device, connection and protocol types are saved so that a reconnect
				// can restore them.
				IDTechSDK.IDT_DEVICE_Types savedDeviceType = IDTechSDK.IDT_Device.getDeviceType();
				IDTechSDK.DEVICE_INTERFACE_Types savedConnectionType = IDTechSDK.IDT_Device.getConnectionType();
				IDTechSDK.DEVICE_PROTOCOL_Types protocolType = IDTechSDK.IDT_Device.getProtocolType();
				// Only if the first command succeeds is the second one sent, with its own timeout.
				returnCode = device_sendVivoCommandP2((byte)G.S(3360), (byte)G.S(3364), null, ref returnData, "");
				IDTechSDK.Common.pause(G.S(3368));
				if (returnCode == IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
				{
					returnCode = device_sendVivoCommandP2_ext((byte)G.S(3372), (byte)G.S(3376), null, ref returnData, G.S(3380), G.S(3384) != 0, "");
					// Besides success, two specific return codes are tolerated here, and the
					// update continues on either of them.
					if (returnCode != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS && (int)returnCode != G.S(3388) && (int)returnCode != G.S(3392))
					{
						if (idTechComm != null)
						{
							idTechComm.firmwareUpdate = G.S(3396) != 0;
						}
						IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, progress, returnCode, ip_address);
						return;
					}
					// For one connection type the link is closed, the device rediscovered and the
					// saved types restored before continuing; other links only wait.
					if ((int)IDTechSDK.IDT_Device._connectionType == G.S(3400))
					{
						IDTechSDK.Profile.closeAllDevices();
						IDTechSDK.Common.pause(G.S(3404));
						IDTechSDK.Profile.discoverDevice();
						IDTechSDK.IDT_Device.setDeviceType(savedDeviceType, savedConnectionType, protocolType, "");
						IDTechSDK.Common.pause(G.S(3408));
					}
					else
					{
						IDTechSDK.Common.pause(G.S(3412));
					}
				}
				IDTechSDK.Common.pause(G.S(3416));
				// Next come another command, the init record and the header record, each after a
				// pause; any failure reports its code and stops, so blocks are never sent without
				// them.
				returnCode = device_sendVivoCommandP2((byte)G.S(3420), (byte)G.S(3424), null, ref returnData, "");
				if (returnCode != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
				{
					if (idTechComm != null)
					{
						idTechComm.firmwareUpdate = G.S(3428) != 0;
					}
					IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, progress, returnCode, ip_address);
					return;
				}
				IDTechSDK.Common.pause(G.S(3432));
				returnCode = device_sendDataCommand_ext(IDTechSDK.Common.getHexStringFromBytes(initData), G.S(3436) != 0, ref returnData, G.S(3440), G.S(3444) != 0, "");
				if (returnCode != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
				{
					if (idTechComm != null)
					{
						idTechComm.firmwareUpdate = G.S(3448) != 0;
					}
					IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, progress, returnCode, ip_address);
					return;
				}
				IDTechSDK.Common.pause(G.S(3452));
				returnCode = device_sendDataCommand(IDTechSDK.Common.getHexStringFromBytes(headerData), G.S(3456) != 0, ref returnData, "");
				if (returnCode != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
				{
					if (idTechComm != null)
					{
						idTechComm.firmwareUpdate = G.S(3460) != 0;
					}
					IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, progress, returnCode, ip_address);
					return;
				}
				IDTechSDK.Common.pause(G.S(3464));
				// infirmwareUpdate is written and any pending wait for additional data is
				// cancelled before the block loop; without idTechComm the update ends with
				// RT_DEVICE_NOT_INITIALIZED_ERROR.
				if (idTechComm != null)
				{
					idTechComm.infirmwareUpdate = G.S(3468) != 0;
					idTechComm.c_cancelWaitForAdditionalData();
				}
				else
				{
					IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, progress, IDTechSDK.RETURN_CODE.RT_DEVICE_NOT_INITIALIZED_ERROR, ip_address);
					return;
				}
				for (int blockIndex = G.S(3472); blockIndex < blocks.Length; blockIndex += G.S(3604))
				{
					// Each block's index and the adjusted total are written into progress before
					// sending, so a failure callback reports the block that failed.
					progress[G.S(3476)] = (byte)((blockIndex >> G.S(3480)) & G.S(3484));
					progress[G.S(3488)] = (byte)(blockIndex & G.S(3492));
					progress[G.S(3496)] = (byte)(((blockTotal - G.S(3500)) >> G.S(3504)) & G.S(3508));
					progress[G.S(3512)] = (byte)((blockTotal - G.S(3516)) & G.S(3520));
					// A send that returns one particular code is repeated once after a pause; if
					// it still fails, the block is sent again after a pause with one more repeat
					// on that code, so one block is sent at most four times.
					returnCode = idTechComm.executeCommand(blocks[blockIndex], ref returnData, G.S(3524) != 0, G.S(3528));
					if ((int)returnCode == G.S(3532))
					{
						IDTechSDK.Common.pause(G.S(3536));
						returnCode = idTechComm.executeCommand(blocks[blockIndex], ref returnData, G.S(3540) != 0, G.S(3544));
					}
					if (returnCode != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
					{
						IDTechSDK.Common.pause(G.S(3548));
						returnCode = idTechComm.executeCommand(blocks[blockIndex], ref returnData, G.S(3552) != 0, G.S(3556));
						if ((int)returnCode == G.S(3560))
						{
							IDTechSDK.Common.pause(G.S(3564));
							returnCode = idTechComm.executeCommand(blocks[blockIndex], ref returnData, G.S(3568) != 0, G.S(3572));
						}
						// After all retries fail, the update aborts, reconnects on the same
						// connection type as above and writes infirmwareUpdate.
						if (returnCode != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
						{
							if (idTechComm != null)
							{
								idTechComm.firmwareUpdate = G.S(3576) != 0;
							}
							IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, progress, returnCode, ip_address);
							if ((int)IDTechSDK.IDT_Device._connectionType == G.S(3580))
							{
								IDTechSDK.Profile.closeAllDevices();
								IDTechSDK.Common.pause(G.S(3584));
								IDTechSDK.Profile.discoverDevice();
								IDTechSDK.Common.pause(G.S(3588));
								IDTechSDK.IDT_Device.setDeviceType(savedDeviceType, savedConnectionType, protocolType, "");
							}
							else
							{
								IDTechSDK.Common.pause(G.S(3592));
							}
							idTechComm.infirmwareUpdate = G.S(3596) != 0;
							return;
						}
					}
					// Each successful block is reported with a fixed progress code.
					IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, progress, (IDTechSDK.RETURN_CODE)G.S(3600), ip_address);
				}
				// After the last block a stage code is reported, then the finish record is sent
				// with its own timeout; a failure takes the same reconnect path as a failed block.
				IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, progress, (IDTechSDK.RETURN_CODE)G.S(3608), ip_address);
				returnCode = device_sendDataCommand_ext(IDTechSDK.Common.getHexStringFromBytes(finishData), G.S(3612) != 0, ref returnData, G.S(3616), G.S(3620) != 0, "");
				if (returnCode != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
				{
					if (idTechComm != null)
					{
						idTechComm.firmwareUpdate = G.S(3624) != 0;
					}
					IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, progress, returnCode, ip_address);
					if ((int)IDTechSDK.IDT_Device._connectionType == G.S(3628))
					{
						IDTechSDK.Profile.closeAllDevices();
						IDTechSDK.Common.pause(G.S(3632));
						IDTechSDK.Profile.discoverDevice();
						IDTechSDK.Common.pause(G.S(3636));
						IDTechSDK.IDT_Device.setDeviceType(savedDeviceType, savedConnectionType, protocolType, "");
					}
					else
					{
						IDTechSDK.Common.pause(G.S(3640));
					}
					idTechComm.infirmwareUpdate = G.S(3644) != 0;
					return;
				}
				IDTechSDK.Common.pause(G.S(3648));
				// The reply to this last command does not change the outcome; after a pause the
				// device type is set again with a protocol from a constant, and the final status
				// is reported.
				device_sendVivoCommandP2((byte)G.S(3652), (byte)G.S(3656), null, ref returnData, "");
				IDTechSDK.Common.pause(G.S(3660));
				IDTechSDK.IDT_Device.setDeviceType(deviceType, connectionType, (IDTechSDK.DEVICE_PROTOCOL_Types)G.S(3664), "");
				if (idTechComm != null)
				{
					idTechComm.firmwareUpdate = G.S(3668) != 0;
				}
				IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, progress, (IDTechSDK.RETURN_CODE)G.S(3672), ip_address);
			}
			else
			{
				// With too few blocks, progress holds only the total and returnCode still has its
				// initial value.
				if (idTechComm != null)
				{
					idTechComm.firmwareUpdate = G.S(3676) != 0;
				}
				IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, progress, returnCode, ip_address);
				if (idTechComm != null)
					idTechComm.infirmwareUpdate = G.S(3680) != 0;
				return;
			}
			// Reached only from the success path, where idTechComm is non-null because the block
			// loop required it.
			idTechComm.infirmwareUpdate = G.S(3684) != 0;
		}
	}
}
