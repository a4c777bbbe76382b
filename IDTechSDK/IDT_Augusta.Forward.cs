// Forwarders from the shared controller to the parts that hold each call. Where the HID and the
// KB part both hold a call, the connected reader's type picks the part.
using System;
using System.Collections.Generic;

namespace IDTechSDK
{
    public partial class IDT_Augusta
    {
        /// <summary>
        /// Like every config_ and msr_ forwarder here, this calls isKB() afresh on each call and
        /// caches nothing, so if the connected reader changes between calls, the next call goes to
        /// the other part. The model string comes back through ref from whichever part ran.
        /// </summary>
        public RETURN_CODE config_getModelNumber(ref string mNumber)
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_getModelNumber(ref mNumber) : Augusta_config.IDTech_config.config_getModelNumber(ref mNumber);
        }

        /// <summary>
        /// The slot number passes through unchanged; any range check is left to the part that
        /// receives it.
        /// </summary>
        public RETURN_CODE config_setPINKeySlot(int slot)
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_setPINKeySlot(slot) : Augusta_config.IDTech_config.config_setPINKeySlot(slot);
        }

        /// <summary>
        /// slot is written by the chosen part; what it holds after a failing return depends on that
        /// part.
        /// </summary>
        public RETURN_CODE config_getPINKeySlot(ref int slot)
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_getPINKeySlot(ref slot) : Augusta_config.IDTech_config.config_getPINKeySlot(ref slot);
        }

        /// <summary>
        /// Counterpart of config_getDataKeySlot; for a given reader type both go to the same part.
        /// </summary>
        public RETURN_CODE config_setDataKeySlot(int slot)
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_setDataKeySlot(slot) : Augusta_config.IDTech_config.config_setDataKeySlot(slot);
        }

        public RETURN_CODE config_getDataKeySlot(ref int slot)
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_getDataKeySlot(ref slot) : Augusta_config.IDTech_config.config_getDataKeySlot(ref slot);
        }

        /// <summary>
        /// Because keyslots is passed by ref, the part can hand back a new array instead of filling
        /// the old one, so read the result from the variable after the call.
        /// </summary>
        public RETURN_CODE config_getStatusKeySlots(ref byte[] keyslots)
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_getStatusKeySlots(ref keyslots) : Augusta_config.IDTech_config.config_getStatusKeySlots(ref keyslots);
        }

        /// <summary>
        /// index and slot are both int and are forwarded in this order; a call that swaps them
        /// still compiles.
        /// </summary>
        public RETURN_CODE config_getKeySlotInfo(int index, int slot, ref byte[] keyslot)
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_getKeySlotInfo(index, slot, ref keyslot) : Augusta_config.IDTech_config.config_getKeySlotInfo(index, slot, ref keyslot);
        }

        /// <summary>
        /// The address array is passed on as given, null included; this layer does not check its
        /// length.
        /// </summary>
        public RETURN_CODE config_setEthernetMACAddress(byte[] address)
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_setEthernetMACAddress(address) : Augusta_config.IDTech_config.config_setEthernetMACAddress(address);
        }

        /// <summary>
        /// ip is forwarded unchanged, including its default; this layer adds no address of its own.
        /// </summary>
        public RETURN_CODE config_getEthernetMACAddress(ref byte[] address, string ip = "")
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_getEthernetMACAddress(ref address, ip) : Augusta_config.IDTech_config.config_getEthernetMACAddress(ref address, ip);
        }

        /// <summary>
        /// Same shape as the Ethernet and BLE getters: an array comes back by ref and the optional
        /// ip passes through.
        /// </summary>
        public RETURN_CODE config_getWiFiMACAddress(ref byte[] address, string ip = "")
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_getWiFiMACAddress(ref address, ip) : Augusta_config.IDTech_config.config_getWiFiMACAddress(ref address, ip);
        }

        public RETURN_CODE config_getBLEMACAddress(ref byte[] address, string ip = "")
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_getBLEMACAddress(ref address, ip) : Augusta_config.IDTech_config.config_getBLEMACAddress(ref address, ip);
        }

        /// <summary>
        /// The name and both password strings go to the part unaltered; this layer neither checks
        /// them nor keeps them.
        /// </summary>
        public RETURN_CODE config_setBluetoothParameters(string name, string oldPW, string newPW)
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_setBluetoothParameters(name, oldPW, newPW) : Augusta_config.IDTech_config.config_setBluetoothParameters(name, oldPW, newPW);
        }

        /// <summary>
        /// The four address values are all strings, so a swapped pair would compile; keep the order
        /// address, subnet, gateway, dns.
        /// </summary>
        public RETURN_CODE config_setNetworkConfiguration(bool isStatic, string address, string subnet, string gateway, string dns)
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_setNetworkConfiguration(isStatic, address, subnet, gateway, dns) : Augusta_config.IDTech_config.config_setNetworkConfiguration(isStatic, address, subnet, gateway, dns);
        }

        /// <summary>
        /// Six strings in fixed order. config_getWifiConfig hands the mode back as a byte, not as
        /// the string given here.
        /// </summary>
        public RETURN_CODE config_setWifiConfig(string mode, string ssid, string password, string address, string subnet, string gateway)
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_setWifiConfig(mode, ssid, password, address, subnet, gateway) : Augusta_config.IDTech_config.config_setWifiConfig(mode, ssid, password, address, subnet, gateway);
        }

        public RETURN_CODE config_getWifiConfig(ref byte mode, ref string ssid, ref string password, ref string address, ref string subnet, ref string gateway)
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_getWifiConfig(ref mode, ref ssid, ref password, ref address, ref subnet, ref gateway) : Augusta_config.IDTech_config.config_getWifiConfig(ref mode, ref ssid, ref password, ref address, ref subnet, ref gateway);
        }

        /// <summary>
        /// mode goes out as a string, while config_getWirelessWorkMode returns it as a byte.
        /// </summary>
        public RETURN_CODE config_setWirelessWorkMode(string mode)
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_setWirelessWorkMode(mode) : Augusta_config.IDTech_config.config_setWirelessWorkMode(mode);
        }

        public RETURN_CODE config_getWirelessWorkMode(ref byte mode)
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_getWirelessWorkMode(ref mode) : Augusta_config.IDTech_config.config_getWirelessWorkMode(ref mode);
        }

        /// <summary>
        /// Five ref results, in the same order that config_setNetworkConfiguration takes them.
        /// </summary>
        public RETURN_CODE config_getNetworkConfiguration(ref bool isStatic, ref string address, ref string subnet, ref string gateway, ref string dns)
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_getNetworkConfiguration(ref isStatic, ref address, ref subnet, ref gateway, ref dns) : Augusta_config.IDTech_config.config_getNetworkConfiguration(ref isStatic, ref address, ref subnet, ref gateway, ref dns);
        }

        /// <summary>
        /// The four masking bytes and maskExp go through unchanged; config_getMasking returns the
        /// same five values by ref.
        /// </summary>
        public RETURN_CODE config_setMasking(byte prePAN, byte postPAN, byte asciiMask, byte hexMask, bool maskExp, string ip = "")
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_setMasking(prePAN, postPAN, asciiMask, hexMask, maskExp, ip) : Augusta_config.IDTech_config.config_setMasking(prePAN, postPAN, asciiMask, hexMask, maskExp, ip);
        }

        public RETURN_CODE config_getMasking(ref byte prePAN, ref byte postPAN, ref byte asciiMask, ref byte hexMask, ref bool maskExp, string ip = "")
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_getMasking(ref prePAN, ref postPAN, ref asciiMask, ref hexMask, ref maskExp, ip) : Augusta_config.IDTech_config.config_getMasking(ref prePAN, ref postPAN, ref asciiMask, ref hexMask, ref maskExp, ip);
        }

        public RETURN_CODE config_setTrackFormat(byte option, string ip = "")
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_setTrackFormat(option, ip) : Augusta_config.IDTech_config.config_setTrackFormat(option, ip);
        }

        public RETURN_CODE config_getTrackFormat(ref byte option, string ip = "")
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_getTrackFormat(ref option, ip) : Augusta_config.IDTech_config.config_getTrackFormat(ref option, ip);
        }

        /// <summary>
        /// data may be null or empty; it is passed on as given.
        /// </summary>
        public RETURN_CODE config_setWhiteList(byte[] data, string ip = "")
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_setWhiteList(data, ip) : Augusta_config.IDTech_config.config_setWhiteList(data, ip);
        }

        /// <summary>
        /// The dictionary is passed by ref, so the part can supply a new one; read the result back
        /// from the variable.
        /// </summary>
        public RETURN_CODE config_getWhiteList(ref Dictionary<string, string> data, string ip = "")
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_getWhiteList(ref data, ip) : Augusta_config.IDTech_config.config_getWhiteList(ref data, ip);
        }

        /// <summary>
        /// The date parts pass through with no range check in this layer; month 13, for example,
        /// reaches the part as 13.
        /// </summary>
        public RETURN_CODE config_setDate(int year, int month, int day)
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_setDate(year, month, day) : Augusta_config.IDTech_config.config_setDate(year, month, day);
        }

        public RETURN_CODE config_getDate(ref int year, ref int month, ref int day)
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_getDate(ref year, ref month, ref day) : Augusta_config.IDTech_config.config_getDate(ref year, ref month, ref day);
        }

        /// <summary>
        /// Only hour and minute are set; config_getTime returns the same two values by ref.
        /// </summary>
        public RETURN_CODE config_setTime(int hour, int minute)
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_setTime(hour, minute) : Augusta_config.IDTech_config.config_setTime(hour, minute);
        }

        public RETURN_CODE config_getTime(ref int hour, ref int minute)
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_getTime(ref hour, ref minute) : Augusta_config.IDTech_config.config_getTime(ref hour, ref minute);
        }

        public RETURN_CODE config_getSerialNumber(ref string sNumber, string ip = "")
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_getSerialNumber(ref sNumber, ip) : Augusta_config.IDTech_config.config_getSerialNumber(ref sNumber, ip);
        }

        /// <summary>
        /// firmwareControlICCLED defaults to true, so a call with one argument also passes true for
        /// the ICC LED flag.
        /// </summary>
        public RETURN_CODE config_setLEDController(bool firmwareControlMSRLED, bool firmwareControlICCLED = true)
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_setLEDController(firmwareControlMSRLED, firmwareControlICCLED) : Augusta_config.IDTech_config.config_setLEDController(firmwareControlMSRLED, firmwareControlICCLED);
        }

        public RETURN_CODE config_getLEDController(ref bool firmwareControlMSRLED, ref bool firmwareControlICCLED)
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_getLEDController(ref firmwareControlMSRLED, ref firmwareControlICCLED) : Augusta_config.IDTech_config.config_getLEDController(ref firmwareControlMSRLED, ref firmwareControlICCLED);
        }

        public RETURN_CODE config_setBeeperController(bool firmwareControlBeeper)
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_setBeeperController(firmwareControlBeeper) : Augusta_config.IDTech_config.config_setBeeperController(firmwareControlBeeper);
        }

        public RETURN_CODE config_getBeeperController(ref bool firmwareControlBeeper)
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_getBeeperController(ref firmwareControlBeeper) : Augusta_config.IDTech_config.config_getBeeperController(ref firmwareControlBeeper);
        }

        /// <summary>
        /// The two flags keep their order: msr first, then icc.
        /// </summary>
        public RETURN_CODE config_setEncryptionControl(bool msr, bool icc)
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_setEncryptionControl(msr, icc) : Augusta_config.IDTech_config.config_setEncryptionControl(msr, icc);
        }

        public RETURN_CODE config_getEncryptionControl(ref bool msr, ref bool icc)
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_getEncryptionControl(ref msr, ref icc) : Augusta_config.IDTech_config.config_getEncryptionControl(ref msr, ref icc);
        }

        /// <summary>
        /// The baud value passes through as an int with no check here; the part decides whether to
        /// accept the rate.
        /// </summary>
        public RETURN_CODE config_setBaudRate(int baud)
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_setBaudRate(baud) : Augusta_config.IDTech_config.config_setBaudRate(baud);
        }

        public RETURN_CODE config_getBaudRate(ref int baud)
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_getBaudRate(ref baud) : Augusta_config.IDTech_config.config_getBaudRate(ref baud);
        }

        /// <summary>
        /// Three bytes in fixed order; config_getSwipeandDone returns them by ref in the same
        /// order.
        /// </summary>
        public RETURN_CODE config_setSwipeandDone(byte swipeVal, byte doneVal, byte delay)
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_setSwipeandDone(swipeVal, doneVal, delay) : Augusta_config.IDTech_config.config_setSwipeandDone(swipeVal, doneVal, delay);
        }

        public RETURN_CODE config_getSwipeandDone(ref byte swipeVal, ref byte doneVal, ref byte delay)
        {
            return isKB() ? Augusta_KB_config.IDTech_config.config_getSwipeandDone(ref swipeVal, ref doneVal, ref delay) : Augusta_config.IDTech_config.config_getSwipeandDone(ref swipeVal, ref doneVal, ref delay);
        }

        /// <summary>
        /// From here the device_ forwarders skip isKB(): each goes to Augusta_device whichever
        /// reader is connected, up to device_updateFirmwareType, where calls switch to
        /// Augusta_KB_device.
        /// </summary>
        public RETURN_CODE device_setDateTime()
        {
            return Augusta_device.IDTech_device.device_setDateTime();
        }

        /// <summary>
        /// Returns void, so this layer gives the caller no status for the call.
        /// </summary>
        public void device_listenForCardRemoval()
        {
            Augusta_device.IDTech_device.device_listenForCardRemoval();
        }

        public RETURN_CODE device_pingDevice(string ip = "")
        {
            return Augusta_device.IDTech_device.device_pingDevice(ip);
        }

        /// <summary>
        /// If omitted, both intervals default to 500 and ip to ""; VP3500.device_controlLED_ICC
        /// reaches this same call with LED index 0.
        /// </summary>
        public RETURN_CODE device_controlLED(byte indexLED, byte control, int intervalOn = 500, int intervalOff = 500, string ip = "")
        {
            return Augusta_device.IDTech_device.device_controlLED(indexLED, control, intervalOn, intervalOff, ip);
        }

        public RETURN_CODE device_controlIndicator(int indicator, bool enable)
        {
            return Augusta_device.IDTech_device.device_controlIndicator(indicator, enable);
        }

        /// <summary>
        /// callback defaults to null and is forwarded unchanged along with ip.
        /// </summary>
        public RETURN_CODE device_logRead(DeviceLogCallback callback = null, string ip = "")
        {
            return Augusta_device.IDTech_device.device_logRead(callback, ip);
        }

        public RETURN_CODE device_logClear(string ip = "")
        {
            return Augusta_device.IDTech_device.device_logClear(ip);
        }

        public RETURN_CODE device_extendedErrorCondition(bool enable, string ip = "")
        {
            return Augusta_device.IDTech_device.device_extendedErrorCondition(enable, ip);
        }

        public RETURN_CODE device_logEnable(bool enable, string ip = "")
        {
            return Augusta_device.IDTech_device.device_logEnable(enable, ip);
        }

        public RETURN_CODE device_deleteFile(string fileName, string ip = "")
        {
            return Augusta_device.IDTech_device.device_deleteFile(fileName, ip);
        }

        public RETURN_CODE device_deleteDirectory(string filename, string ip = "")
        {
            return Augusta_device.IDTech_device.device_deleteDirectory(filename, ip);
        }

        /// <summary>
        /// directory comes back through ref; recursive and onSD are forwarded in that order.
        /// </summary>
        public RETURN_CODE device_listDirectory(string directoryName, bool recursive, bool onSD, ref string directory, string ip = "")
        {
            return Augusta_device.IDTech_device.device_listDirectory(directoryName, recursive, onSD, ref directory, ip);
        }

        public RETURN_CODE device_createDirectory(string directoryName)
        {
            return Augusta_device.IDTech_device.device_createDirectory(directoryName);
        }

        /// <summary>
        /// The version byte is forwarded as given, and the result text comes back in response.
        /// </summary>
        public IDTechSDK.RETURN_CODE device_getVersion(byte version, ref string response)
        {
            return Augusta_device.IDTech_device.device_getVersion(version, ref response);
        }

        /// <summary>
        /// info is a ref SpectrumInfo, so the caller must pass a variable declared as exactly
        /// SpectrumInfo; a SpectrumInfoExt variable does not compile here even though that class
        /// derives from it.
        /// </summary>
        public IDTechSDK.RETURN_CODE device_setUID(string UID, int keyType, ref SpectrumInfo info, int sessionTimeout)
        {
            return Augusta_device.IDTech_device.device_setUID(UID, keyType, ref info, sessionTimeout);
        }

        /// <summary>
        /// Every emv_ call goes to Augusta_emv without isKB(), so both reader types share one EMV
        /// path.
        /// </summary>
        public RETURN_CODE emv_getTerminalID(ref string response)
        {
            return Augusta_emv.IDTech_emv.emv_getTerminalID(ref response);
        }

        public RETURN_CODE emv_getEMVKernelCheckValue(ref string response)
        {
            return Augusta_emv.IDTech_emv.emv_getEMVKernelCheckValue(ref response);
        }

        public RETURN_CODE emv_getEMVConfigurationCheckValue(ref string response)
        {
            return Augusta_emv.IDTech_emv.emv_getEMVConfigurationCheckValue(ref response);
        }

        public RETURN_CODE emv_getEMVKernelVersion(ref string response)
        {
            return Augusta_emv.IDTech_emv.emv_getEMVKernelVersion(ref response);
        }

        public RETURN_CODE emv_removeApplicationData(byte[] AID)
        {
            return Augusta_emv.IDTech_emv.emv_removeApplicationData(AID);
        }

        /// <summary>
        /// Same parameter type as emv_removeCAPK below but a different method of the part; choose
        /// between them by name, because the compiler cannot tell a wrong choice.
        /// </summary>
        public RETURN_CODE emv_removeCAPKIDG(byte[] capk)
        {
            return Augusta_emv.IDTech_emv.emv_removeCAPKIDG(capk);
        }

        public RETURN_CODE emv_removeCAPK(byte[] capk)
        {
            return Augusta_emv.IDTech_emv.emv_removeCAPK(capk);
        }

        public RETURN_CODE emv_removeCRL(byte[] crlList)
        {
            return Augusta_emv.IDTech_emv.emv_removeCRL(crlList);
        }

        /// <summary>
        /// Takes no arguments, so which entries are removed is decided entirely by the part.
        /// </summary>
        public RETURN_CODE emv_removeAllCRL()
        {
            return Augusta_emv.IDTech_emv.emv_removeAllCRL();
        }

        public RETURN_CODE emv_removeTransactionAmountLog()
        {
            return Augusta_emv.IDTech_emv.emv_removeTransactionAmountLog();
        }

        public RETURN_CODE emv_removeTerminalData()
        {
            return Augusta_emv.IDTech_emv.emv_removeTerminalData();
        }

        public RETURN_CODE emv_removeAllCAPK()
        {
            return Augusta_emv.IDTech_emv.emv_removeAllCAPK();
        }

        public RETURN_CODE emv_removeAllApplicationData()
        {
            return Augusta_emv.IDTech_emv.emv_removeAllApplicationData();
        }

        /// <summary>
        /// response is a jagged byte[][] that the part hands back through ref.
        /// </summary>
        public RETURN_CODE emv_retrieveAIDList(ref byte[][] response)
        {
            return Augusta_emv.IDTech_emv.emv_retrieveAIDList(ref response);
        }

        /// <summary>
        /// tags goes out as given. tlv is passed by ref, so the part can replace the caller's
        /// IDTTransactionData rather than fill it.
        /// </summary>
        public RETURN_CODE emv_retrieveTransactionResult(byte[] tags, ref IDTTransactionData tlv)
        {
            return Augusta_emv.IDTech_emv.emv_retrieveTransactionResult(tags, ref tlv);
        }

        public RETURN_CODE emv_setApplicationData(byte[] name, byte[] tlv)
        {
            return Augusta_emv.IDTech_emv.emv_setApplicationData(name, tlv);
        }

        public RETURN_CODE emv_setTerminalID(string terminalID)
        {
            return Augusta_emv.IDTech_emv.emv_setTerminalID(terminalID);
        }

        public RETURN_CODE emv_getTerminalMajorConfiguration(ref int configuration)
        {
            return Augusta_emv.IDTech_emv.emv_getTerminalMajorConfiguration(ref configuration);
        }

        /// <summary>
        /// configuration is an int forwarded unchanged; emv_getTerminalMajorConfiguration returns
        /// it the same way, by ref.
        /// </summary>
        public RETURN_CODE emv_setTerminalMajorConfiguration(int configuration)
        {
            return Augusta_emv.IDTech_emv.emv_setTerminalMajorConfiguration(configuration);
        }

        public RETURN_CODE emv_setException(byte[] exception)
        {
            return Augusta_emv.IDTech_emv.emv_setException(exception);
        }

        public RETURN_CODE emv_removeException(byte[] exception)
        {
            return Augusta_emv.IDTech_emv.emv_removeException(exception);
        }

        public RETURN_CODE emv_removeAllExceptions()
        {
            return Augusta_emv.IDTech_emv.emv_removeAllExceptions();
        }

        public RETURN_CODE emv_retrieveExceptionList(ref byte[] list)
        {
            return Augusta_emv.IDTech_emv.emv_retrieveExceptionList(ref list);
        }

        /// <summary>
        /// remaining comes back by ref together with the record.
        /// </summary>
        public RETURN_CODE emv_getTransactionLogRecord(ref byte[] record, ref int remaining)
        {
            return Augusta_emv.IDTech_emv.emv_getTransactionLogRecord(ref record, ref remaining);
        }

        public RETURN_CODE emv_getCRLStatus(ref byte[] status)
        {
            return Augusta_emv.IDTech_emv.emv_getCRLStatus(ref status);
        }

        public RETURN_CODE emv_getTransactionLogStatus(ref byte[] status)
        {
            return Augusta_emv.IDTech_emv.emv_getTransactionLogStatus(ref status);
        }

        public RETURN_CODE emv_getExemptionLogStatus(ref byte[] status)
        {
            return Augusta_emv.IDTech_emv.emv_getExemptionLogStatus(ref status);
        }

        public RETURN_CODE emv_clearTransactionLog()
        {
            return Augusta_emv.IDTech_emv.emv_clearTransactionLog();
        }

        public RETURN_CODE emv_setTerminalData(byte[] tlv)
        {
            return Augusta_emv.IDTech_emv.emv_setTerminalData(tlv);
        }

        public RETURN_CODE emv_setCAPK(byte[] key)
        {
            return Augusta_emv.IDTech_emv.emv_setCAPK(key);
        }

        public RETURN_CODE emv_setCRL(byte[] list)
        {
            return Augusta_emv.IDTech_emv.emv_setCRL(list);
        }

        public RETURN_CODE emv_retrieveApplicationData(byte[] AID, ref byte[] tlv)
        {
            return Augusta_emv.IDTech_emv.emv_retrieveApplicationData(AID, ref tlv);
        }

        public RETURN_CODE emv_retrieveCAPK(byte[] capk, ref byte[] key)
        {
            return Augusta_emv.IDTech_emv.emv_retrieveCAPK(capk, ref key);
        }

        public RETURN_CODE emv_retrieveCAPKList(ref byte[] keys)
        {
            return Augusta_emv.IDTech_emv.emv_retrieveCAPKList(ref keys);
        }

        public RETURN_CODE emv_retrieveCRLList(ref byte[] list)
        {
            return Augusta_emv.IDTech_emv.emv_retrieveCRLList(ref list);
        }

        public RETURN_CODE emv_retrieveTerminalData(ref byte[] tlv)
        {
            return Augusta_emv.IDTech_emv.emv_retrieveTerminalData(ref tlv);
        }

        /// <summary>
        /// result and pinblock are forwarded as given; pinblock may be null.
        /// </summary>
        public RETURN_CODE emv_continueTransactionForCV(int result, byte[] pinblock)
        {
            return Augusta_emv.IDTech_emv.emv_continueTransactionForCV(result, pinblock);
        }

        /// <summary>
        /// amount and amtOther are doubles passed as given, with exponent beside them; isFastEMV
        /// defaults to false.
        /// </summary>
        public RETURN_CODE emv_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline, bool isFastEMV = false)
        {
            return Augusta_emv.IDTech_emv.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline, isFastEMV);
        }

        /// <summary>
        /// Same trailing arguments as emv_startTransaction, without the amount fields and type.
        /// </summary>
        public RETURN_CODE emv_activateTransaction(int timeout, byte[] tags, bool forceOnline, bool isFastEMV = false)
        {
            return Augusta_emv.IDTech_emv.emv_activateTransaction(timeout, tags, forceOnline, isFastEMV);
        }

        /// <summary>
        /// type and selection go through unchanged to the matching method of the part.
        /// </summary>
        public RETURN_CODE emv_callbackResponseLCD(EMV_LCD_DISPLAY_MODE type, byte selection)
        {
            return Augusta_emv.IDTech_emv.emv_callbackResponseLCD(type, selection);
        }

        /// <summary>
        /// The KSN and PIN arrays are passed as references; this layer neither copies nor clears
        /// them.
        /// </summary>
        public RETURN_CODE emv_callbackResponsePIN(EMV_PIN_MODE type, byte[] KSN, byte[] PIN)
        {
            return Augusta_emv.IDTech_emv.emv_callbackResponsePIN(type, KSN, PIN);
        }

        public RETURN_CODE emv_callbackResponseMSR(byte[] MSR)
        {
            return Augusta_emv.IDTech_emv.emv_callbackResponseMSR(MSR);
        }

        public RETURN_CODE emv_authenticateTransaction(byte[] updatedTLV)
        {
            return Augusta_emv.IDTech_emv.emv_authenticateTransaction(updatedTLV);
        }

        public RETURN_CODE emv_cancelTransaction()
        {
            return Augusta_emv.IDTech_emv.emv_cancelTransaction();
        }

        /// <summary>
        /// The four byte arrays share one type, so a call that passes them in the wrong order still
        /// compiles; keep authCode, iad, tlvScripts, tlv.
        /// </summary>
        public RETURN_CODE emv_completeTransaction(bool commError, byte[] authCode, byte[] iad, byte[] tlvScripts, byte[] tlv)
        {
            return Augusta_emv.IDTech_emv.emv_completeTransaction(commError, authCode, iad, tlvScripts, tlv);
        }

        /// <summary>
        /// Every icc_ call goes to Augusta_icc for either reader type. interfaces defaults to 0,
        /// and ATR comes back by ref.
        /// </summary>
        public IDTechSDK.RETURN_CODE icc_powerOnICC(ref byte[] ATR, byte interfaces = 0)
        {
            return Augusta_icc.IDTech_icc.icc_powerOnICC(ref ATR, interfaces);
        }

        public IDTechSDK.RETURN_CODE icc_getReadingCharacteristics(ref string mode)
        {
            return Augusta_icc.IDTech_icc.icc_getReadingCharacteristics(ref mode);
        }

        /// <summary>
        /// mode is an int here, but icc_getReadingCharacteristics returns it as a string.
        /// </summary>
        public IDTechSDK.RETURN_CODE icc_setReadingCharacteristics(int mode)
        {
            return Augusta_icc.IDTech_icc.icc_setReadingCharacteristics(mode);
        }

        public IDTechSDK.RETURN_CODE icc_powerOffICC()
        {
            return Augusta_icc.IDTech_icc.icc_powerOffICC();
        }

        /// <summary>
        /// Two ref arrays, status first and atr second.
        /// </summary>
        public IDTechSDK.RETURN_CODE icc_getICCStatus(ref byte[] status, ref byte[] atr)
        {
            return Augusta_icc.IDTech_icc.icc_getICCStatus(ref status, ref atr);
        }

        public IDTechSDK.RETURN_CODE icc_getICCReaderStatus(ref byte status)
        {
            return Augusta_icc.IDTech_icc.icc_getICCReaderStatus(ref status);
        }

        /// <summary>
        /// The command APDU is given as a String rather than bytes; the reply comes back in reData.
        /// </summary>
        public IDTechSDK.RETURN_CODE icc_exchangeAPDU(String c_APDU, ref byte[] reData)
        {
            return Augusta_icc.IDTech_icc.icc_exchangeAPDU(c_APDU, ref reData);
        }

        /// <summary>
        /// Same shape as icc_exchangeAPDU, with the text passed on unchanged.
        /// </summary>
        public IDTechSDK.RETURN_CODE icc_exchangeEncryptedAPDU(String c_APDU, ref byte[] reData)
        {
            return Augusta_icc.IDTech_icc.icc_exchangeEncryptedAPDU(c_APDU, ref reData);
        }

        public IDTechSDK.RETURN_CODE icc_getAPDU_KSN(ref byte[] ksn)
        {
            return Augusta_icc.IDTech_icc.icc_getAPDU_KSN(ref ksn);
        }

        public IDTechSDK.RETURN_CODE icc_getExpiryDateOption(ref byte[] reData)
        {
            return Augusta_icc.IDTech_icc.icc_getExpiryDateOption(ref reData);
        }

        /// <summary>
        /// The setter takes a byte, and icc_getKeyTypeForICCDUKPT returns the same kind of byte by
        /// ref.
        /// </summary>
        public IDTechSDK.RETURN_CODE icc_setKeyTypeForICCDUKPT(byte encryption)
        {
            return Augusta_icc.IDTech_icc.icc_setKeyTypeForICCDUKPT(encryption);
        }

        public IDTechSDK.RETURN_CODE icc_getKeyTypeForICCDUKPT(ref byte type)
        {
            return Augusta_icc.IDTech_icc.icc_getKeyTypeForICCDUKPT(ref type);
        }

        public IDTechSDK.RETURN_CODE icc_getKeyFormatForICCDUKPT(ref byte format)
        {
            return Augusta_icc.IDTech_icc.icc_getKeyFormatForICCDUKPT(ref format);
        }

        public IDTechSDK.RETURN_CODE icc_setKeyFormatForICCDUKPT(byte encryption)
        {
            return Augusta_icc.IDTech_icc.icc_setKeyFormatForICCDUKPT(encryption);
        }

        /// <summary>
        /// prePan and postPan keep their order; icc_getClearPANID returns them in the same order.
        /// </summary>
        public IDTechSDK.RETURN_CODE icc_setClearPANID(byte prePan, byte postPan)
        {
            return Augusta_icc.IDTech_icc.icc_setClearPANID(prePan, postPan);
        }

        public IDTechSDK.RETURN_CODE icc_getClearPANID(ref byte prePan, ref byte postPan)
        {
            return Augusta_icc.IDTech_icc.icc_getClearPANID(ref prePan, ref postPan);
        }

        public IDTechSDK.RETURN_CODE icc_setICCNotification(bool turnOn)
        {
            return Augusta_icc.IDTech_icc.icc_setICCNotification(turnOn);
        }

        /// <summary>
        /// withNotification is forwarded as given; icc_getFunctionStatus reports enabled and
        /// withNotification back by ref.
        /// </summary>
        public IDTechSDK.RETURN_CODE icc_enable(bool withNotification)
        {
            return Augusta_icc.IDTech_icc.icc_enable(withNotification);
        }

        public IDTechSDK.RETURN_CODE icc_disable()
        {
            return Augusta_icc.IDTech_icc.icc_disable();
        }

        public IDTechSDK.RETURN_CODE icc_getFunctionStatus(ref bool enabled, ref bool withNotification)
        {
            return Augusta_icc.IDTech_icc.icc_getFunctionStatus(ref enabled, ref withNotification);
        }

        /// <summary>
        /// From here the device_ forwarders go to Augusta_KB_device whatever the reader type;
        /// callback and ip default to null and "" and pass through unchanged.
        /// </summary>
        public RETURN_CODE device_updateFirmwareType(string path, FIRMWARE_TYPE type, FirmwareUpdateCallback callback = null, string ip = "")
        {
            return Augusta_KB_device.IDTech_device.device_updateFirmwareType(path, type, callback, ip);
        }

        public RETURN_CODE device_cardNotification(bool enable, byte option, bool captureMSR)
        {
            return Augusta_KB_device.IDTech_device.device_cardNotification(enable, option, captureMSR);
        }

        /// <summary>
        /// info must be a variable declared as exactly SpectrumInfoExt, the type this ref parameter
        /// requires.
        /// </summary>
        public RETURN_CODE device_getVersions(ref SpectrumInfoExt info)
        {
            return Augusta_KB_device.IDTech_device.device_getVersions(ref info);
        }

        /// <summary>
        /// version is passed by ref, and ip is forwarded as given.
        /// </summary>
        public RETURN_CODE device_getFirmwareVersion(ref String version, string ip = "")
        {
            return Augusta_KB_device.IDTech_device.device_getFirmwareVersion(ref version, ip);
        }

        public RETURN_CODE device_getBootloaderVersion(ref String version, string ip = "")
        {
            return Augusta_KB_device.IDTech_device.device_getBootloaderVersion(ref version, ip);
        }

        /// <summary>
        /// min, max and timeout are Int32, the same type as int; last12 is a string passed on as
        /// given.
        /// </summary>
        public RETURN_CODE device_capturePINFromLast12(Int32 min, Int32 max, Int32 timeout, String last12)
        {
            return Augusta_KB_device.IDTech_device.device_capturePINFromLast12(min, max, timeout, last12);
        }

        /// <summary>
        /// time is a DateTime struct passed by ref, so the part writes straight into the caller's
        /// variable.
        /// </summary>
        public RETURN_CODE device_getDeviceTime(ref DateTime time, string ip = "")
        {
            return Augusta_KB_device.IDTech_device.device_getDeviceTime(ref time, ip);
        }

        /// <summary>
        /// command and timeout go out, and response comes back by ref.
        /// </summary>
        public RETURN_CODE device_sendPAE(String command, ref String response, Int32 timeout, string ip = "")
        {
            return Augusta_KB_device.IDTech_device.device_sendPAE(command, ref response, timeout, ip);
        }

        public RETURN_CODE device_getRT1050FirmwareVersion(ref String version, string ip = "")
        {
            return Augusta_KB_device.IDTech_device.device_getRT1050FirmwareVersion(ref version, ip);
        }

        /// <summary>
        /// The msr_ forwarders again call isKB() on each call. The three callbacks default to null
        /// and pass through in the order cb, tcb, decb.
        /// </summary>
        public RETURN_CODE msr_startMSRSwipe(int timeout, string ip = "", SwipeCallback cb = null, TimeoutCallback tcb = null, FailureCallback decb = null)
        {
            return isKB() ? Augusta_KB_msr.IDTech_msr.msr_startMSRSwipe(timeout, ip, cb, tcb, decb) : Augusta_msr.IDTech_msr.msr_startMSRSwipe(timeout, ip, cb, tcb, decb);
        }

        /// <summary>
        /// If omitted, withNotification defaults to false.
        /// </summary>
        public RETURN_CODE msr_captureMode(bool isBufferMode, bool withNotification = false)
        {
            return isKB() ? Augusta_KB_msr.IDTech_msr.msr_captureMode(isBufferMode, withNotification) : Augusta_msr.IDTech_msr.msr_captureMode(isBufferMode, withNotification);
        }

        public RETURN_CODE msr_disable()
        {
            return isKB() ? Augusta_KB_msr.IDTech_msr.msr_disable() : Augusta_msr.IDTech_msr.msr_disable();
        }

        /// <summary>
        /// Three ref flags, in the order enable, isBufferMode, withNotification.
        /// </summary>
        public RETURN_CODE msr_getFunctionStatus(ref bool enable, ref bool isBufferMode, ref bool withNotification)
        {
            return isKB() ? Augusta_KB_msr.IDTech_msr.msr_getFunctionStatus(ref enable, ref isBufferMode, ref withNotification) : Augusta_msr.IDTech_msr.msr_getFunctionStatus(ref enable, ref isBufferMode, ref withNotification);
        }

        public RETURN_CODE msr_flushTrackData()
        {
            return isKB() ? Augusta_KB_msr.IDTech_msr.msr_flushTrackData() : Augusta_msr.IDTech_msr.msr_flushTrackData();
        }

        /// <summary>
        /// The flag goes as given to whichever part isKB() picks.
        /// </summary>
        public RETURN_CODE msr_switchUSBInterfaceMode(bool bIsUSBKeyboardMode)
        {
            return isKB() ? Augusta_KB_msr.IDTech_msr.msr_switchUSBInterfaceMode(bIsUSBKeyboardMode) : Augusta_msr.IDTech_msr.msr_switchUSBInterfaceMode(bIsUSBKeyboardMode);
        }

        public RETURN_CODE msr_cancelMSRSwipe(string ip = "")
        {
            return isKB() ? Augusta_KB_msr.IDTech_msr.msr_cancelMSRSwipe(ip) : Augusta_msr.IDTech_msr.msr_cancelMSRSwipe(ip);
        }

        /// <summary>
        /// val is an int; msr_getMSRTrack returns it by ref.
        /// </summary>
        public RETURN_CODE msr_setMSRTrack(int val, string ip = "")
        {
            return isKB() ? Augusta_KB_msr.IDTech_msr.msr_setMSRTrack(val, ip) : Augusta_msr.IDTech_msr.msr_setMSRTrack(val, ip);
        }

        public RETURN_CODE msr_getMSRTrack(ref int val, string ip = "")
        {
            return isKB() ? Augusta_KB_msr.IDTech_msr.msr_getMSRTrack(ref val, ip) : Augusta_msr.IDTech_msr.msr_getMSRTrack(ref val, ip);
        }

        public RETURN_CODE msr_RetrieveWhiteList(ref byte[] value)
        {
            return isKB() ? Augusta_KB_msr.IDTech_msr.msr_RetrieveWhiteList(ref value) : Augusta_msr.IDTech_msr.msr_RetrieveWhiteList(ref value);
        }

        /// <summary>
        /// Both arrays are passed as given, val first and MAC second.
        /// </summary>
        public RETURN_CODE msr_setWhiteList(byte[] val, byte[] MAC)
        {
            return isKB() ? Augusta_KB_msr.IDTech_msr.msr_setWhiteList(val, MAC) : Augusta_msr.IDTech_msr.msr_setWhiteList(val, MAC);
        }

        /// <summary>
        /// msr_getSetting returns one byte and msr_getSettings a byte array for the same setting
        /// selector.
        /// </summary>
        public RETURN_CODE msr_getSetting(byte setting, ref byte value)
        {
            return isKB() ? Augusta_KB_msr.IDTech_msr.msr_getSetting(setting, ref value) : Augusta_msr.IDTech_msr.msr_getSetting(setting, ref value);
        }

        public RETURN_CODE msr_getSettings(byte setting, ref byte[] value)
        {
            return isKB() ? Augusta_KB_msr.IDTech_msr.msr_getSettings(setting, ref value) : Augusta_msr.IDTech_msr.msr_getSettings(setting, ref value);
        }

        public RETURN_CODE msr_getClearPANID(ref byte value)
        {
            return isKB() ? Augusta_KB_msr.IDTech_msr.msr_getClearPANID(ref value) : Augusta_msr.IDTech_msr.msr_getClearPANID(ref value);
        }

        public RETURN_CODE msr_getExpirationMask(ref byte value)
        {
            return isKB() ? Augusta_KB_msr.IDTech_msr.msr_getExpirationMask(ref value) : Augusta_msr.IDTech_msr.msr_getExpirationMask(ref value);
        }

        public RETURN_CODE msr_getSwipeEncryption(ref byte encryption)
        {
            return isKB() ? Augusta_KB_msr.IDTech_msr.msr_getSwipeEncryption(ref encryption) : Augusta_msr.IDTech_msr.msr_getSwipeEncryption(ref encryption);
        }

        public RETURN_CODE msr_getSwipeForcedEncryptionOption(ref byte option)
        {
            return isKB() ? Augusta_KB_msr.IDTech_msr.msr_getSwipeForcedEncryptionOption(ref option) : Augusta_msr.IDTech_msr.msr_getSwipeForcedEncryptionOption(ref option);
        }

        public RETURN_CODE msr_getSwipeMaskOption(ref byte option)
        {
            return isKB() ? Augusta_KB_msr.IDTech_msr.msr_getSwipeMaskOption(ref option) : Augusta_msr.IDTech_msr.msr_getSwipeMaskOption(ref option);
        }

        /// <summary>
        /// Overload for a single byte value. A byte[] argument picks the overload below, and so
        /// does a null literal, because null cannot convert to byte.
        /// </summary>
        public RETURN_CODE msr_setSetting(byte setting, byte val)
        {
            return isKB() ? Augusta_KB_msr.IDTech_msr.msr_setSetting(setting, val) : Augusta_msr.IDTech_msr.msr_setSetting(setting, val);
        }

        public RETURN_CODE msr_setSetting(byte setting, byte[] val)
        {
            return isKB() ? Augusta_KB_msr.IDTech_msr.msr_setSetting(setting, val) : Augusta_msr.IDTech_msr.msr_setSetting(setting, val);
        }

        public RETURN_CODE msr_setClearPANID(byte val)
        {
            return isKB() ? Augusta_KB_msr.IDTech_msr.msr_setClearPANID(val) : Augusta_msr.IDTech_msr.msr_setClearPANID(val);
        }

        public RETURN_CODE msr_setExpirationMask(bool mask)
        {
            return isKB() ? Augusta_KB_msr.IDTech_msr.msr_setExpirationMask(mask) : Augusta_msr.IDTech_msr.msr_setExpirationMask(mask);
        }

        public RETURN_CODE msr_setSwipeEncryption(byte encryption)
        {
            return isKB() ? Augusta_KB_msr.IDTech_msr.msr_setSwipeEncryption(encryption) : Augusta_msr.IDTech_msr.msr_setSwipeEncryption(encryption);
        }

        /// <summary>
        /// Four flags in fixed order, with track3card0 last; all are bool, so a misordered call
        /// still compiles.
        /// </summary>
        public RETURN_CODE msr_setSwipeForcedEncryptionOption(bool track1, bool track2, bool track3, bool track3card0)
        {
            return isKB() ? Augusta_KB_msr.IDTech_msr.msr_setSwipeForcedEncryptionOption(track1, track2, track3, track3card0) : Augusta_msr.IDTech_msr.msr_setSwipeForcedEncryptionOption(track1, track2, track3, track3card0);
        }

        public RETURN_CODE msr_setSwipeMaskOption(bool track1, bool track2, bool track3)
        {
            return isKB() ? Augusta_KB_msr.IDTech_msr.msr_setSwipeMaskOption(track1, track2, track3) : Augusta_msr.IDTech_msr.msr_setSwipeMaskOption(track1, track2, track3);
        }

        /// <summary>
        /// card is passed by ref, so the part can replace the caller's IDTTransactionData rather
        /// than fill it.
        /// </summary>
        public RETURN_CODE msr_getMSRData(ref IDTTransactionData card)
        {
            return isKB() ? Augusta_KB_msr.IDTech_msr.msr_getMSRData(ref card) : Augusta_msr.IDTech_msr.msr_getMSRData(ref card);
        }

        public RETURN_CODE msr_clearMSRData()
        {
            return isKB() ? Augusta_KB_msr.IDTech_msr.msr_clearMSRData() : Augusta_msr.IDTech_msr.msr_clearMSRData();
        }

        /// <summary>
        /// Every pin_ call goes to Augusta_pin for either reader type, with each argument passed
        /// through in the same order.
        /// </summary>
        public RETURN_CODE pin_getPIN(int mode, int PANSource, string iccPAN, int startTimeout, int entryTimeout, string language)
        {
            return Augusta_pin.IDTech_pin.pin_getPIN(mode, PANSource, iccPAN, startTimeout, entryTimeout, language);
        }

        /// <summary>
        /// currencySymbolObj is typed Object, so any value compiles here; what it accepts is up to
        /// the part.
        /// </summary>
        public RETURN_CODE pin_promptCreditDebit(Object currencySymbolObj, string displayAmount, int timeout)
        {
            return Augusta_pin.IDTech_pin.pin_promptCreditDebit(currencySymbolObj, displayAmount, timeout);
        }

        public RETURN_CODE pin_getEncryptedOnlinePIN(int keyType, int timeout)
        {
            return Augusta_pin.IDTech_pin.pin_getEncryptedOnlinePIN(keyType, timeout);
        }

        public RETURN_CODE pin_getEncryptedPIN(int keyType, string PAN, string message, int timeout)
        {
            return Augusta_pin.IDTech_pin.pin_getEncryptedPIN(keyType, PAN, message, timeout);
        }

        public RETURN_CODE pin_getPAN(bool getCSC, int timeout)
        {
            return Augusta_pin.IDTech_pin.pin_getPAN(getCSC, timeout);
        }

        public RETURN_CODE pin_promptForKeyInput(int messageID, int languageID, bool maskInput, int minLen, int maxLen)
        {
            return Augusta_pin.IDTech_pin.pin_promptForKeyInput(messageID, languageID, maskInput, minLen, maxLen);
        }

        /// <summary>
        /// timeout is Int16, so its largest value is 32767. Two callbacks share the SwipeCallback
        /// type, inputCallback before swipeCallback, and swapping them compiles without warning.
        /// </summary>
        public RETURN_CODE pin_promptForInput(int messageID, Int16 timeout, string ip = "", SwipeCallback inputCallback = null, SwipeCallback swipeCallback = null, FailureCallback failureCallback = null, TimeoutCallback timeoutCallback = null, CancelPromptCallback cancelPromptCallback = null)
        {
            return Augusta_pin.IDTech_pin.pin_promptForInput(messageID, timeout, ip, inputCallback, swipeCallback, failureCallback, timeoutCallback, cancelPromptCallback);
        }

        /// <summary>
        /// The same two SwipeCallback parameters come in the same order, after signature and ip.
        /// </summary>
        public RETURN_CODE pin_promptForNumericKeyWithSwipe(Int16 timeout, byte function, int minLen, int maxLen, string line1, string line2, byte[] signature, string ip = "", SwipeCallback inputCallback = null, SwipeCallback swipeCallback = null, FailureCallback failureCallback = null, TimeoutCallback timeoutCallback = null, CancelPromptCallback cancelPromptCallback = null)
        {
            return Augusta_pin.IDTech_pin.pin_promptForNumericKeyWithSwipe(timeout, function, minLen, maxLen, line1, line2, signature, ip, inputCallback, swipeCallback, failureCallback, timeoutCallback, cancelPromptCallback);
        }

        /// <summary>
        /// timeout is an int here, unlike the Int16 timeouts of the two prompts above.
        /// </summary>
        public RETURN_CODE pin_promptForNumericKey(int timeout, bool maskInput, int minLen, int maxLen, string message, byte[] signature, string ip = "", SwipeCallback inputCallback = null, FailureCallback failureCallback = null, TimeoutCallback timeoutCallback = null, CancelPromptCallback cancelPromptCallback = null)
        {
            return Augusta_pin.IDTech_pin.pin_promptForNumericKey(timeout, maskInput, minLen, maxLen, message, signature, ip, inputCallback, failureCallback, timeoutCallback, cancelPromptCallback);
        }

        public RETURN_CODE pin_promptForAmount(int timeout, int minLen, int maxLen, string message, byte[] signature, string ip = "", SwipeCallback inputCallback = null, FailureCallback failureCallback = null, TimeoutCallback timeoutCallback = null, CancelPromptCallback cancelPromptCallback = null)
        {
            return Augusta_pin.IDTech_pin.pin_promptForAmount(timeout, minLen, maxLen, message, signature, ip, inputCallback, failureCallback, timeoutCallback, cancelPromptCallback);
        }

        public RETURN_CODE pin_passThoughMode(bool enable)
        {
            return Augusta_pin.IDTech_pin.pin_passThoughMode(enable);
        }

        public RETURN_CODE pin_cancelPINEntry(string ip = "")
        {
            return Augusta_pin.IDTech_pin.pin_cancelPINEntry(ip);
        }

        public RETURN_CODE pin_sendBeep(int frequency, int duration, string ip = "")
        {
            return Augusta_pin.IDTech_pin.pin_sendBeep(frequency, duration, ip);
        }

        /// <summary>
        /// timeout is UInt16, from 0 to 65535, so a negative int will not convert without a cast;
        /// the seven flags keep their order.
        /// </summary>
        public RETURN_CODE pin_getPanEntry(bool csc, bool expDate, bool ADR, bool ZIP, bool mod10CK, UInt16 timeout, bool encPANOnly, string ip = "", SwipeCallback cb = null, TimeoutCallback tcb = null, CancelPromptCallback cbc = null)
        {
            return Augusta_pin.IDTech_pin.pin_getPanEntry(csc, expDate, ADR, ZIP, mod10CK, timeout, encPANOnly, ip, cb, tcb, cbc);
        }

        /// <summary>
        /// PAN is a string and type is an int; minPIN and maxPIN follow in that order.
        /// </summary>
        public RETURN_CODE pin_capturePin(int timeout, int type, string PAN, int minPIN, int maxPIN, string message, string ip = "", SwipeCallback inputCallback = null, FailureCallback failureCallback = null, TimeoutCallback timeoutCallback = null, CancelPromptCallback cancelPromptCallback = null)
        {
            return Augusta_pin.IDTech_pin.pin_capturePin(timeout, type, PAN, minPIN, maxPIN, message, ip, inputCallback, failureCallback, timeoutCallback, cancelPromptCallback);
        }

        public RETURN_CODE pin_getFunctionKey(int timeout, string ip = "", SwipeCallback inputCallback = null, FailureCallback failureCallback = null, TimeoutCallback timeoutCallback = null, CancelPromptCallback cancelPromptCallback = null)
        {
            return Augusta_pin.IDTech_pin.pin_getFunctionKey(timeout, ip, inputCallback, failureCallback, timeoutCallback, cancelPromptCallback);
        }

        /// <summary>
        /// showKeyValue passes through unchanged.
        /// </summary>
        public RETURN_CODE pin_setKeypressCapture(bool showKeyValue)
        {
            return Augusta_pin.IDTech_pin.pin_setKeypressCapture(showKeyValue);
        }

        public RETURN_CODE pin_getManualPanEntry(bool csc, bool ADR, bool ZIP)
        {
            return Augusta_pin.IDTech_pin.pin_getManualPanEntry(csc, ADR, ZIP);
        }

        /// <summary>
        /// messageID and languageID come first, then minLen and maxLen, all ints, so a misordered
        /// call still compiles.
        /// </summary>
        public RETURN_CODE pin_promptForAmountInput(int messageID, int languageID, int minLen, int maxLen)
        {
            return Augusta_pin.IDTech_pin.pin_promptForAmountInput(messageID, languageID, minLen, maxLen);
        }
    }
}
