/*
 * Parses a recipe XML string into a header and a list of steps, keeping only the settings named in
 * the RecipeFormat.xml configuration file. Parse first collects every ControlName from that file.
 * It then reads header attributes from the recipe's root element and, for each Step under
 * TableRecipeData, gathers the allowed attributes from the step, its child elements and their
 * children into one command map. From that map it derives the name, time, loop and end-by fields,
 * adds an RF on/off flag, removes the derived keys and copies the rest into RecipeCommands. Any
 * exception is logged and turns into a false return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Text.RegularExpressions;

using Torrozo.Core.RT.Event;
using Torrozo.Common.Util;

using Torrozo.Core.RT.Log;
using Torrozo.Core.RT.SCCore;
using Torrozo.Core.RT.OperationCenter;

namespace Torrozo.Triton160.RT.Routine.Process
{
    public class RecipeHead
    {
        public string RecipeVariation { get; set; }
        public string CreationTime { get; set; }
        public string LastRevisionTime { get; set; }
        public string CreatedBy { get; set; }
        public string LastModifiedBy { get; set; }

        public string PressureMode { get; set; }
        public string Description { get; set; }

        public string Barcode { get; set; }

        public string BasePressure { get; set; }
        public string PumpDownLimit { get; set; }

        public string ElectrodeTemp { get; set; }
        public string PurgeActive { get; set; }

        /// <summary>
        /// 采用双匹配器/阻抗匹配器的时候，C1电容位置
        /// </summary>
        public string MatchPositionC1 { get; set; }
        /// <summary>
        /// 采用双匹配器/阻抗匹配器的时候，C2电容位置
        /// </summary>
        public string MatchPositionC2 { get; set; }

    }
    /// <summary>
    /// One parsed step. RecipeCommands holds the step's remaining settings keyed by ControlName,
    /// with values kept as the recipe's strings.
    /// </summary>
    public class RecipeStep
    {
        public string StepName;
        public double StepTime;
        public bool IsJumpStep;
        public bool IsLoopStartStep;
        public bool IsLoopEndStep;
        public int LoopCount;
        public string EndBy;
        public Dictionary<string, string> RecipeCommands = new Dictionary<string, string>();
    }



    public class Recipe
    {
        public static Guid CurrentRecipeRunGuid;

        public static bool Parse(string recipe, out RecipeHead recipeHead, out List<RecipeStep> recipeData)
        {
            // Both outputs are created before parsing, so a false return still gives the caller
            // non-null objects, and recipeData may hold steps added before the failure.
            recipeHead = new RecipeHead();
            recipeData = new List<RecipeStep>();

            try
            {
                HashSet<string> recipeFormat = new HashSet<string>();
                XmlDocument formatDoc = new XmlDocument();
                // A null XmlResolver stops external entities and DTDs from being fetched while
                // either document loads.
                formatDoc.XmlResolver = null;
                string filePath = PathManager.GetCfgDir() + "RecipeFormat.xml";
                formatDoc.Load(filePath);
                XmlNodeList recipeItems = formatDoc.SelectNodes("/Torrozo/TableRecipeFormat/Catalog/Group/Step");
                foreach (XmlElement element in recipeItems)
                {
                    // An element without a ControlName attribute throws here, which fails the
                    // whole parse.
                    recipeFormat.Add(element.Attributes["ControlName"].Value);
                }

                XmlDocument recipeNodes = new XmlDocument();
                recipeNodes.XmlResolver = null;
                recipeNodes.LoadXml(recipe);

                // Missing header attributes become empty strings rather than null.
                recipeHead.PressureMode = recipeNodes.DocumentElement.HasAttribute("PressureMode") ? recipeNodes.DocumentElement.Attributes["PressureMode"].Value : ""; ;
                recipeHead.BasePressure = recipeNodes.DocumentElement.HasAttribute("BasePressure") ? recipeNodes.DocumentElement.Attributes["BasePressure"].Value : "";
                recipeHead.PumpDownLimit = recipeNodes.DocumentElement.HasAttribute("PumpDownLimit") ? recipeNodes.DocumentElement.Attributes["PumpDownLimit"].Value : "";
                recipeHead.ElectrodeTemp = recipeNodes.DocumentElement.HasAttribute("ElectrodeTemp") ? recipeNodes.DocumentElement.Attributes["ElectrodeTemp"].Value : "";
                recipeHead.PurgeActive = recipeNodes.DocumentElement.HasAttribute("PurgeActive") ? recipeNodes.DocumentElement.Attributes["PurgeActive"].Value : "";

                recipeHead.MatchPositionC1 = recipeNodes.DocumentElement.HasAttribute("MatchPositionC1") ? recipeNodes.DocumentElement.Attributes["MatchPositionC1"].Value : "";
                recipeHead.MatchPositionC2 = recipeNodes.DocumentElement.HasAttribute("MatchPositionC2") ? recipeNodes.DocumentElement.Attributes["MatchPositionC2"].Value : "";
                recipeHead.Barcode = recipeNodes.DocumentElement.HasAttribute("Barcode") ? recipeNodes.DocumentElement.Attributes["Barcode"].Value : "";

                // Steps are found only under a root named TableRecipeData, while the header
                // attributes above are read from whatever the root element is.
                XmlNodeList stepList = recipeNodes.SelectNodes("/TableRecipeData/Step");
                for (int i = 0; i < stepList.Count; i++)
                {
                    RecipeStep recipeStep = new RecipeStep();
                    recipeData.Add(recipeStep);
                    XmlElement step = (XmlElement)stepList[i];
                    Dictionary<string, string> commands = new Dictionary<string, string>();
                    foreach (XmlAttribute attr in step.Attributes)
                    {
                        if (recipeFormat.Contains(attr.Name))
                        {
                            // Add throws on a repeated name, so the same control appearing twice
                            // across the step, its children and its grandchildren fails the parse.
                            commands.Add(attr.Name, attr.Value);
                        }
                    }

                    // Only two element levels below the step are searched; deeper elements are
                    // ignored.
                    foreach (XmlElement subNode in step.ChildNodes.OfType<XmlElement>())
                    {
                        foreach (XmlAttribute attr in subNode.Attributes)
                        {
                            if (recipeFormat.Contains(attr.Name))
                            {
                                commands.Add(attr.Name, attr.Value);
                            }
                        }

                        foreach (XmlElement item in subNode.ChildNodes.OfType<XmlElement>())
                        {
                            foreach (XmlAttribute attr in item.Attributes)
                            {
                                if (recipeFormat.Contains(attr.Name))
                                {
                                    commands.Add(attr.Name, attr.Value);
                                }
                            }
                        }
                    }

                    // Every parsed step is marked as a jump step.
                    recipeStep.IsJumpStep = true;
                    // Name, Time, Loop, EndBy and Rf.SetPower must appear in both the format set
                    // and the step. A missing key throws KeyNotFoundException and Parse returns
                    // false.
                    recipeStep.StepName = commands["Name"];
                    // Time is read as a TimeSpan; for example, 00:01:30 gives 90 seconds.
                    recipeStep.StepTime = TimeSpan.Parse(commands["Time"]).TotalSeconds;

                    string loopString = commands["Loop"];
                    // A loop start is "Loop", a single space and digits. For example, "Loop 3" has
                    // "Loop" removed and " 3" converted, giving LoopCount 3. "Loop End" marks the
                    // loop end, and any other text is neither.
                    recipeStep.IsLoopStartStep = Regex.Match(loopString, @"Loop\x20\d+\s*$").Success;
                    recipeStep.IsLoopEndStep = Regex.Match(loopString, @"Loop End$").Success;
                    if (recipeStep.IsLoopStartStep)
                        recipeStep.LoopCount = Convert.ToInt32(loopString.Replace("Loop", string.Empty));
                    else
                        recipeStep.LoopCount = 0;

                    recipeStep.EndBy = commands["EndBy"];
                    // With EndByRfTime, the step time is replaced by the RF power-on time, which
                    // must be positive; 00:00:00 logs an error and fails the parse.
                    if (recipeStep.EndBy == "EndByRfTime")
                    {
                        //判断是不是需要按RF ON的时间来作为该step的执行时间
                        recipeStep.StepTime = TimeSpan.Parse(commands["Rf.SetPowerOnTime"]).TotalSeconds;
                        if (recipeStep.StepTime <= 0)
                        {
                            LOG.Error("recipe 没有定义RF Power on的时间");
                            return false;
                        }
                    }

                    // Power is truncated to an int before the test, so 150.7 gives "true" and 0.6
                    // becomes 0 and gives "false".
                    int intRfPower = (int)Convert.ToDouble(commands["Rf.SetPower"]);
                    commands.Add("Rf.SetPowerOnOff", intRfPower > 0 ? "true" : "false");
                    // Keys already turned into RecipeStep fields are dropped so that only device
                    // settings remain. Remove on an absent key such as StepNo does nothing.
                    commands.Remove("StepNo");
                    commands.Remove("Name");
                    commands.Remove("Loop");
                    commands.Remove("Time");
                    commands.Remove("EndBy");
                    commands.Remove("Rf.SetPowerOnTime");
                    //去除一些没有定义但是存在的属性

                    foreach(string cmd in commands.Keys)
                        recipeStep.RecipeCommands.Add(cmd, commands[cmd]);

                }

                return true;
            }
            catch (Exception err)
            {
                LOG.Write(err);
                return false;
            }
        }
    }
}
