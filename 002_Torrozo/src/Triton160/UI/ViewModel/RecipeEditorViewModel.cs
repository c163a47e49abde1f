/*
 * View model for the recipe editor of one chamber. Every file operation is forwarded to an
 * IUiRecipeManager, always tagged with the chamber id given to the constructor. The grid binds to
 * a single RecipeTable, which is exposed both as the rows and as the head, and the commands run
 * undo, redo, grouping, export and saving on that same table. Opening a recipe sets
 * CurrentRecipeName before loading the XML into the table against the chamber's recipe format. The
 * template XML supplies step permissions and the recipe version. Barcode settings come from a
 * config cache that is filled only when UpdateAllConfig polls the server.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Torrozo.Core.UI.MVVM;
using Torrozo.Triton160.UI;
using Torrozo.UI.RecipeEditor;
using Torrozo.Core.RT.RecipeCenter;
using Torrozo.Core.RT.Log;
using Torrozo.Core.RT.SCCore;
using DataAnalysisControl;
using Torrozo.Core.RT.DataCenter;
using Torrozo.Core.Util;

namespace Triton160.UI.ViewModel
{
    class RecipeEditorViewModel : ViewModelBase
    {
        //Command
        public ICommand OpenLocalRecipeCommand { get; set; }
        public ICommand RightClickCommand { get; set; }
        public ICommand RecipeHelpDocCommand { get; set; }
        public ICommand SaveRecipeCommand { get; set; }
        public ICommand UndoCommand { get; set; }
        public ICommand RedoCommand { get; set; }
        public ICommand ExpandGroupCommand { get; set; }
        public ICommand CollapseGroupCommand { get; set; }
        public ICommand ToggleHideSameCommand { get; set; }
        public ICommand RecipeExport2ExcelCommand { get; set; }
        public ICommand ShowDetailedErrInfoCommand { get; set; }
        public ICommand EditRecipeInfoCommand { get; set; }

        public Visibility SingleAppElementVisibility { get; set; }
        public Visibility RecipeInfoTextVisibility { get; set; }
        public bool IsUndoEnabled { get; set; }
        public bool IsRedoEnabled { get; set; }
        //绑定属性
        public object RecipeHead { get; set; }
        public string Errors { get; set; }

        public string RecipeInfo { get; set; }

        public ObservableCollection<RecipeRow> RecipeRows { get; set; }

        /// <summary>
        /// Config cache holding only the keys registered in the constructor. IsBarcodeEnabled reads
        /// it, so it shows the default values until UpdateAllConfig has run.
        /// </summary>
        private SCValue _config = new SCValue();
        public Visibility IsBarcodeVisibility { get; set; }
        private string _currentRecipeName = string.Empty;
        private IUiRecipeManager _recipeManager;
        private string _chamberId;
        /// <summary>
        /// One table instance backs RecipeRows, RecipeHead and all table commands, so edits, undo
        /// and loads show up directly in the bound grid.
        /// </summary>
        private readonly RecipeTable _table = new RecipeTable();

        public RecipeEditorViewModel(IUiRecipeManager recipeManager, string chamberId)
        {
            this._recipeManager = recipeManager;
            this._chamberId = chamberId;
            RecipeRows = _table;
            RecipeHead = _table.Head;
            OpenLocalRecipeCommand = new DelegateCommand<string>(OpenLocalRecipe);
            // A right-click passes its string parameter straight to the table's step editor.
            RightClickCommand = new DelegateCommand<string>(_table.EditSteps);
            RecipeHelpDocCommand = new DelegateCommand<object>(o => MessageBox.Show(_table.HelpText));
            // Saving is available only once a recipe has been opened and its name is non-empty.
            SaveRecipeCommand = new DelegateCommand<object>(SaveCurrentRecipe, o => CurrentRecipeName != "");
            // CanUndo and CanRedo are read each time WPF re-queries the command, so the buttons
            // follow the table's history.
            UndoCommand = new DelegateCommand<object>(o => _table.Undo(), o => _table.CanUndo);
            RedoCommand = new DelegateCommand<object>(o => _table.Redo(), o => _table.CanRedo);
            ExpandGroupCommand = new DelegateCommand<object>(o => _table.ExpandGroups(true));
            CollapseGroupCommand = new DelegateCommand<object>(o => _table.ExpandGroups(false));
            ToggleHideSameCommand = new DelegateCommand<object>(o => _table.ToggleHideSame());
            RecipeExport2ExcelCommand = new DelegateCommand<string>(_table.Export);
            ShowDetailedErrInfoCommand = new DelegateCommand<object>(o => MessageBox.Show(Errors));
            EditRecipeInfoCommand = new DelegateCommand<object>(EditRecipeInfo);
            // This key list decides what UpdateAllConfig asks the server for.
            _config.SetKeys(new List<string>()
            {
                "BarcodeConfig_EnableBarcode",
            });
        }

        private void OpenLocalRecipe(string name)
        {
            // The name is set first so the save command becomes available. It is set even if the
            // load then reports errors.
            CurrentRecipeName = name;
            // The chamber's format XML and the recipe content both come from the manager. The
            // table's load messages go to Errors, which ShowDetailedErrInfoCommand displays.
            Errors = _table.Load(RecipeFormat, LoadRecipe(name));
        }

        private void SaveCurrentRecipe(object param)
        {
            // The whole table is serialised to XML and saved under the current name. The manager
            // returning false shows the localised "RecipeEditorView_Failed" text.
            if (!SaveRecipe(CurrentRecipeName, _table.ToXml()))
                MessageBox.Show(Application.Current.TryFindResource("RecipeEditorView_Failed") as string);
        }

        /// <summary>
        /// Shows or hides the recipe info text.
        /// </summary>
        private void EditRecipeInfo(object param)
        {
            // The default Visibility value is Visible, so the first call collapses the text. Any
            // state other than Visible, Hidden included, becomes Visible.
            RecipeInfoTextVisibility = RecipeInfoTextVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            InvokePropertyChanged("RecipeInfoTextVisibility");
        }

        public string RecipeTemplate
        {
            // Fetched from the manager on every read, without caching. RecipePermission and
            // RecipeVersion each fetch it again.
            get { return _recipeManager.GetRecipeTemplate(_chamberId); }
        }

        public bool IsBarcodeEnabled
        {
            get { return _config.BarcodeConfig.EnableBarcode; }
        }

        /// <summary>
        /// 返回配方中是否定义了步骤的权限
        /// </summary>
        public Dictionary<string, TorrozoTableRecipeFormatCatalogGroup> RecipePermission
        {
            // Builds a map from step name to permission group out of the template's
            // TableRecipeData/Step nodes. Steps named "mos" in any letter case are skipped.
            // Malformed XML, a Step missing Name or Permission, or two steps with the same name
            // throws. That exception is logged, and an empty dictionary is returned, not a partial
            // one.
            get
            {
                Dictionary<string, TorrozoTableRecipeFormatCatalogGroup> dic;
                try
                {
                    var sTemplate = RecipeTemplate;
                    var xmlDocument = new System.Xml.XmlDocument();
                    // With no resolver, resources the template refers to are not fetched while
                    // loading.
                    xmlDocument.XmlResolver = null;
                    xmlDocument.LoadXml(RecipeTemplate);
                    dic = new Dictionary<string, TorrozoTableRecipeFormatCatalogGroup>();
                    // The path is relative to the document, so the root element must be
                    // TableRecipeData.
                    var nodes = xmlDocument.SelectNodes("TableRecipeData/Step");
                    foreach (System.Xml.XmlNode step in nodes)
                    {
                        var torrozoTableRecipeFormatCatalogGroup = new TorrozoTableRecipeFormatCatalogGroup();
                        if (step.Attributes["Name"].Value.ToLower() != "mos")
                        {
                            torrozoTableRecipeFormatCatalogGroup.DisplayName = step.Attributes["Name"].Value;
                            var hasPermission = false;
                            // TryParse leaves false on failure. Permission="True" grants the step,
                            // while "yes" or "1" yields HasPermission false.
                            bool.TryParse(step.Attributes["Permission"].Value, out hasPermission);
                            torrozoTableRecipeFormatCatalogGroup.HasPermission = hasPermission;
                            dic.Add(torrozoTableRecipeFormatCatalogGroup.DisplayName,
                                torrozoTableRecipeFormatCatalogGroup);
                        }
                    }

                    return dic;
                }
                catch (Exception ex)
                {
                    LOG.Write(ex);
                }

                return new Dictionary<string, TorrozoTableRecipeFormatCatalogGroup>();
            }
        }

        public string RecipeVersion()
        {
            string version;
            try
            {
                var xmlDocument = new System.Xml.XmlDocument();
                xmlDocument.XmlResolver = null;
                xmlDocument.LoadXml(RecipeTemplate);
                // Reads the RecipeVersion attribute of the template's root element. A missing
                // attribute, or a template that can't be parsed, is logged and yields "1.0".
                version = xmlDocument.DocumentElement.Attributes["RecipeVersion"].Value;
            }
            catch (Exception ex)
            {
                LOG.Write(ex);
                version = "1.0";
            }

            return version;
        }

        public string RecipeFormat
        {
            get { return _recipeManager.GetRecipeFormatXml(_chamberId); }
        }

        public IEnumerable<string> RecipeNames
        {
            get { return _recipeManager.GetRecipes(_chamberId, true); }
        }

        public string CurrentRecipeName
        {
            get { return this._currentRecipeName; }
            set
            {
                // The change event is raised even when the value is unchanged, so bound controls
                // and the save command's state are refreshed on every set.
                if (value != this._currentRecipeName)
                    this._currentRecipeName = value;
                InvokePropertyChanged("CurrentRecipeName");
            }
        }

        /// <summary>
        /// This method and the ones below it forward to the recipe manager, each passing this view
        /// model's chamber id first.
        /// </summary>
        public string LoadRecipe(string receipeName)
        {
            return _recipeManager.LoadRecipe(_chamberId, receipeName);
        }

        public IEnumerable<string> GetRecipes()
        {
            // Same query as RecipeNames, given as a method.
            return _recipeManager.GetRecipes(_chamberId, true);
        }

        public bool MoveRecipeFile(string folderName, string tragetFolderName)
        {
            return _recipeManager.MoveRecipeFile(_chamberId, folderName, tragetFolderName);
        }

        public bool DeleteRecipe(string recipeName)
        {
            return _recipeManager.DeleteRecipe(_chamberId, recipeName);
        }

        public bool SaveRecipe(string recipeName, string recipeContent)
        {
            return _recipeManager.SaveRecipe(_chamberId, recipeName, recipeContent);
        }

        public bool SaveAsRecipe(string recipeName, string recipeContent)
        {
            return _recipeManager.SaveAsRecipe(_chamberId, recipeName, recipeContent);
        }

        public bool RenameRecipe(string oldName, string newName)
        {
            return _recipeManager.RenameRecipe(_chamberId, oldName, newName);
        }

        public bool CreateFolder(string folderName)
        {
            return _recipeManager.CreateFolder(_chamberId, folderName);
        }


        public string GetXmlRecipeList()
        {
            // A null list from the manager becomes "", so callers always receive a string.
            return _recipeManager.GetXmlRecipeList(_chamberId, true) ?? "";
        }


        public bool DeleteFolder(string foldName)
        {
            return _recipeManager.DeleteFolder(_chamberId, foldName);
        }

        public bool RenameFolder(string oldName, string newName)
        {
            return _recipeManager.RenameFolder(_chamberId, oldName, newName);
        }


        public void UpdateAllConfig()
        {
            // Sends the registered keys to the server's PollConfig over WCF and stores the values
            // returned. No property change is raised for IsBarcodeEnabled here.
            _config.Update(
                Singleton<Triton160UiSystem>.Instance.WCF.Query.PollConfig(_config.GetKeys())
            );
        }
    }
}
