/*
 * Reads UI settings from a local and a default XML file in the config folder, with local values
 * over defaults. Initialize must run first; it loads whichever files exist into two documents.
 * Single values come from an element's value attribute, local before default, while the monitored
 * data list is taken whole from one file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Torrozo.Common.Util;
using Torrozo.Core.RT.Log;

namespace Torrozo.Triton160.UI.Config
{


    /// <summary>
    /// Reads the UI system configuration
    /// </summary>
    internal class SystemConfigManager : Torrozo.Core.Util.Singleton<SystemConfigManager>
    {
        /// <summary>
        /// Read the local and the default system configuration files
        /// </summary>
        public void Initialize()
        {
            // Any failure, including a malformed file, is logged and then rethrown to the caller.
            try
            {


                string localFile = PathManager.GetCfgDir() + "\\SystemConfig.xml";
                if (File.Exists(localFile))
                {
                    _domLocal.Load(localFile);
                }

                string defaultFile = PathManager.GetCfgDir() + "\\SystemConfig.default.xml";
                if (File.Exists(defaultFile))
                {
                    _domDefault.Load(defaultFile);
                }

                // Startup fails only when both files are missing, and the message names only the
                // local path.
                if (!File.Exists(defaultFile) && !File.Exists(localFile))
                    throw new ApplicationException(string.Format("did not find the system config file {0} " , localFile));

            }
            catch (Exception ex)
            {
                LOG.Write(ex);
                throw;
            }
        }


        public string GetUiLayoutXmlFile()
        {
            return GetValue("/SystemConfig/uiLayoutXmlFile");
        }

        public string GetTopviewLogoFile()
        {
            return GetValue("/SystemConfig/topViewLogoFile");
        }

        // Local config file takes higher priority than default config file
        private string GetValue(string path)
        {
            // get result from local config firstly
            XmlElement element = _domLocal.SelectSingleNode(path) as XmlElement;
            // Get from default config file secondly
            if (element == null) element = _domDefault.SelectSingleNode(path) as XmlElement;

            if (element == null) return null;

            // Returns null when neither file has the element, but an empty string when the element
            // has no value attribute.
            return element.GetAttribute("value");
        }

       
        /// <summary>
        /// Both documents start empty, so lookups made before Initialize, or against an absent
        /// file, find nothing rather than throw.
        /// </summary>
        private XmlDocument _domLocal = new XmlDocument();
        private XmlDocument _domDefault = new XmlDocument();

        public List<Tuple<string,string,string, bool>> GetMonitorDataList()
        {
            List<Tuple<string, string, string, bool>> dataList = new List<Tuple<string, string, string, bool>>();

            // The lists are not merged: a single local DataElement is enough to ignore every
            // default entry.
            XmlNodeList list = _domLocal.SelectNodes("/SystemConfig/DataElements/DataElement");
            if (list == null || list.Count == 0)
            {
                list = _domDefault.SelectNodes("/SystemConfig/DataElements/DataElement");
            }

            if (list != null)
            {
                foreach (XmlElement ele in list)
                {
                    // A missing or empty isPressureAxis gives false; any text other than true or
                    // false, in any case, makes bool.Parse throw.
                    dataList.Add(Tuple.Create(ele.GetAttribute("dbName"), 
                        ele.GetAttribute("displayName"), 
                        ele.GetAttribute("cn"),
                        !string.IsNullOrEmpty(ele.GetAttribute("isPressureAxis")) && bool.Parse(ele.GetAttribute("isPressureAxis"))));
                }
            }

            return dataList;
        }
    }
}
