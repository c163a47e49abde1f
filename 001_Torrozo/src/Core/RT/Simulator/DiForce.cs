using System.Collections.Generic;

namespace Torrozo.Core.RT.Simulator
{
    /// <summary>
    /// DI values the simulator holds fixed, by IO name.
    /// </summary>
    public class DiForce
    {
        public Dictionary<string, bool> ForceValues { get; } = new Dictionary<string, bool>();
    }
}
