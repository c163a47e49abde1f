using System;
using System.IO;
using System.Xml;
using Torrozo.Common.Util;
using Torrozo.Core.RT.Log;

namespace Torrozo.Core.RT.Simulator
{
    /// <summary>
    /// Loads the simulator's fault cases from Config/SimulatorCase.xml, when it exists: each
    /// Case sets the ExceptionCase field of its Name to its Value.
    /// </summary>
    public class SimulatorCaseManager
    {
        public void Initialize()
        {
            string file = PathManager.GetCfgDir() + "SimulatorCase.xml";
            if (!File.Exists(file))
                return;
            try
            {
                var doc = new XmlDocument();
                doc.Load(file);
                foreach (XmlElement item in doc.DocumentElement.SelectNodes("Case"))
                {
                    typeof(ExceptionCase).GetField(item.GetAttribute("Name")).SetValue(null, bool.Parse(item.GetAttribute("Value")));
                }
            }
            catch (Exception ex)
            {
                LOG.Write(ex, "Simulator cases not loaded from " + file);
            }
        }
    }
}
