/*
 * Turns failed native calls and unmet preconditions into CGalaxyException, so the wrapper classes
 * can call a native function in one line and let errors propagate as exceptions.
 */
using System;

namespace GxIAPINET
{
    internal class ErrorHelper
    {
        public static void CheckGxErrorCode(int errorCode)
        {
            if (errorCode != (int)GX_STATUS_LIST.GX_STATUS_SUCCESS)
            {
                GX_STATUS_LIST emStatus = GX_STATUS_LIST.GX_STATUS_SUCCESS;
                uint nBufferSize = 512;
                byte[] byErrMsg = new byte[nBufferSize];
                // The status and message are fetched from GXGetLastError into a 512-byte buffer,
                // and the exception carries that status rather than the code passed in.
                GxIAPI.GXGetLastError(ref emStatus, ref byErrMsg[0], ref nBufferSize);
                errorCode = (int)emStatus;

                // The message is decoded with the system default code page, and the trailing zero
                // bytes left in the buffer are trimmed.
                String strErrorMsg = System.Text.Encoding.Default.GetString(
                                                       byErrMsg).TrimEnd('\0');

                throw (new CGalaxyException(errorCode, strErrorMsg));
            }
        }

        /// <summary>
        /// 检查调用DxImageProc函数返回值是否为0
        /// </summary>
        /// <param name="errorCode">DxImageProc函数返回值</param>
        /// <param name="funcName">DxImageProc函数名称</param>
        public static void CheckDxErrorCode(int errorCode, string funcName)
        {
            if (errorCode != (int)DX_STATUS.DX_OK)
            {
                // Image-processing failures are reported under the generic GX_STATUS_ERROR code,
                // and the raw return value is kept only in the message text.
                throw (new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_ERROR,
                    "Call interface function \"" + funcName 
                    + "\" error. ErrorCode: " + errorCode.ToString()));
            }
        }

        public static void CheckPointer(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
            {
                throw (new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_NULL_POINTER,
                    "NULL pointer dereferenced"));
            }
        }

        public static void CheckInit()
        {
            if (!CGXFactory.GetInstance().IsInit())
            {
                throw (new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_NOT_INIT_API,
                    "Not init API"));
            }
        }
    }
}
