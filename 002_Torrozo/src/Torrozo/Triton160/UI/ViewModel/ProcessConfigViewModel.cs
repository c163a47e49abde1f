/*
 * Mirrors a fixed set of sixteen process and system settings between the controller and the
 * screen, and moves them to and from an XML file. Poll fetches the keys in _keys and writes each
 * value into Feedback, while the operator's intended values live in SetPoint. SetConfig sends one
 * item from SetPoint as an SCCommand, and SetAllConfig sends every item whose SetPoint differs
 * from Feedback. SaveAsConfig writes the Feedback values to a chosen file, and LoadConfig reads
 * such a file back into SetPoint without sending anything. Each item is named by its config key
 * with the "System_" or "ProcessConfig_" prefix removed, so one setting appears in six places.
 */
using Torrozo.Core.RT.Log;
using Torrozo.Core.UI.MVVM;
using Torrozo.Core.RT.Event;
using Torrozo.Core.Util;
using Torrozo.Triton160.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Torrozo.Triton160.UI.Properties;

namespace Torrozo.Triton160.UI.ViewModel
{
    using Torrozo.Core.Common;
    using System.Windows;
    using System.Windows.Forms;
    using System.Xml;

    /// <summary>
    /// Keeps two parallel ProcessConfigData objects. Within this class, a value reaches SetPoint
    /// from Feedback only by saving a file and loading it again.
    /// </summary>
    class ProcessConfigViewModel : UIViewModelBase
    {
        #region property

        /// <summary>
        /// Overwritten by Poll on each poll cycle, and read by SaveAsConfig and by the comparison
        /// in SetAllConfig.
        /// </summary>
        public ProcessConfigData Feedback { get; set; }

        /// <summary>
        /// Filled by LoadConfig and read by SetConfig and SetAllConfig. Its values go to the
        /// controller only when one of those two commands runs.
        /// </summary>
        [Torrozo.Core.Utilities.IgnorePropertyChange]
        public ProcessConfigData SetPoint { get; set; }

        #endregion

        #region command

        /// <summary>
        /// The command parameter must be an item name such as "VentTime". SetConfig calls ToString
        /// on it and matches that text against its switch.
        /// </summary>
        public ICommand SetConfigCommand { get; private set; }

        public ICommand SaveAsConfigCommand { get; private set; }

        public ICommand LoadConfigCommand { get; private set; }

        /// <summary>
        /// The command parameter is ignored, and all sixteen items are checked.
        /// </summary>
        public ICommand SetAllConfigCommand { get; private set; }

        /// <summary>
        /// Config keys requested on every Poll. A key needs a matching case in Poll, or its polled
        /// value is dropped. The matching SetConfig case must use the same key, or a sent value
        /// will not show up as feedback.
        /// </summary>
        private List<string> _keys = new List<string>()
        {
            "System_VentTimeLimit",
            "ProcessConfig_PurgePumpTimeLimit",
            "ProcessConfig_PurgePumpStableTime",
            "ProcessConfig_PurgePumpPressure",
            "ProcessConfig_PurgeVentTimeLimit",
            "ProcessConfig_PurgeVentStableTime",
            "ProcessConfig_PurgeVentPressure",
            "ProcessConfig_PurgeCycleCount",
            "System_GasFlowPressureAlarmTime",
            "System_GasFlowPressureAlarmRange",
            "System_RfPowerAlarmRange",
            "System_RfPowerAlarmTime",
            "System_RfReflectPowerAlarmRange",
            "System_RfReflectPowerAlarmTime",
            "System_VentTime",
            "System_RfMatchModeDuringProcess",
        };

        #endregion

        #region init

