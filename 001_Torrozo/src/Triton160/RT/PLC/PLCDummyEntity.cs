/*
 * Binds the generic PLC entity to the simulator FINS device, using CPLCBuffer as its data image.
 */
using Torrozo.Core.RT.PLC;
using Torrozo.Triton160.RT.Simulator;

namespace Torrozo.Triton160.RT.PLC
{
    public class PLCDummyEntity : PLCEntityT<SimulatorFinsDataDevice, CPLCBuffer, PLC_INPUT_DATA, PLC_OUTPUT_DATA>
    {
    }
}
