/*
 * Lists the equipment's operating modes and overall status values, each starting at zero.
 */
using Torrozo.Core.RT.Event;
using Torrozo.Core.RT.Log;
using Torrozo.Triton160.RT.Device;

namespace Torrozo.Triton160.RT.Module
{
    public enum EnumEquipmentMode
    {
        Auto = 0,
        Manual,
    }

    public enum EnumEquipmentStatus
    {
        Uninit = 0,//未初始化
        Idle,//空闲
        Running,//运行
        Error//报警
    } 
}
