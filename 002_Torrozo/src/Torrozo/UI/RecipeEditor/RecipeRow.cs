using System.Collections.ObjectModel;
using Torrozo.Core.UI.MVVM;

namespace Torrozo.UI.RecipeEditor
{
    /// <summary>
    /// One parameter of a table recipe (a Step of the recipe format, e.g. "Rf.SetPower") with its
    /// value in each step of the recipe, as text; or, for the recipe's head, one attribute with
    /// one value.
    /// </summary>
    public class RecipeRow : ViewModelBase
    {
        private bool _isVisible = true;

        public RecipeRow()
        {
            Values = new ObservableCollection<string>();
        }

        /// <summary>
        /// The attribute name in the recipe's Step (or head) element.
        /// </summary>
        public string ControlName { get; set; }

        public string DisplayName { get; set; }

        public string Unit { get; set; }

        /// <summary>
        /// The format's InputType, e.g. NumInput, TimeInput, TextInput, ReadOnly.
        /// </summary>
        public string InputType { get; set; }

        /// <summary>
        /// The format's value for a new step, or for a step that lacks the parameter.
        /// </summary>
        public string Default { get; set; }

        public TorrozoTableRecipeFormatCatalogGroup Group { get; set; }

        /// <summary>
        /// Not editable: a read-only input type or a group without permission.
        /// </summary>
        public bool IsReadOnly
        {
            get { return InputType == "ReadOnly" || (Group != null && !Group.HasPermission); }
        }

        public ObservableCollection<string> Values { get; private set; }

        /// <summary>
        /// False while the editor hides the rows whose value is the same in every step.
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                InvokePropertyChanged("IsVisible");
            }
        }
    }
}
