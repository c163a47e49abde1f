/*
 * Exposes recipe and recipe-folder operations to the UI by forwarding each call to the recipe
 * service on the system's WCF client. Every method first converts the chamber id string into the
 * module value with ModuleNameString.ToEnum, then passes the remaining arguments through
 * unchanged. Whatever the service returns comes back to the caller untouched, and there is no
 * local caching or validation. Because nothing is caught here, any exception from the conversion
 * or the remote call reaches the caller.
 */
using System;
using System.Collections.Generic;
using Torrozo.Core.Util;
using Torrozo.Triton160.Common;

namespace Torrozo.Triton160.UI.ViewModel
{
    class UiRecipeManager : global::Triton160.UI.ViewModel.IUiRecipeManager
    {
        /// <summary>
        /// Returns the recipe content string that the service gives for the named recipe in that
        /// chamber.
        /// </summary>
        public string LoadRecipe(string chamId, string receipeName)
        {
            return Singleton<Triton160UiSystem>.Instance.WCF.Recipe.LoadRecipe(ModuleNameString.ToEnum(chamId),
                receipeName);
        }

        /// <summary>
        /// Returns the service's two-string tuple for the recipe currently in use by the chamber.
        /// The pair is not unpacked or interpreted here.
        /// </summary>
        public Tuple<string,string> LoadRunTimeRecipeInfo(string chamId)
        {
            return Singleton<Triton160UiSystem>.Instance.WCF.Recipe.LoadRunTimeRecipeInfo(ModuleNameString.ToEnum(chamId));
        }

        /// <summary>
        /// includeUsedRecipe is forwarded as given, so filtering is decided by the service.
        /// </summary>
        public IEnumerable<string> GetRecipes(string chamId, bool includeUsedRecipe)
        {
            return Singleton<Triton160UiSystem>.Instance.WCF.Recipe.GetRecipes(ModuleNameString.ToEnum(chamId),
                includeUsedRecipe);
        }

        public bool DeleteRecipe(string chamId, string recipeName)
        {
            return Singleton<Triton160UiSystem>.Instance.WCF.Recipe.DeleteRecipe(ModuleNameString.ToEnum(chamId),
                recipeName);
        }

        /// <summary>
        /// SaveAsRecipe and SaveRecipe take the same arguments but call different service
        /// operations, so callers choose the behaviour by which one they call.
        /// </summary>
        public bool SaveAsRecipe(string chamId, string recipeName, string recipeContent)
        {
            return Singleton<Triton160UiSystem>.Instance.WCF.Recipe.SaveAsRecipe(ModuleNameString.ToEnum(chamId),
                recipeName, recipeContent);
        }

        public bool SaveRecipe(string chamId, string recipeName, string recipeContent)
        {
            return Singleton<Triton160UiSystem>.Instance.WCF.Recipe.SaveRecipe(ModuleNameString.ToEnum(chamId),
                recipeName, recipeContent);
        }

        /// <summary>
        /// Both folder arguments go through unchanged, so any path rules are applied by the
        /// service.
        /// </summary>
        public bool MoveRecipeFile(string chamId, string folderName, string tragetFolderName)
        {
            return Singleton<Triton160UiSystem>.Instance.WCF.Recipe.MoveRecipeFile(ModuleNameString.ToEnum(chamId),
                folderName, tragetFolderName);
        }

        public bool RenameRecipe(string chamId, string oldName, string newName)
        {
            return Singleton<Triton160UiSystem>.Instance.WCF.Recipe.RenameRecipe(ModuleNameString.ToEnum(chamId),
                oldName, newName);
        }

        public bool CreateFolder(string chamId, string folderName)
        {
            return Singleton<Triton160UiSystem>.Instance.WCF.Recipe.CreateFolder(ModuleNameString.ToEnum(chamId),
                folderName);
        }

        public bool DeleteFolder(string chamId, string foldName)
        {
            return Singleton<Triton160UiSystem>.Instance.WCF.Recipe.DeleteFolder(ModuleNameString.ToEnum(chamId),
                foldName);
        }

        /// <summary>
        /// Returns the recipe list as an XML string rather than the name list that GetRecipes
        /// returns.
        /// </summary>
        public string GetXmlRecipeList(string chamId, bool includingUsedRecipe)
        {
            return Singleton<Triton160UiSystem>.Instance.WCF.Recipe.GetXmlRecipeList(ModuleNameString.ToEnum(chamId),
                includingUsedRecipe);
        }

        public bool RenameFolder(string chamId, string oldName, string newName)
        {
            return Singleton<Triton160UiSystem>.Instance.WCF.Recipe.RenameFolder(ModuleNameString.ToEnum(chamId),
                oldName, newName);
        }

        /// <summary>
        /// Returns the format description as XML text from the service for the given chamber.
        /// </summary>
        public string GetRecipeFormatXml(string chamId)
        {
            return Singleton<Triton160UiSystem>.Instance.WCF.Recipe.GetRecipeFormatXml(ModuleNameString.ToEnum(chamId));
        }

        public string GetRecipeTemplate(string chamId)
        {
            return Singleton<Triton160UiSystem>.Instance.WCF.Recipe.GetRecipeTemplate(ModuleNameString.ToEnum(chamId));
        }
    }
}