        /// <summary>
        /// Both data objects are created here, so Poll, SetConfig and the file commands can read
        /// their properties without null checks on the objects themselves.
        /// </summary>
        public ProcessConfigViewModel() : base("ProcessConfigViewModel")
        {
            SetConfigCommand = new DelegateCommand<object>(this.SetConfig);
            SaveAsConfigCommand = new DelegateCommand<object>(this.SaveAsConfig);
            LoadConfigCommand = new DelegateCommand<object>(this.LoadConfig);
            SetAllConfigCommand = new DelegateCommand<object>(this.SetAllConfig);
            Feedback = new ProcessConfigData();
            SetPoint = new ProcessConfigData();
        }

        #endregion

        #region Configs

        /// <summary>
        /// Writes Feedback, not SetPoint, so the file records what the controller last reported and
        /// not unsent edits. Cancelling the dialog does nothing.
        /// </summary>
        private void SaveAsConfig(object param)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.DefaultExt = ".cfg";
            // The filter's label says .cfg, but its pattern "*.*" lists every file in the folder.
            sfd.Filter = ".cfg|*.*";
            sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // The timestamp runs to milliseconds, so repeated saves get different default names.
            sfd.FileName = $"process_config_{DateTime.Now.ToString("yyyyMMdd_HHmmssfff")}.cfg";
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                XmlDocument xmlDoc = new XmlDocument();
                // The skeleton must exist before any CreateNode call, because CreateNode looks up
                // Torrozo/ProcessConfigs to append its element.
                xmlDoc.LoadXml("<?xml version='1.0' encoding='utf-8'?>" + "<Torrozo>" +
                               "<ProcessConfigs>" +
                               "</ProcessConfigs>" +
                               "</Torrozo>");
                CreateNode(xmlDoc, "GasFlowPressureAlarmRange", Feedback.GasFlowPressureAlarmRange);
                CreateNode(xmlDoc, "GasFlowPressureAlarmTime", Feedback.GasFlowPressureAlarmTime);
                CreateNode(xmlDoc, "RfMatchModeDuringProcess", Feedback.RfMatchModeDuringProcess);
                CreateNode(xmlDoc, "PurgeCycleCount", Feedback.PurgeCycleCount);
                CreateNode(xmlDoc, "PurgePumpPressure", Feedback.PurgePumpPressure);
                CreateNode(xmlDoc, "PurgePumpStableTime", Feedback.PurgePumpStableTime);
                CreateNode(xmlDoc, "PurgePumpTimeLimit", Feedback.PurgePumpTimeLimit);
                CreateNode(xmlDoc, "PurgeVentPressure", Feedback.PurgeVentPressure);
                CreateNode(xmlDoc, "PurgeVentStableTime", Feedback.PurgeVentStableTime);
                CreateNode(xmlDoc, "PurgeVentTimeLimit", Feedback.PurgeVentTimeLimit);
                CreateNode(xmlDoc, "RfPowerAlarmRange", Feedback.RfPowerAlarmRange);
                CreateNode(xmlDoc, "RfPowerAlarmTime", Feedback.RfPowerAlarmTime);
                CreateNode(xmlDoc, "RfReflectPowerAlarmRange", Feedback.RfReflectPowerAlarmRange);
                CreateNode(xmlDoc, "RfReflectPowerAlarmTime", Feedback.RfReflectPowerAlarmTime);
                CreateNode(xmlDoc, "VentTime", Feedback.VentTime);
                CreateNode(xmlDoc, "VentTimeLimit", Feedback.VentTimeLimit);

