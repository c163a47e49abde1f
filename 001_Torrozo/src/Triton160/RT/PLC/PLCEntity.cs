/*
 * Binds the generic PLC entity to the group FINS device, using the same CPLCBuffer data image.
 */
using Torrozo.Core.RT.PLC;

namespace Torrozo.Triton160.RT.PLC
{
    public class PLCEntity : PLCEntityT<GroupFinsDataDevice, CPLCBuffer, PLC_INPUT_DATA, PLC_OUTPUT_DATA>
    {
    }
}
