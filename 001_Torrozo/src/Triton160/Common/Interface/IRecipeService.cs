using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Torrozo.Triton160.Common.Interface
{
    /// <summary>
    /// The recipe files of a module for the UI's recipe editor and selector; RT's RecipeService
    /// hosts it. Recipe names use '\' between folders.
    /// </summary>
    [ServiceContract]
    public interface IRecipeService
    {
        [OperationContract]
        string LoadRecipe(ModuleName chamId, string recipeName);

        /// <summary>
        /// The running name and content of the recipe PM is running, or two empty strings.
        /// </summary>
        [OperationContract]
        Tuple<string, string> LoadRunTimeRecipeInfo(ModuleName chamId);

        [OperationContract]
        IEnumerable<string> GetRecipes(ModuleName chamId, bool includeUsedRecipe);

        [OperationContract]
        bool DeleteRecipe(ModuleName chamId, string recipeName);

        [OperationContract]
        bool SaveAsRecipe(ModuleName chamId, string recipeName, string recipeContent);

        [OperationContract]
        bool SaveRecipe(ModuleName chamId, string recipeName, string recipeContent);

        /// <summary>
        /// Moves the recipe folderName into the folder tragetFolderName.
        /// </summary>
        [OperationContract]
        bool MoveRecipeFile(ModuleName chamId, string folderName, string tragetFolderName);

        [OperationContract]
        bool RenameRecipe(ModuleName chamId, string oldName, string newName);

        [OperationContract]
        bool CreateFolder(ModuleName chamId, string folderName);

        [OperationContract]
        bool DeleteFolder(ModuleName chamId, string foldName);

        [OperationContract]
        string GetXmlRecipeList(ModuleName chamId, bool includingUsedRecipe);

        [OperationContract]
        bool RenameFolder(ModuleName chamId, string oldName, string newName);

        [OperationContract]
        string GetRecipeFormatXml(ModuleName chamId);

        [OperationContract]
        string GetRecipeTemplate(ModuleName chamId);
    }
}
