/*
 * Gives each PLC block type its own fixed byte code value.
 */
namespace Torrozo.Core.RT.PLC
{
    public enum BlockType
    {
        CIO = 0x30,
        WR = 0x31,
        D = 0x82
    }
}
