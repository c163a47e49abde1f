/*
 * Declares the recipe and folder operations the UI can call, each scoped to one chamber by an id
 * passed first. Recipes are named by string and their contents passed as strings. The recipe list,
 * the recipe format and a template also come back as strings, and the list can optionally include
 * used recipes.
 */
using System;
using System.Collections.Generic;

namespace Triton160.UI.ViewModel
{
    /// <summary>
    /// The recipe and folder operations that the recipe editor calls.
    /// </summary>
    interface IUiRecipeManager
    {
        /// <summary>
        /// directly load the recipe into equipment running time. this function support used by recipe selector 
        /// instead of process module, system has extra additional recipe file object to manage process module recipe file
        /// </summary>
        /// <param name="receipeName"></param>
        string LoadRecipe(string chamId, string receipeName);

        /// <summary>
        /// when application restart, it should left the current recipe name and information in application running.
        /// </summary>
        Tuple<string, string> LoadRunTimeRecipeInfo(string chamId);

        /// <summary>
        /// Get all recipes of a chamber
        /// </summary>
        /// <param name="includeUsedRecipe">included the used recipe in GetRecipes </param>
        IEnumerable<string> GetRecipes(string chamId, bool includeUsedRecipe);

        /// <summary>
        /// delete a run time recipe.
        /// </summary>
        /// <param name="recipeName"></param>
        bool DeleteRecipe(string chamId, string recipeName);

        bool SaveAsRecipe(string chamId, string recipeName, string recipeContent);



        /// <summary>
        /// save the run time recipe.
        /// </summary>
        /// <param name="recipeName"></param>
        /// <param name="recipeContent"></param>
        bool SaveRecipe(string chamId, string recipeName, string recipeContent);

        /// <summary>
        /// move a recipe to another folder.
        /// </summary>
        /// <param name="folderName"></param>
        /// <param name="tragetFolderName"></param>
        bool MoveRecipeFile(string chamId, string folderName, string tragetFolderName);

        bool RenameRecipe(string chamId, string oldName, string newName);

        bool CreateFolder(string chamId, string folderName);

        bool DeleteFolder(string chamId, string foldName);

        /// <summary>
        /// This is the XML counterpart of GetRecipes: it takes the same chamber id and used-recipe
        /// flag, but returns one string instead of a sequence of names.
        /// </summary>
        string GetXmlRecipeList(string chamId, bool includingUsedRecipe);

        bool RenameFolder(string chamId, string oldName, string newName);

        /// <summary>
        /// Both this and GetRecipeTemplate take only a chamber id, so the format and the template
        /// are looked up per chamber, not per recipe.
        /// </summary>
        string GetRecipeFormatXml(string chamId);

        string GetRecipeTemplate(string chamId);
    }

}
