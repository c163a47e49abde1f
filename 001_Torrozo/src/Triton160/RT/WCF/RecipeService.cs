/*
 * Serves the UI's recipe calls from one shared service instance that accepts concurrent calls.
 * Every method except LoadRunTimeRecipeInfo turns the chamber id into its enum member name and
 * passes it, with the other arguments, to the RecipeFileManager singleton, then returns that
 * result unchanged. LoadRunTimeRecipeInfo instead asks the PMEntity singleton for the recipe info
 * of the run. The service keeps no state of its own, so its calls need no particular order and
 * none depends on another.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Torrozo.Core.RT.RecipeCenter;
using Torrozo.Core.Util;
using Torrozo.Triton160.Common;
using Torrozo.Triton160.Common.Interface;
using Torrozo.Triton160.RT.Module;

namespace Torrozo.Triton160.RT.WCF
{
    /// <summary>
    /// The recipe store for the UI: each call goes to RecipeFileManager with the module's name.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class RecipeService : IRecipeService
    {
        /// <summary>
        /// Looked up on every use rather than kept in a field, so the service itself holds nothing
        /// between calls.
        /// </summary>
        private RecipeFileManager Recipes
        {
            get { return Singleton<RecipeFileManager>.Instance; }
        }

        /// <summary>
        /// Used recipes load too, since the editor lists them.
        /// </summary>
        public string LoadRecipe(ModuleName chamId, string recipeName)
        {
            // The module key is the enum member's name, not its number, so ModuleName.DataPump
            // would reach the manager as "DataPump".
            return Recipes.LoadRecipe(chamId.ToString(), recipeName, true);
        }

        public Tuple<string, string> LoadRunTimeRecipeInfo(ModuleName chamId)
        {
            // chamId is not used here: the same PMEntity answers whichever chamber is asked for.
            return Singleton<PMEntity>.Instance.GetRecipeInfo();
        }

        public IEnumerable<string> GetRecipes(ModuleName chamId, bool includeUsedRecipe)
        {
            // includeUsedRecipe is passed through as given, so the manager alone decides what
            // counts as used.
            return Recipes.GetRecipes(chamId.ToString(), includeUsedRecipe);
        }

        public bool DeleteRecipe(ModuleName chamId, string recipeName)
        {
            return Recipes.DeleteRecipe(chamId.ToString(), recipeName);
        }

        public bool SaveAsRecipe(ModuleName chamId, string recipeName, string recipeContent)
        {
            return Recipes.SaveAsRecipe(chamId.ToString(), recipeName, recipeContent);
        }

        public bool SaveRecipe(ModuleName chamId, string recipeName, string recipeContent)
        {
            return Recipes.SaveRecipe(chamId.ToString(), recipeName, recipeContent);
        }

        /// <summary>
        /// Both folder names go to the manager under the same module key, so a move stays within
        /// one chamber's recipes.
        /// </summary>
        public bool MoveRecipeFile(ModuleName chamId, string folderName, string tragetFolderName)
        {
            return Recipes.MoveRecipeFile(chamId.ToString(), folderName, tragetFolderName);
        }

        public bool RenameRecipe(ModuleName chamId, string oldName, string newName)
        {
            return Recipes.RenameRecipe(chamId.ToString(), oldName, newName);
        }

        public bool CreateFolder(ModuleName chamId, string folderName)
        {
            return Recipes.CreateFolder(chamId.ToString(), folderName);
        }

        public bool DeleteFolder(ModuleName chamId, string foldName)
        {
            return Recipes.DeleteFolder(chamId.ToString(), foldName);
        }

        /// <summary>
        /// The list comes back as one XML string built by the manager, not as a collection.
        /// </summary>
        public string GetXmlRecipeList(ModuleName chamId, bool includingUsedRecipe)
        {
            return Recipes.GetXmlRecipeList(chamId.ToString(), includingUsedRecipe);
        }

        public bool RenameFolder(ModuleName chamId, string oldName, string newName)
        {
            return Recipes.RenameFolder(chamId.ToString(), oldName, newName);
        }

        public string GetRecipeFormatXml(ModuleName chamId)
        {
            return Recipes.GetRecipeFormatXml(chamId.ToString());
        }

        public string GetRecipeTemplate(ModuleName chamId)
        {
            return Recipes.GetRecipeTemplate(chamId.ToString());
        }
    }
}
