using System.Collections.Generic;

namespace Torrozo.Core.RT.Simulator
{
    /// <summary>
    /// AI values the simulator holds fixed, by IO name.
    /// </summary>
    public class AiForce
    {
        public Dictionary<string, float> ForceValues { get; } = new Dictionary<string, float>();
    }
}
