using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Torrozo.Common.Util;
using Torrozo.Core.Util;

namespace Torrozo.Core.RT.IOCore
{
    /// <summary>
    /// The IO names of the tool for the UI, which has no IO layer: read once from the IO
    /// definition file RT uses (Config/_ioDefineTriton160.xml beside the program; elements DI, DO,
    /// AI, AO with Index, BufferIndex and Name).
    /// </summary>
    public class IOManager : Singleton<IOManager>
    {
        private const string IoDefineFile = "_ioDefineTriton160.xml";

        private readonly XmlDocument _define = new XmlDocument();

        public IOManager()
        {
            _define.Load(PathManager.GetCfgDir() + IoDefineFile);
        }

        /// <summary>
        /// (io-define index, index in the PLC frame, IO name) of each IO of the type, in file order.
        /// </summary>
        public List<Tuple<int, int, string>> GetIONameList(IOType type)
        {
            return _define.SelectNodes("/IODefine/" + type).Cast<XmlElement>()
                .Select(e => Tuple.Create(int.Parse(e.GetAttribute("Index")), int.Parse(e.GetAttribute("BufferIndex")), e.GetAttribute("Name")))
                .ToList();
        }
    }
}
