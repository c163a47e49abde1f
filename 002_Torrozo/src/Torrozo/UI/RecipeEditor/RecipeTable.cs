using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using ExcelLibrary.SpreadSheet;

namespace Torrozo.UI.RecipeEditor
{
    /// <summary>
    /// The table recipe being edited: one row per parameter of the recipe format (its Steps, in
    /// its groups), one value per step of the recipe, and the head's attributes in Head. Each edit
    /// can be undone. A load, an undo and a change of the step count reset the collection, so the
    /// editor makes its step columns again.
    /// </summary>
    public class RecipeTable : ObservableCollection<RecipeRow>
    {
        private const string StepNo = "StepNo";

        private readonly Stack<string> _undo = new Stack<string>();
        private readonly Stack<string> _redo = new Stack<string>();
        private string _format;
        private XElement _recipe = new XElement("TableRecipeData");
        private string _current;
        private bool _hideSame;

        public RecipeTable()
        {
            Head = new ObservableCollection<RecipeRow>();
        }

        /// <summary>
        /// The attributes of the recipe's head (TableRecipeData), one value each.
        /// </summary>
        public ObservableCollection<RecipeRow> Head { get; private set; }

        public int StepCount { get; private set; }

        /// <summary>
        /// The format's parameters, one line each, for the help.
        /// </summary>
        public string HelpText { get; private set; }

        public bool CanUndo
        {
            get { return _undo.Count > 0; }
        }

        public bool CanRedo
        {
            get { return _redo.Count > 0; }
        }

        /// <summary>
        /// Shows a recipe (its XML content) in the rows of a recipe format (its XML). Returns ""
        /// or, when either cannot be read, the reason; the table is then empty.
        /// </summary>
        public string Load(string format, string content)
        {
            _format = format;
            _undo.Clear();
            _redo.Clear();
            try
            {
                Show(content);
                return "";
            }
            catch (Exception ex)
            {
                Show("<TableRecipeData />");
                return ex.Message;
            }
        }

        /// <summary>
        /// The recipe as XML: the content loaded with the head's and the rows' values.
        /// </summary>
        public string ToXml()
        {
            XElement recipe = new XElement(_recipe);
            foreach (RecipeRow row in Head)
                recipe.SetAttributeValue(row.ControlName, row.Values[0]);
            List<XElement> steps = recipe.Elements("Step").ToList();
            for (; steps.Count > StepCount; steps.RemoveAt(steps.Count - 1))
                steps.Last().Remove();
            while (steps.Count < StepCount)
            {
                XElement step = steps.Count > 0 ? new XElement(steps.Last()) : new XElement("Step");
                recipe.Add(step);
                steps.Add(step);
            }
            for (int i = 0; i < StepCount; i++)
            {
                foreach (RecipeRow row in this)
                    steps[i].SetAttributeValue(row.ControlName, row.Values[i]);
            }
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + Environment.NewLine + recipe;
        }

        /// <summary>
        /// "Add" appends a step with the format's default values; "Remove" removes the last step
        /// (one step always stays).
        /// </summary>
        public void EditSteps(string action)
        {
            if (action == "Remove" && StepCount > 1)
            {
                foreach (RecipeRow row in this)
                    row.Values.RemoveAt(StepCount - 1);
                StepCount--;
            }
            else if (action == "Add")
            {
                foreach (RecipeRow row in this)
                    row.Values.Add(row.ControlName == StepNo ? (StepCount + 1).ToString() : row.Default);
                StepCount++;
            }
            else
                return;
            OnEdited(null, null);
            Reset();
        }

        public void Undo()
        {
            if (CanUndo)
            {
                _redo.Push(_current);
                Show(_undo.Pop());
            }
        }

        public void Redo()
        {
            if (CanRedo)
            {
                _undo.Push(_current);
                Show(_redo.Pop());
            }
        }

        /// <summary>
        /// Hides the rows whose value is the same in every step, or shows them again.
        /// </summary>
        public void ToggleHideSame()
        {
            _hideSame = !_hideSame;
            HideSame();
        }

        public void ExpandGroups(bool expand)
        {
            foreach (TorrozoTableRecipeFormatCatalogGroup group in this.Select(r => r.Group).Distinct())
                group.IsExpanded = expand;
        }

        /// <summary>
        /// Writes the head and the rows to an .xls file: name, unit and the value of each step.
        /// </summary>
        public void Export(string path)
        {
            Worksheet sheet = new Worksheet("Recipe");
            int r = 0;
            foreach (RecipeRow row in Head.Concat(this))
            {
                sheet.Cells[r, 0] = new Cell(row.DisplayName);
                sheet.Cells[r, 1] = new Cell(row.Unit);
                for (int i = 0; i < row.Values.Count; i++)
                    sheet.Cells[r, i + 2] = new Cell(row.Values[i]);
                r++;
            }
            Workbook book = new Workbook();
            book.Worksheets.Add(sheet);
            book.Save(path);
        }

        private void Show(string content)
        {
            XElement recipe = XElement.Parse(content);
            XElement format = XElement.Parse(_format);
            List<XElement> steps = recipe.Elements("Step").ToList();
            List<RecipeRow> rows = new List<RecipeRow>();
            List<string> help = new List<string>();
            foreach (XElement group in format.Descendants("Group"))
            {
                var catalogGroup = new TorrozoTableRecipeFormatCatalogGroup() { DisplayName = (string)group.Attribute("DisplayName"), HasPermission = true };
                foreach (XElement item in group.Elements("Step"))
                {
                    RecipeRow row = new RecipeRow()
                    {
                        ControlName = (string)item.Attribute("ControlName"),
                        DisplayName = (string)item.Attribute("DisplayName"),
                        Unit = (string)item.Attribute("Unit"),
                        InputType = (string)item.Attribute("InputType"),
                        Default = (string)item.Attribute("Default") ?? "",
                        Group = catalogGroup,
                    };
                    foreach (XElement step in steps)
                        row.Values.Add((string)step.Attribute(row.ControlName) ?? row.Default);
                    rows.Add(row);
                    help.Add(string.Join(" ", catalogGroup.DisplayName + " / " + row.DisplayName + ":", row.InputType, row.Unit,
                        item.Attribute("Min") == null ? "" : (string)item.Attribute("Min") + ".." + (string)item.Attribute("Max"),
                        (string)item.Attribute("Options")));
                }
            }

            _recipe = recipe;
            StepCount = steps.Count;
            HelpText = string.Join(Environment.NewLine, help);
            Head.Clear();
            foreach (XAttribute attribute in recipe.Attributes())
            {
                RecipeRow row = new RecipeRow() { ControlName = attribute.Name.LocalName, DisplayName = attribute.Name.LocalName };
                row.Values.Add(attribute.Value);
                row.Values.CollectionChanged += OnEdited;
                Head.Add(row);
            }
            Items.Clear();
            foreach (RecipeRow row in rows)
            {
                row.Values.CollectionChanged += OnEdited;
                Items.Add(row);
            }
            _current = ToXml();
            HideSame();
            Reset();
        }

        /// <summary>
        /// A value was changed in the editor: the recipe before it goes on the undo stack.
        /// </summary>
        private void OnEdited(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e != null && e.Action != NotifyCollectionChangedAction.Replace)
                return;
            _undo.Push(_current);
            _redo.Clear();
            _current = ToXml();
        }

        private void HideSame()
        {
            foreach (RecipeRow row in this)
                row.IsVisible = !_hideSame || row.Values.Distinct().Count() > 1;
        }

        private void Reset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
