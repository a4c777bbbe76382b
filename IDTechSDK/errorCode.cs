/*
 * Turns a RETURN_CODE into text for display. A fixed table gives each listed code its sentence,
 * and getErrorString reads that table. Any value not listed falls back to the code's number in
 * hexadecimal. The table is built once, when the class is first used, and is only read afterwards,
 * so lookups share no changing state.
 */
using System.Collections.Generic;

namespace IDTechSDK
{
    public static class errorCode
    {
        /// <summary>
        /// Several codes share a text, such as the three unknown-error codes, so a text does not
        /// identify its code. Keys must be distinct because the initializer calls Add for each
        /// entry. A repeated key, including two enum names with the same underlying value, throws
        /// when the class is first initialized, and every later use of the class then fails.
        /// </summary>
        private static readonly Dictionary<RETURN_CODE, string> texts = new Dictionary<RETURN_CODE, string>
        {
            { RETURN_CODE.RETURN_CODE_DO_SUCCESS, "Success" },
            { RETURN_CODE.RETURN_CODE_DO_FAIL, "The operation failed" },
            { RETURN_CODE.RETURN_CODE_DO_ERROR, "The operation ended with an error" },
            { RETURN_CODE.RETURN_CODE_DO_IN_PROGRESS, "The operation is in progress" },
            { RETURN_CODE.RETURN_CODE_DO_PROGRESS, "Progress report" },
            { RETURN_CODE.RETURN_CODE_DO_PROMPTING, "Waiting for the device" },
            { RETURN_CODE.BAD_PARAMETER, "Bad parameter" },
            { RETURN_CODE.INVALID_PARAMETER, "Invalid parameter" },
            { RETURN_CODE.RETURN_CODE_INVALID_PARAMETER, "Invalid parameter" },
            { RETURN_CODE.RETURN_CODE_ARG, "Invalid argument" },
            { RETURN_CODE.RETURN_CODE_BAD_ARGUMENT, "Bad argument" },
            { RETURN_CODE.DLL_ARG_ERROR, "Invalid argument" },
            { RETURN_CODE.SDK_PARMS_INVALID, "Invalid parameters" },
            { RETURN_CODE.SDK_REQUEST_INVALID, "Invalid request" },
            { RETURN_CODE.BAD_DATA, "Bad data" },
            { RETURN_CODE.SDKERR_DATA_CORRUPTED, "The data is corrupted" },
            { RETURN_CODE.DATA_SND_OR_RECV_NULL, "No data was sent or received" },
            { RETURN_CODE.DEV_NULL, "No device" },
            { RETURN_CODE.FT_INVALID_BUFFER_SIZE, "Invalid buffer size" },
            { RETURN_CODE.RETURN_CODE_ALLOC_ERROR, "Memory allocation failed" },
            { RETURN_CODE.RETURN_CODE_NO_DEVICE_CONNECT, "No device is connected" },
            { RETURN_CODE.DLL_OPEN_DEVICE_UNSUCCESSFUL, "The device could not be opened" },
            { RETURN_CODE.FT_DEVICE_NOT_AVAILABLE, "The device is not available" },
            { RETURN_CODE.RT_DEVICE_NOT_INITIALIZED_ERROR, "The device is not initialized" },
            { RETURN_CODE.DEVICE_NOT_RESPONDING, "The device is not responding" },
            { RETURN_CODE.RETURN_CODE_DEVICE_NOTSTARTED_TRANSACTION, "No transaction was started" },
            { RETURN_CODE.RETURN_CODE_DEVICE_STATUS_FAIL, "The device reported a failure" },
            { RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_INVALID, "Invalid response from the device" },
            { RETURN_CODE.RETURN_CODE_INVALID_RESPONSE, "Invalid response" },
            { RETURN_CODE.RETURN_CODE_RESP_INCORRECT, "Incorrect response" },
            { RETURN_CODE.RETURN_CODE_ANSWER_ERROR, "The device answered with an error" },
            { RETURN_CODE.RETURN_CODE_PARSE_ERROR, "The data could not be parsed" },
            { RETURN_CODE.FT_RETURN_STRING_NOT_COMPATIBLE, "The response is not compatible" },
            { RETURN_CODE.RESPONDING_GENERAL_ERROR, "General error in the response" },
            { RETURN_CODE.IDG_RETURN_CODE_ERROR, "The device returned an error code" },
            { RETURN_CODE.RETURN_CODE_END_OF_STREAM, "End of data" },
            { RETURN_CODE.RETURN_CODE_NOT_SUPPORT, "Not supported" },
            { RETURN_CODE.RETURN_CODE_NOT_SUPPORTED, "Not supported" },
            { RETURN_CODE.RETURN_CODE_UNSUPPORTED, "Not supported by this device" },
            { RETURN_CODE.SDK_OPER_NA, "The operation is not available" },
            { RETURN_CODE.SDK_OPER_FAILED, "The operation failed" },
            { RETURN_CODE.MSR_NO_CONFIGURATION_ERR, "The stripe reader is not configured" },
            { RETURN_CODE.RETURN_CODE_MSR_TIMEOUT, "Swipe timed out" },
            { RETURN_CODE.THREAD_ERROR, "Thread error" },
            { RETURN_CODE.RT_FT_UNKNOWN_ERROR, "Unknown error" },
            { RETURN_CODE.UNKNOWN_ERROR, "Unknown error" },
            { RETURN_CODE.SDK_UNKNOWN, "Unknown error" },
        };

        /// <summary>A readable text for a code; a code the reader itself returned gives its two bytes.</summary>
        public static string getErrorString(RETURN_CODE code)
        {
            string text;
            // TryGetValue lets a code missing from the table take the fallback path instead of
            // throwing KeyNotFoundException.
            if (texts.TryGetValue(code, out text))
                return text;
            // X4 gives uppercase hex padded to at least four digits, so a code of 42 gives "Device
            // error 0x002A". Larger values keep all their digits, and a negative code shows the
            // eight digits of its two's-complement form.
            return "Device error 0x" + ((int)code).ToString("X4");
        }
    }
}
