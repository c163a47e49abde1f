/*
 * Simulator contract: reads a data object by type name and writes PLC output buffers.
 */
using Torrozo.Core.RT.PLC;
using Torrozo.Triton160.RT.PLC;

namespace Torrozo.Triton160.RT.Simulator
{
    public interface ISimulatorManager
    {
        object Read(string type);

        bool Write(string type, PLC_OUTPUT_DATA buffer);
    }
}
