/*
 * Converts between structs and byte arrays by marshaling through a temporary unmanaged buffer.
 * StructToBytes sizes the buffer with Marshal.SizeOf and copies the marshaled layout out; the
 * BytesToStruct overloads copy bytes in and read them back, either as a new object of the given
 * type or into an existing object.
 */
using System;
using System.Runtime.InteropServices;

namespace Torrozo.Core.RT.PLC
{
    public class Converter
    {
        public static byte[] StructToBytes(object obj)
        {
            int size = Marshal.SizeOf(obj);
            IntPtr buffer = Marshal.AllocHGlobal(size);

            Marshal.StructureToPtr(obj, buffer, false);
            byte[] ret = new byte[size];
            Marshal.Copy(buffer, ret, 0, size);
            Marshal.FreeHGlobal(buffer);

            return ret;
        }
        public static object BytesToStruct(byte[] buf, int len, Type type)
        {

            // len sets how many bytes are copied and must not exceed buf.Length, or Marshal.Copy
            // throws; the two-argument overloads simply pass buf.Length.
            IntPtr buffer = Marshal.AllocHGlobal(len);
            Marshal.Copy(buf, 0, buffer, len);
            object ret = Marshal.PtrToStructure(buffer, type);
            Marshal.FreeHGlobal(buffer);

            return ret;
        }
        public static void BytesToStruct(byte[] buf, int len, object rtn)
        {
            IntPtr buffer = Marshal.AllocHGlobal(len);
            Marshal.Copy(buf, 0, buffer, len);
            Marshal.PtrToStructure(buffer, rtn);
            Marshal.FreeHGlobal(buffer);

        }
        public static void BytesToStruct(byte[] buf, object rtn)
        {
            BytesToStruct(buf, buf.Length, rtn);
        }
        public static object BytesToStruct(byte[] buf, Type type)
        {
            return BytesToStruct(buf, buf.Length, type);
        }
    }
}
