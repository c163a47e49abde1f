/*
 * Client proxy for the controller's recipe service. Each call passes its arguments unchanged to
 * the remote method through the wrapper's Invoke; a failed call returns null or false.
 */
using System;
using System.Collections.Generic;
using Torrozo.Core.WCF;
using Torrozo.Triton160.Common;
using Torrozo.Triton160.Common.Interface;

namespace Torrozo.Triton160.UI.WCF
{
    public class RecipeServiceClient : ServiceClientWrapper<IRecipeService>, IRecipeService
    {
        public RecipeServiceClient()
            : base("Client_IRecipeService", "RecipeService")
        {
        }

        #region IRecipeService Members

        public string LoadRecipe(ModuleName chamId, string recipeName)
        {
            // The result comes back through the captured local. Every method below does the same,
            // keeping the local's initial value when the lambda does not reach its assignment.
            string result = null;
            Invoke(svc => { result = svc.LoadRecipe(chamId, recipeName); });
            return result;
        }

        public Tuple<string, string> LoadRunTimeRecipeInfo(ModuleName chamId)
        {
            // Callers must check for null before reading either item of the pair.
            Tuple<string, string> result = null;
            Invoke(svc => { result = svc.LoadRunTimeRecipeInfo(chamId); });
            return result;
        }

        public IEnumerable<string> GetRecipes(ModuleName chamId, bool includeUsedRecipe)
        {
            IEnumerable<string> result = null;
            Invoke(svc => { result = svc.GetRecipes(chamId, includeUsedRecipe); });
            return result;
        }

        public bool DeleteRecipe(ModuleName chamId, string recipeName)
        {
            bool result = false;
            Invoke(svc => { result = svc.DeleteRecipe(chamId, recipeName); });
            return result;
        }

        public bool SaveAsRecipe(ModuleName chamId, string recipeName, string recipeContent)
        {
            // RecipeEditorView's Save As joins the folder and the typed name with a backslash
            // before it reaches its view model; folder "Etch" and name "Main" give "Etch\Main". It
            // sends the XML from RecipeTable.ToXml.
            bool result = false;
            Invoke(svc => { result = svc.SaveAsRecipe(chamId, recipeName, recipeContent); });
            return result;
        }

        public bool SaveRecipe(ModuleName chamId, string recipeName, string recipeContent)
        {
            bool result = false;
            Invoke(svc => { result = svc.SaveRecipe(chamId, recipeName, recipeContent); });
            return result;
        }

        public bool MoveRecipeFile(ModuleName chamId, string folderName, string tragetFolderName)
        {
            // RecipeEditorView asks its view model to move with the selected recipe's Path first
            // and the typed folder second, where "" means the store's own folder.
            bool result = false;
            Invoke(svc => { result = svc.MoveRecipeFile(chamId, folderName, tragetFolderName); });
            return result;
        }

        public bool RenameRecipe(ModuleName chamId, string oldName, string newName)
        {
            // The editor keeps a renamed item in its parent folder: renaming "Etch\Old" to "New"
            // asks for "Etch\New". Its current recipe name follows only when this returns true.
            bool result = false;
            Invoke(svc => { result = svc.RenameRecipe(chamId, oldName, newName); });
            return result;
        }

        public bool CreateFolder(ModuleName chamId, string folderName)
        {
            bool result = false;
            Invoke(svc => { result = svc.CreateFolder(chamId, folderName); });
            return result;
        }

        public bool DeleteFolder(ModuleName chamId, string foldName)
        {
            bool result = false;
            // The editor asks the user Yes or No before it deletes a recipe or a folder.
            Invoke(svc => { result = svc.DeleteFolder(chamId, foldName); });
            return result;
        }

        public string GetXmlRecipeList(ModuleName chamId, bool includingUsedRecipe)
        {
            // RecipeEditorView parses the list as XML: "File" elements are recipes and the others
            // are folders, each with a Path attribute. Text that is not XML leaves its tree empty.
            string result = null;
            Invoke(svc => { result = svc.GetXmlRecipeList(chamId, includingUsedRecipe); });
            return result;
        }

        public bool RenameFolder(ModuleName chamId, string oldName, string newName)
        {
            bool result = false;
            Invoke(svc => { result = svc.RenameFolder(chamId, oldName, newName); });
            return result;
        }

        public string GetRecipeFormatXml(ModuleName chamId)
        {
            // RecipeTable reads a format's Group elements and their Step children, taking
            // ControlName, DisplayName, Unit, InputType, Default, Min, Max and Options.
            string result = null;
            Invoke(svc => { result = svc.GetRecipeFormatXml(chamId); });
            return result;
        }

        public string GetRecipeTemplate(ModuleName chamId)
        {
            string result = null;
            Invoke(svc => { result = svc.GetRecipeTemplate(chamId); });
            return result;
        }

        #endregion
    }
}
