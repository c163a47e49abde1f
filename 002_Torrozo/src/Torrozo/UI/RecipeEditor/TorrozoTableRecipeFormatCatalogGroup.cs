using Torrozo.Core.UI.MVVM;

namespace Torrozo.UI.RecipeEditor
{
    /// <summary>
    /// A group of a table recipe format (RecipeFormat.xml's TableRecipeFormat/Catalog/Group): its
    /// name, whether its rows may be edited and whether the editor shows them expanded.
    /// </summary>
    public class TorrozoTableRecipeFormatCatalogGroup : ViewModelBase
    {
        private bool _isExpanded = true;

        public string DisplayName { get; set; }

        public bool HasPermission { get; set; }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                InvokePropertyChanged("IsExpanded");
            }
        }
    }
}
