/*
 * Static helpers that format network addresses held as integers, free Marshal.AllocHGlobal blocks
 * and copy bytes between raw pointers.
 */
using System;
using System.Runtime.InteropServices;
using System.Net;


namespace GxIAPINET
{
    internal class UtilsHelper
    {
        //由IPAddress的UInt32类型，获取IPV4字符串
        //参数列表：
        //ipAddress: IPAddress的UInt32类型
        //返回值: IPV4字符串
        public static String UInt32ToIPString(UInt32 ipAddress)
        {
            //小端
            byte[] ipArray = BitConverter.GetBytes(ipAddress);
            // BitConverter yields the machine's byte order. Reversing on a little-endian machine
            // puts the most significant byte first, so 0xC0A80001 becomes bytes C0 A8 00 01 and
            // prints as 192.168.0.1.
            Array.Reverse(ipArray);
            return new IPAddress(ipArray).ToString();
        }

        //由MacAddress的UInt64类型，获取Mac字符串
        //参数列表：
        //macAddress: MacAddress的UInt64类型
        //返回值: Mac字符串
        public static String UInt64ToMacString(UInt64 macAddress)
        {
            byte[] macArray = BitConverter.GetBytes(macAddress);
            Array.Reverse(macArray);
            // Of the 8 reversed bytes the first two are the high bytes, so starting at index 2
            // prints six hyphen-separated bytes; 0x0000112233445566 gives 11-22-33-44-55-66.
            return BitConverter.ToString(macArray, 2);
        }

        /// <summary>
        /// Binds the C runtime memcpy from msvcrt.dll, a Windows library.
        /// </summary>
        [DllImport("msvcrt.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MemcpyWindows(IntPtr dest, IntPtr src, int count);

        /// <summary>
        /// Frees a block from Marshal.AllocHGlobal and zeroes the pointer, so a second call does
        /// nothing.
        /// </summary>
        public static void FreeHGlobal(ref IntPtr pBuffer)
        {
            if (pBuffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pBuffer);
                pBuffer = IntPtr.Zero;
            }
        }

        public static unsafe void Memcpy(IntPtr source, long srcSize, IntPtr dest, long destSize)
        {
            // Copies srcSize bytes; Buffer.MemoryCopy throws ArgumentOutOfRangeException when
            // srcSize exceeds destSize, and the pointers are not checked for zero here.
            System.Buffer.MemoryCopy(source.ToPointer(), dest.ToPointer(), destSize, srcSize);
        }
    }
}
