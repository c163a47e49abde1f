/*
 * Stores leak check results in LeakCheckResult.xml in the config directory, held in memory as one
 * XmlDocument. Initialize must run first: it writes the template to the file if the file is
 * missing, or else loads the file. AddLeakCheck and Delete change the in-memory document and then
 * save the whole document to the file. Each result is a LeakCheck element under the root, with
 * every value kept as attribute text. GetHistoryLeakCheck converts that text back into typed
 * fields.
 */
using System;
using System.Collections.Generic;
using Torrozo.Triton160.Common;
using System.Xml;
using Torrozo.Core.Util;
using System.IO;
using Torrozo.Core.RT.Log;
using Torrozo.Common.Util;


namespace Torrozo.Triton160.RT.Module
{
    class LeakCheckResultManager : Singleton<LeakCheckResultManager>
    {
        /// <summary>
        /// The root element has no default namespace, which lets the unprefixed XPath paths below
        /// match it.
        /// </summary>
        private string _template = "<?xml version=\"1.0\" encoding=\"utf-16\"?> "
                                                + "<LeakCheckResult xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                                                + "</LeakCheckResult>";
        private XmlDocument _dom = new XmlDocument();
        private string _fileName = PathManager.GetCfgDir() + "\\LeakCheckResult.xml";

       
        public void Initialize()
        {
            try
            {
                if (!File.Exists(_fileName))
                {
                    _dom.LoadXml(_template);
                    _dom.Save(_fileName);
                }
                else
                {
                    _dom.Load(_fileName);
                }
            }
            catch (Exception ex)
            {
                LOG.Write(ex);
                // Unlike the other methods, Initialize rethrows after logging, so the caller sees
                // the load or create failure.
                throw;            
            }
        }

        public void AddLeakCheck(DateTime date, int leakCheckTime, int beginPressure, int endPressure, double leakRate, string status, string mode)
        {
            try
            {
                // A document node's NamespaceURI is empty, so the new element has no namespace and
                // the XPath queries can find it.
                XmlElement node = _dom.CreateNode(XmlNodeType.Element, "LeakCheck", _dom.NamespaceURI) as XmlElement;

                // A fresh Guid gives each entry the Id that Delete looks up.
                node.SetAttribute("Id", Guid.NewGuid().ToString());
                node.SetAttribute("Date", date.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                node.SetAttribute("LeakCheckStatus", status);
                // F5 keeps five decimals, so 0.0123456 is stored as "0.01235".
                node.SetAttribute("LeakRate", leakRate.ToString("F5"));
                node.SetAttribute("StartPressure", beginPressure.ToString());
                node.SetAttribute("StopPressure", endPressure.ToString());
                node.SetAttribute("LeakCheckMode", mode);
                node.SetAttribute("LeakCheckTime", leakCheckTime.ToString());


                XmlElement rootElement = _dom.SelectSingleNode(@"/LeakCheckResult") as XmlElement;

                rootElement.AppendChild(node);

                _dom.Save(_fileName);
            }
            catch (Exception ex)
            {
                // Errors, including a failed save, are only logged. An element appended before a
                // failed save stays in the in-memory document.
                LOG.Write(ex);           
            }
        }

        /// <summary>
        /// Results come back in document order, which is the order they were added. The text is
        /// converted with Convert using the current culture, and a bad attribute ends the loop,
        /// returning only the entries read before it.
        /// </summary>
        public List<LeakCheckResultItem> GetHistoryLeakCheck()
        {
            List<LeakCheckResultItem> list = new List<LeakCheckResultItem>();
            try
            {
                XmlNodeList nodeList = _dom.SelectNodes("/LeakCheckResult/LeakCheck");
                if (nodeList != null)
                {
                    foreach (XmlElement node in nodeList)
                    {
                        list.Add(new LeakCheckResultItem()
                        {
                            Id = node.GetAttribute("Id"),
                            Date = Convert.ToDateTime(node.GetAttribute("Date")),
                            LeakCheckStatus =node.GetAttribute("LeakCheckStatus"),
                            LeakRate = Convert.ToDouble(node.GetAttribute("LeakRate")),
                            StartPressure = Convert.ToInt32(node.GetAttribute("StartPressure")),
                            StopPressure =  Convert.ToInt32(node.GetAttribute("StopPressure")),                           
                            LeakCheckMode = node.GetAttribute("LeakCheckMode"),
                            LeakCheckTime = Convert.ToInt32(node.GetAttribute("LeakCheckTime"))
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.Write(ex);
            }

            return list;
        }

        public void Delete(string id)
        {
            try
            {
                // The id goes into the XPath without change. If no element matches, node is null
                // and RemoveChild throws; the error is logged and nothing is saved.
                XmlElement node = _dom.SelectSingleNode(string.Format("/LeakCheckResult/LeakCheck[@Id='{0}']", id)) as XmlElement;
                node.ParentNode.RemoveChild(node);

                _dom.Save(_fileName);
            }
            catch (Exception ex)
            {
                LOG.Write(ex);
            }
        }
    }
}
