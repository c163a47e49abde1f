/*
 * Fixed-layout buffers exchanged with the PLC. Sequential layout with Pack=1 puts the fields back
 * to back with no padding. Each struct marshals as 200 bytes followed by 200 four-byte floats,
 * 1000 bytes in all. Each array is marshalled as exactly 200 elements.
 */
using System.Runtime.InteropServices;

namespace Torrozo.Triton160.RT.PLC
{
    /// <summary>
    /// PLC读出的数据
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=1)]
    public struct PLC_INPUT_DATA
    {
        /// <summary>
        /// 模块架构，从左到右，根据模块顺序排列
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=200)]
        public byte[] DI;
        /// <summary>
        /// [0] : Chamber Pressure
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=200)]
        public float[] AI;
    }

    /// <summary>
    /// PLC输出给RT模块的数据
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=1)]
    public struct PLC_OUTPUT_DATA
    {
        /// <summary>
        /// 模块架构，从左到右，根据模块顺序排列
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=200)]
        public byte[] DO;
        /// <summary>
        /// With no padding, AO begins at byte offset 200 and takes 800 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=200)]
        public float[] AO;
    }
}
