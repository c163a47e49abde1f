using System;
using System.Collections.Generic;
using System.IO;
using Torrozo.Common.Util;
using Torrozo.Core.RT.RecipeCenter;
using Torrozo.Triton160.RT.Routine.Process;

namespace Torrozo.RT
{
    /// <summary>
    /// Triton160's recipes: the format is Config\RecipeFormat.xml, a new recipe starts from
    /// Config\RecipeTemplate.xml, and a recipe can run when Recipe.Parse reads it and it has a
    /// step. The chamber is the only module, so the module is not looked at.
    /// </summary>
    public class RtRecipeFileContext : IRecipeFileContext
    {
        public string GetRecipeFormatXml(string module)
        {
            return File.ReadAllText(PathManager.GetCfgDir() + "RecipeFormat.xml");
        }

        public string GetRecipeTemplate(string module)
        {
            return File.ReadAllText(PathManager.GetCfgDir() + "RecipeTemplate.xml");
        }

        public bool CheckRecipe(string module, string content, out List<string> reasons)
        {
            reasons = new List<string>();
            RecipeHead head;
            List<RecipeStep> steps;
            if (!Recipe.Parse(content, out head, out steps))
                reasons.Add("The recipe does not match RecipeFormat.xml: each step needs Name, Time, Loop, EndBy and a numeric Rf.SetPower, and an RF on time above zero when it ends by RF time." + Environment.NewLine);
            // With no step the run would fail at its first step, after pumping down.
            else if (steps.Count == 0)
                reasons.Add("The recipe has no step." + Environment.NewLine);
            return reasons.Count == 0;
        }
    }
}
