/*
 * Exercises the recipe file store for module "Triton160" end to end, with a random recipe name per
 * test instance so runs never share names. One test walks a recipe through save, list, load,
 * rename, folder move and delete. Another checks that run copies saved to history are hidden
 * unless used recipes are asked for. The last two check recipe validation and the parsing of the
 * shipped "Example" recipe into timed, looped steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrozo.Core.RT.RecipeCenter;
using Torrozo.Core.Util;
using Torrozo.RT;
using Torrozo.Triton160.RT.Routine.Process;
using Xunit;

namespace Triton160.Tests
{
    public class RecipeTests
    {
        private const string M = "Triton160";
        private readonly RecipeFileManager _store = Singleton<RecipeFileManager>.Instance;
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so the name stays a single path
        /// segment.
        /// </summary>
        private readonly string _name = "T" + Guid.NewGuid().ToString("N");

        public RecipeTests()
        {
            // xUnit builds a new instance for every fact, so the shared singleton store is
            // re-initialized before each test.
            _store.Initialize(new RtRecipeFileContext());
        }

        [Fact]
        public void RecipesAreSavedListedLoadedRenamedMovedAndDeleted()
        {
            // moved is the path the renamed recipe gets once it is moved into the folder, joined
            // with a backslash.
            string folder = "F" + _name, moved = folder + "\\" + _name + "x";
            Assert.True(_store.SaveRecipe(M, _name, "<a/>"));
            // SaveAsRecipe refuses an existing name, so the content stays "<a/>", as the next load
            // confirms.
            Assert.False(_store.SaveAsRecipe(M, _name, "<b/>"));
            Assert.Contains(_name, _store.GetRecipes(M, false));
            Assert.Equal("<a/>", _store.LoadRecipe(M, _name, true));
            Assert.True(_store.RenameRecipe(M, _name, _name + "x"));
            // A name that no longer exists loads as an empty string rather than throwing.
            Assert.Equal("", _store.LoadRecipe(M, _name, true));
            Assert.True(_store.CreateFolder(M, folder));
            Assert.True(_store.MoveRecipeFile(M, _name + "x", folder));
            Assert.Equal("<a/>", _store.LoadRecipe(M, moved, true));
            Assert.Contains("Path=\"" + moved + "\"", _store.GetXmlRecipeList(M, false));
            Assert.True(_store.DeleteRecipe(M, moved));
            Assert.DoesNotContain(moved, _store.GetRecipes(M, true));
            Assert.True(_store.DeleteFolder(M, folder));
            // The folder is gone after DeleteFolder, so renaming it fails.
            Assert.False(_store.RenameFolder(M, folder, _name));
        }

        [Fact]
        public void RunCopiesCountOnlyWithUsedRecipes()
        {
            // Run copies are expected under a "History\" prefix.
            string used = "History\\" + _name;
            _store.SaveRecipeHistory(M, _name, "<h/>", true);
            // The bool selects whether used recipes are listed: false hides the history copy and
            // true shows it.
            Assert.DoesNotContain(used, _store.GetRecipes(M, false));
            Assert.Contains(used, _store.GetRecipes(M, true));
            Assert.DoesNotContain(_name, _store.GetXmlRecipeList(M, false));
            // The same flag on LoadRecipe: without it the history copy loads as an empty string.
            Assert.Equal("", _store.LoadRecipe(M, used, false));
            Assert.Equal("<h/>", _store.LoadRecipe(M, used, true));
            Assert.True(_store.DeleteRecipe(M, used));
        }

        [Fact]
        public void CheckAcceptsTheExampleAndGivesReasonsOtherwise()
        {
            List<string> reasons;
            Assert.True(_store.CheckRecipe(M, _store.LoadRecipe(M, "Example", false), out reasons));
            Assert.Empty(reasons);
            // A comment in a step is skipped; a child element's attributes count.
            Assert.True(_store.CheckRecipe(M, "<TableRecipeData><Step Name='a' Time='00:00:01' Loop='' EndBy=''><!-- c --><Rf Rf.SetPower='0' /></Step></TableRecipeData>", out reasons));
            // A step with no device attribute fails with exactly one reason, and so does a table
            // with no steps.
            Assert.False(_store.CheckRecipe(M, "<TableRecipeData><Step Name='a' Time='00:00:01' Loop='' EndBy='' /></TableRecipeData>", out reasons));
            Assert.Single(reasons);
            Assert.False(_store.CheckRecipe(M, "<TableRecipeData />", out reasons));
            Assert.Single(reasons);
        }

        [Fact]
        public void TheExampleParsesIntoTimedLoopedDeviceCommands()
        {
            RecipeHead head;
            List<RecipeStep> steps;
            Assert.True(Recipe.Parse(_store.LoadRecipe(M, "Example", false), out head, out steps));
            Assert.Equal("100", head.BasePressure);
            // Example has three steps of 5, 5 and 3 seconds; the second opens a loop with count 2
            // that the third closes.
            Assert.Equal(new[] { 5.0, 5.0, 3.0 }, steps.Select(s => s.StepTime));
            Assert.True(steps[1].IsLoopStartStep && steps[1].LoopCount == 2 && steps[2].IsLoopEndStep);
            Assert.Equal("Plasma", steps[1].StepName);
            // Ordinal ordering makes the expected key order independent of the current culture.
            Assert.Equal(new[] { "MfcGas1.Ramp", "MfcGas2.Ramp", "MfcGas3.Ramp", "MfcGas4.Ramp", "MfcGas5.Ramp", "Rf.SetPower", "Rf.SetPowerOnOff" },
                steps[1].RecipeCommands.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal("true", steps[1].RecipeCommands["Rf.SetPowerOnOff"]);
            Assert.Equal("false", steps[2].RecipeCommands["Rf.SetPowerOnOff"]);
            Assert.Equal("50", steps[0].RecipeCommands["MfcGas1.Ramp"]);
        }
    }
}