                // A failed write is reported in a warning box. The dialog is already closed, so
                // the user has to run the command again.
                try
                {
                    xmlDoc.Save(sfd.FileName);
                }
                catch (Exception e)
                {
                    System.Windows.MessageBox.Show(e.Message, "Save Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Appends one element shaped as &lt;ProcessConfig Name="VentTime" Value="30"/&gt; under
        /// Torrozo/ProcessConfigs. The same path and attribute names are what GetNodeValue queries,
        /// so files written here load back with LoadConfig.
        /// </summary>
        private void CreateNode(XmlDocument xmlDoc, string name, string value)
        {
            XmlNode node = xmlDoc.CreateElement("ProcessConfig");
            XmlAttribute nameAtt = xmlDoc.CreateAttribute("Name");
            nameAtt.Value = name;
            node.Attributes.Append(nameAtt);

            XmlAttribute valueAtt = xmlDoc.CreateAttribute("Value");
            valueAtt.Value = value;
            node.Attributes.Append(valueAtt);

            xmlDoc.SelectSingleNode("Torrozo/ProcessConfigs").AppendChild(node);
        }

        /// <summary>
        /// Reads a file written by SaveAsConfig into SetPoint only. The operator then reviews the
        /// values and sends them with SetConfig or SetAllConfig.
        /// </summary>
        private void LoadConfig(object param)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.DefaultExt = ".cfg";
            ofd.Filter = ".cfg|*.*";
            ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, the document loads without fetching external DTDs or entities
                // that the file refers to.
                xmlDoc.XmlResolver = null;
                try
                {
                    xmlDoc.Load(ofd.FileName);
                }
                catch (Exception e)
                {
                    // Returning here leaves every SetPoint value untouched when the file cannot be
                    // read or parsed.
                    System.Windows.MessageBox.Show(e.Message, "Open Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Each item falls back to its current SetPoint value, so items missing from the
                // file stay as they were. After each assignment, InvokePropertyChanged is called
                // with that property's name.
                SetPoint.GasFlowPressureAlarmRange = GetNodeValue(xmlDoc, "GasFlowPressureAlarmRange", SetPoint.GasFlowPressureAlarmRange);
                SetPoint.InvokePropertyChanged("GasFlowPressureAlarmRange");
                SetPoint.GasFlowPressureAlarmTime = GetNodeValue(xmlDoc, "GasFlowPressureAlarmTime", SetPoint.GasFlowPressureAlarmTime);
                SetPoint.InvokePropertyChanged("GasFlowPressureAlarmTime");
                SetPoint.RfMatchModeDuringProcess = GetNodeValue(xmlDoc, "RfMatchModeDuringProcess", SetPoint.RfMatchModeDuringProcess);
                SetPoint.InvokePropertyChanged("RfMatchModeDuringProcess");
                SetPoint.PurgeCycleCount = GetNodeValue(xmlDoc, "PurgeCycleCount", SetPoint.PurgeCycleCount);
                SetPoint.InvokePropertyChanged("PurgeCycleCount");
                SetPoint.PurgePumpPressure = GetNodeValue(xmlDoc, "PurgePumpPressure", SetPoint.PurgePumpPressure);
                SetPoint.InvokePropertyChanged("PurgePumpPressure");
                SetPoint.PurgePumpStableTime = GetNodeValue(xmlDoc, "PurgePumpStableTime", SetPoint.PurgePumpStableTime);
                SetPoint.InvokePropertyChanged("PurgePumpStableTime");
                SetPoint.PurgePumpTimeLimit = GetNodeValue(xmlDoc, "PurgePumpTimeLimit", SetPoint.PurgePumpTimeLimit);
                SetPoint.InvokePropertyChanged("PurgePumpTimeLimit");
                SetPoint.PurgeVentPressure = GetNodeValue(xmlDoc, "PurgeVentPressure", SetPoint.PurgeVentPressure);
                SetPoint.InvokePropertyChanged("PurgeVentPressure");
                SetPoint.PurgeVentStableTime = GetNodeValue(xmlDoc, "PurgeVentStableTime", SetPoint.PurgeVentStableTime);
                SetPoint.InvokePropertyChanged("PurgeVentStableTime");
                SetPoint.PurgeVentTimeLimit = GetNodeValue(xmlDoc, "PurgeVentTimeLimit", SetPoint.PurgeVentTimeLimit);
                SetPoint.InvokePropertyChanged("PurgeVentTimeLimit");
                SetPoint.RfPowerAlarmRange = GetNodeValue(xmlDoc, "RfPowerAlarmRange", SetPoint.RfPowerAlarmRange);
                SetPoint.InvokePropertyChanged("RfPowerAlarmRange");
                SetPoint.RfPowerAlarmTime = GetNodeValue(xmlDoc, "RfPowerAlarmTime", SetPoint.RfPowerAlarmTime);
                SetPoint.InvokePropertyChanged("RfPowerAlarmTime");
                SetPoint.RfReflectPowerAlarmRange = GetNodeValue(xmlDoc, "RfReflectPowerAlarmRange", SetPoint.RfReflectPowerAlarmRange);
                SetPoint.InvokePropertyChanged("RfReflectPowerAlarmRange");
                SetPoint.RfReflectPowerAlarmTime = GetNodeValue(xmlDoc, "RfReflectPowerAlarmTime", SetPoint.RfReflectPowerAlarmTime);
                SetPoint.InvokePropertyChanged("RfReflectPowerAlarmTime");
                SetPoint.VentTime = GetNodeValue(xmlDoc, "VentTime", SetPoint.VentTime);
                SetPoint.InvokePropertyChanged("VentTime");
                SetPoint.VentTimeLimit = GetNodeValue(xmlDoc, "VentTimeLimit", SetPoint.VentTimeLimit);
                SetPoint.InvokePropertyChanged("VentTimeLimit");
            }
        }

        /// <summary>
        /// Returns the Value attribute of the ProcessConfig element whose Name equals configItem,
        /// or defaultValue if no such element exists. If an element has no Value attribute, the
        /// indexer returns null and the resulting exception is logged, so defaultValue comes back
        /// in that case too.
        /// </summary>
        private string GetNodeValue(XmlDocument xmlDoc, string configItem, string defaultValue)
        {
            try
            {
                XmlNode node = xmlDoc.SelectSingleNode(string.Format("Torrozo/ProcessConfigs/ProcessConfig[@Name='{0}']", configItem));
                if (node != null)
                {
                    return node.Attributes["Value"].InnerText;
                }
            }
            catch (Exception ex)
            {
                LOG.Write(ex);
            }

            return defaultValue;
        }


        /// <summary>
        /// Sends only the items whose SetPoint text differs from Feedback, using ordinal string
        /// comparison. For example, if SetPoint.VentTime is "30" and Feedback.VentTime is "30",
        /// nothing is sent for VentTime, but "30.0" against "30" counts as different and is sent.
        /// </summary>
        private void SetAllConfig(object param)
        {
            if (SetPoint.GasFlowPressureAlarmRange != Feedback.GasFlowPressureAlarmRange) SetConfig("GasFlowPressureAlarmRange");
            if (SetPoint.GasFlowPressureAlarmTime != Feedback.GasFlowPressureAlarmTime) SetConfig("GasFlowPressureAlarmTime");
            if (SetPoint.RfMatchModeDuringProcess != Feedback.RfMatchModeDuringProcess) SetConfig("RfMatchModeDuringProcess");
            if (SetPoint.PurgeCycleCount != Feedback.PurgeCycleCount) SetConfig("PurgeCycleCount");
            if (SetPoint.PurgePumpPressure != Feedback.PurgePumpPressure) SetConfig("PurgePumpPressure");
            if (SetPoint.PurgePumpStableTime != Feedback.PurgePumpStableTime) SetConfig("PurgePumpStableTime");
            if (SetPoint.PurgePumpTimeLimit != Feedback.PurgePumpTimeLimit) SetConfig("PurgePumpTimeLimit");
            if (SetPoint.PurgeVentPressure != Feedback.PurgeVentPressure) SetConfig("PurgeVentPressure");
            if (SetPoint.PurgeVentStableTime != Feedback.PurgeVentStableTime) SetConfig("PurgeVentStableTime");
            if (SetPoint.PurgeVentTimeLimit != Feedback.PurgeVentTimeLimit) SetConfig("PurgeVentTimeLimit");
            if (SetPoint.RfPowerAlarmRange != Feedback.RfPowerAlarmRange) SetConfig("RfPowerAlarmRange");
            if (SetPoint.RfPowerAlarmTime != Feedback.RfPowerAlarmTime) SetConfig("RfPowerAlarmTime");
            if (SetPoint.RfReflectPowerAlarmRange != Feedback.RfReflectPowerAlarmRange) SetConfig("RfReflectPowerAlarmRange");
            if (SetPoint.RfReflectPowerAlarmTime != Feedback.RfReflectPowerAlarmTime) SetConfig("RfReflectPowerAlarmTime");
            if (SetPoint.VentTime != Feedback.VentTime) SetConfig("VentTime");
            if (SetPoint.VentTimeLimit != Feedback.VentTimeLimit) SetConfig("VentTimeLimit");
        }

        /// <summary>
        /// Converts one item name into a config key and its SetPoint value, then sends both to the
        /// controller. Called by the command with the bound parameter and by SetAllConfig with a
        /// literal name.
        /// </summary>
        private void SetConfig(object param)
        {
            // A null param throws here, because there is no null check before ToString.
            var configItem = param.ToString();
            string setPoint = "";
            string configKey = "";

            // A name with no case leaves setPoint empty, so the check below rejects unknown names
            // as well as empty values.
            switch (configItem)
            {
                case "VentTimeLimit":
                    setPoint = SetPoint.VentTimeLimit;
                    configKey = "System_VentTimeLimit";
                    break;

                case "VentTime":
                    setPoint = SetPoint.VentTime;
                    configKey = "System_VentTime";
                    break;

                case "PurgePumpTimeLimit":
                    setPoint = SetPoint.PurgePumpTimeLimit;
                    configKey = "ProcessConfig_PurgePumpTimeLimit";
                    break;

                case "PurgePumpStableTime":
                    setPoint = SetPoint.PurgePumpStableTime;
                    configKey = "ProcessConfig_PurgePumpStableTime";
                    break;

                case "PurgePumpPressure":
                    setPoint = SetPoint.PurgePumpPressure;
                    configKey = "ProcessConfig_PurgePumpPressure";
                    break;

                case "PurgeVentTimeLimit":
                    setPoint = SetPoint.PurgeVentTimeLimit;
                    configKey = "ProcessConfig_PurgeVentTimeLimit";
                    break;

                case "PurgeVentStableTime":
                    setPoint = SetPoint.PurgeVentStableTime;
                    configKey = "ProcessConfig_PurgeVentStableTime";
                    break;

                case "PurgeVentPressure":
                    setPoint = SetPoint.PurgeVentPressure;
                    configKey = "ProcessConfig_PurgeVentPressure";
                    break;

                case "PurgeCycleCount":
                    setPoint = SetPoint.PurgeCycleCount;
                    configKey = "ProcessConfig_PurgeCycleCount";
                    break;

                case "GasFlowPressureAlarmTime":
                    setPoint = SetPoint.GasFlowPressureAlarmTime;
                    configKey = "System_GasFlowPressureAlarmTime";
                    break;

                case "GasFlowPressureAlarmRange":
                    setPoint = SetPoint.GasFlowPressureAlarmRange;
                    configKey = "System_GasFlowPressureAlarmRange";
                    break;

                case "RfPowerAlarmRange":
                    setPoint = SetPoint.RfPowerAlarmRange;
                    configKey = "System_RfPowerAlarmRange";
                    break;

                case "RfPowerAlarmTime":
                    setPoint = SetPoint.RfPowerAlarmTime;
                    configKey = "System_RfPowerAlarmTime";
                    break;

                case "RfReflectPowerAlarmRange":
                    setPoint = SetPoint.RfReflectPowerAlarmRange;
                    configKey = "System_RfReflectPowerAlarmRange";
                    break;

                case "RfReflectPowerAlarmTime":
                    setPoint = SetPoint.RfReflectPowerAlarmTime;
                    configKey = "System_RfReflectPowerAlarmTime";
                    break;
                case "RfMatchModeDuringProcess":
                    // The UI holds the mode as text while the key takes a number: "Manual" becomes
                    // "0", and any other text, including empty, becomes "1". Poll performs the
                    // reverse mapping.
                    setPoint = SetPoint.RfMatchModeDuringProcess == "Manual" ? "0" : "1";
                    configKey = "System_RfMatchModeDuringProcess";
                    break;
            }

            // An empty or null value is not sent. The message shows the item name in the resource
            // format.
            if (String.IsNullOrEmpty(setPoint))
            {
                System.Windows.MessageBox.Show(string.Format(Resources.ProcessConfigViewModel_SetConfig_SetPoint0IsNotValid, configItem));
                return;
            }

            // Sends the pair as the arguments of an SCCommand operation. Feedback changes only
            // when a later Poll reads the new value back.
            Singleton<Triton160UiSystem>.Instance.WCF.Invoker.DoOperation(TritonOperation.SCCommand.ToString(),
               new object[] { configKey, setPoint });
        }

        #endregion

        /// <summary>
        /// Runs on the base class's polling schedule and refreshes Feedback from one PollConfig
        /// call covering all keys in _keys.
        /// </summary>
        protected override void Poll()
        {
            // Keys absent from the result leave their Feedback property unchanged. Result keys
            // with no case below are ignored.
            Dictionary<string, object> results = Singleton<Triton160UiSystem>.Instance.WCF.Query.PollConfig(_keys);
            foreach (KeyValuePair<string, object> result in results)
            {
                switch (result.Key)
                {
                    case "System_VentTime":
                        Feedback.VentTime = result.Value.ToString();
                        break;

                    case "System_VentTimeLimit":
                        Feedback.VentTimeLimit = result.Value.ToString();
                        break;

                    case "ProcessConfig_PurgePumpTimeLimit":
                        Feedback.PurgePumpTimeLimit = result.Value.ToString();
                        break;

                    case "ProcessConfig_PurgePumpStableTime":
                        Feedback.PurgePumpStableTime = result.Value.ToString();
                        break;

                    case "ProcessConfig_PurgePumpPressure":
                        Feedback.PurgePumpPressure = result.Value.ToString();
                        break;

                    case "ProcessConfig_PurgeVentTimeLimit":
                        Feedback.PurgeVentTimeLimit = result.Value.ToString();
                        break;

                    case "ProcessConfig_PurgeVentStableTime":
                        Feedback.PurgeVentStableTime = result.Value.ToString();
                        break;

                    case "ProcessConfig_PurgeVentPressure":
                        Feedback.PurgeVentPressure = result.Value.ToString();
                        break;

                    case "ProcessConfig_PurgeCycleCount":
                        Feedback.PurgeCycleCount = result.Value.ToString();
                        break;

                    case "System_GasFlowPressureAlarmTime":
                        Feedback.GasFlowPressureAlarmTime = result.Value.ToString();
                        break;

                    case "System_GasFlowPressureAlarmRange":
                        Feedback.GasFlowPressureAlarmRange = result.Value.ToString();
                        break;

                    case "System_RfPowerAlarmRange":
                        Feedback.RfPowerAlarmRange = result.Value.ToString();
                        break;

                    case "System_RfPowerAlarmTime":
                        Feedback.RfPowerAlarmTime = result.Value.ToString();
                        break;

                    case "System_RfReflectPowerAlarmRange":
                        Feedback.RfReflectPowerAlarmRange = result.Value.ToString();
                        break;

                    case "System_RfReflectPowerAlarmTime":
                        Feedback.RfReflectPowerAlarmTime = result.Value.ToString();
                        break;

                    case "System_RfMatchModeDuringProcess":
                        // "0" maps to "Manual" and any other value to "Auto". Sending "Manual"
                        // gives "0", which reads back as "Manual", so the two mappings round-trip
                        // for both modes.
                        Feedback.RfMatchModeDuringProcess = result.Value.ToString() == "0" ? "Manual" : "Auto";
                        break;

                }
            }
        }
    }
}
