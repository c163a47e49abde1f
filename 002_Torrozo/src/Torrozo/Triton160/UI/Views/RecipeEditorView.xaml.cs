/*
 * Code-behind of the recipe editor. It makes RecipeEditorViewModel with the UI's recipe manager
 * for the Triton160 recipe store, fills the recipe tree from the store's XML list when the view
 * is shown and after each change, and makes one column per step whenever the recipe table is
 * reset. The actions on the tree take the selected recipe or folder and the name typed below it.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Win32;
using Torrozo.Triton160.UI.ViewModel;
using Torrozo.UI.RecipeEditor;
using Triton160.UI.ViewModel;

namespace Torrozo.Triton160.UI.Views
{
    public partial class RecipeEditorView : UserControl
    {
        /// <summary>
        /// The recipe store RunRecipe loads from.
        /// </summary>
        private const string ChamberId = "Triton160";

        private readonly RecipeEditorViewModel _vm;
        private readonly RecipeTable _table;

        public RecipeEditorView()
        {
            InitializeComponent();
            _vm = new RecipeEditorViewModel(new UiRecipeManager(), ChamberId);
            _table = (RecipeTable)_vm.RecipeRows;
            _table.CollectionChanged += (sender, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Reset)
                    ShowSteps();
            };
            DataContext = _vm;
            IsVisibleChanged += (sender, e) =>
            {
                if (IsVisible)
                    LoadList();
            };
        }

        private XElement Selected
        {
            get { return treeRecipes.SelectedItem as XElement; }
        }

        private bool IsFileSelected
        {
            get { return Selected != null && Selected.Name == "File"; }
        }

        /// <summary>
        /// The selected folder, or the folder of the selected recipe ("" is the store's own folder).
        /// </summary>
        private string Folder
        {
            get { return Selected == null ? "" : (string)(IsFileSelected ? Selected.Parent : Selected).Attribute("Path"); }
        }

        private string TypedName
        {
            get { return txtName.Text.Trim(); }
        }

        private static string InFolder(string folder, string name)
        {
            return folder == "" ? name : folder + "\\" + name;
        }

        private void LoadList()
        {
            try
            {
                treeRecipes.ItemsSource = XElement.Parse(_vm.GetXmlRecipeList()).Elements();
            }
            catch (XmlException)
            {
                treeRecipes.ItemsSource = null;
            }
        }

        /// <summary>
        /// The step columns after the name and unit columns, one per step of the recipe.
        /// </summary>
        private void ShowSteps()
        {
            while (gridRecipe.Columns.Count > 2)
                gridRecipe.Columns.RemoveAt(2);
            for (int i = 0; i < _table.StepCount; i++)
                gridRecipe.Columns.Add(new DataGridTextColumn() { Header = (i + 1).ToString(), Binding = new Binding("Values[" + i + "]"), MinWidth = 60 });
        }

        /// <summary>
        /// Shows the failure of an action and reads the list again.
        /// </summary>
        private void Done(bool ok)
        {
            if (!ok)
                MessageBox.Show(TryFindResource("RecipeEditorView_Failed") as string);
            LoadList();
        }

        private void ShowErrors(string errors)
        {
            if (!string.IsNullOrEmpty(errors))
                MessageBox.Show(errors);
        }

        private void buttonOpen_Click(object sender, RoutedEventArgs e)
        {
            if (!IsFileSelected)
                return;
            _vm.OpenLocalRecipeCommand.Execute((string)Selected.Attribute("Path"));
            ShowErrors(_vm.Errors);
        }

        /// <summary>
        /// A new recipe from the store's template; it has no name until Save As.
        /// </summary>
        private void buttonNew_Click(object sender, RoutedEventArgs e)
        {
            _vm.CurrentRecipeName = "";
            ShowErrors(_table.Load(_vm.RecipeFormat, _vm.RecipeTemplate));
        }

        private void buttonSaveAs_Click(object sender, RoutedEventArgs e)
        {
            if (TypedName == "")
                return;
            string name = InFolder(Folder, TypedName);
            bool ok = _vm.SaveAsRecipe(name, _table.ToXml());
            if (ok)
                _vm.CurrentRecipeName = name;
            Done(ok);
        }

        private void buttonRename_Click(object sender, RoutedEventArgs e)
        {
            if (Selected == null || TypedName == "")
                return;
            string path = (string)Selected.Attribute("Path");
            string name = InFolder((string)Selected.Parent.Attribute("Path"), TypedName);
            bool ok = IsFileSelected ? _vm.RenameRecipe(path, name) : _vm.RenameFolder(path, name);
            if (ok && path == _vm.CurrentRecipeName)
                _vm.CurrentRecipeName = name;
            Done(ok);
        }

        /// <summary>
        /// Moves the selected recipe into the folder named in the box ("" is the store's own folder).
        /// </summary>
        private void buttonMove_Click(object sender, RoutedEventArgs e)
        {
            if (IsFileSelected)
                Done(_vm.MoveRecipeFile((string)Selected.Attribute("Path"), TypedName));
        }

        private void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            if (Selected == null || MessageBox.Show(string.Format("{0} {1}?", TryFindResource("RecipeEditorView_Delete"), Selected.Attribute("Path").Value),
                "", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;
            string path = (string)Selected.Attribute("Path");
            Done(IsFileSelected ? _vm.DeleteRecipe(path) : _vm.DeleteFolder(path));
        }

        private void buttonNewFolder_Click(object sender, RoutedEventArgs e)
        {
            if (TypedName != "")
                Done(_vm.CreateFolder(InFolder(Folder, TypedName)));
        }

        private void buttonExport_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new SaveFileDialog() { DefaultExt = ".xls", Filter = "Excel|*.xls", FileName = _vm.CurrentRecipeName.Replace('\\', '_') };
            if (dlg.ShowDialog() == true)
                _vm.RecipeExport2ExcelCommand.Execute(dlg.FileName);
        }

        /// <summary>
        /// The step number and the rows of a group without permission are not edited.
        /// </summary>
        private void gridRecipe_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            e.Cancel = ((RecipeRow)e.Row.Item).IsReadOnly;
        }
    }
}
