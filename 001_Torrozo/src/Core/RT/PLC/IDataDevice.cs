using System.Collections.Generic;

namespace Torrozo.Core.RT.PLC
{
    /// <summary>
    /// A connection to the PLC's data blocks; type names a block (the IO group, "local").
    /// Read returns the boxed input frame, or null on failure.
    /// </summary>
    public interface IDataDevice
    {
        bool IsOpened { get; }

        bool Open();

        void Close();

        object Read<T>(string type);

        bool Write<T>(string type, T buffer);

        List<string> GetTypes();

        bool IsOpen(string type);

        bool Open(string type);

        void Close(string type);
    }
}
