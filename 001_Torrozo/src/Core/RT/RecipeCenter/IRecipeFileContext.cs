using System.Collections.Generic;

namespace Torrozo.Core.RT.RecipeCenter
{
    /// <summary>
    /// What a product gives the recipe store: its recipe format, its template for a new recipe
    /// and its check of a recipe's content.
    /// </summary>
    public interface IRecipeFileContext
    {
        string GetRecipeFormatXml(string module);

        string GetRecipeTemplate(string module);

        /// <summary>
        /// False with the reasons (each a complete line) when the content cannot run.
        /// </summary>
        bool CheckRecipe(string module, string content, out List<string> reasons);
    }
}
