using System;
using System.Collections.Generic;

namespace Torrozo.Core.RT.IOCore
{
    /// <summary>
    /// One IO group ("local"): its IO names and its input and output images, indexed like the
    /// PLC frame. The PLC entity fills DI/AI from the frame and sends DO/AO to it.
    /// </summary>
    public class IOGroup
    {
        /// <summary>
        /// Per type: (io-define index, index in the PLC frame, IO name).
        /// </summary>
        internal readonly Dictionary<IOType, List<Tuple<int, int, string>>> Names;

        public bool[] DI { get; private set; }

        public bool[] DO { get; private set; }

        public float[] AI { get; private set; }

        public float[] AO { get; private set; }

        internal IOGroup(Dictionary<IOType, List<Tuple<int, int, string>>> names)
        {
            Names = names;
            DI = new bool[Size(IOType.DI)];
            DO = new bool[Size(IOType.DO)];
            AI = new float[Size(IOType.AI)];
            AO = new float[Size(IOType.AO)];
        }

        private int Size(IOType type)
        {
            int size = 0;
            foreach (var io in Names[type])
                size = Math.Max(size, io.Item2 + 1);
            return size;
        }
    }
}
