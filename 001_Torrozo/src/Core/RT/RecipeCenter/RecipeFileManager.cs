using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Torrozo.Core.RT.Log;

namespace Torrozo.Core.RT.RecipeCenter
{
    /// <summary>
    /// The recipe files of each module, kept as "Recipes\&lt;module&gt;\&lt;name&gt;.rcp" beside the
    /// program. A recipe name is its path in the module's folder without the extension, with '\'
    /// between folders (e.g. "Etch\Oxide"). The recipes that ran are kept in the module's
    /// "History" folder and are listed and loaded only when used recipes are included.
    /// </summary>
    public class RecipeFileManager
    {
        private const string Extension = ".rcp";
        private const string HistoryFolder = "History";

        private IRecipeFileContext _context;

        public void Initialize(IRecipeFileContext context)
        {
            _context = context;
        }

        /// <summary>
        /// The content, or "" when the file is missing or unreadable, or is a used recipe and
        /// includeUsedRecipe is false.
        /// </summary>
        public string LoadRecipe(string module, string recipeName, bool includeUsedRecipe)
        {
            try
            {
                if (!includeUsedRecipe && IsHistory(recipeName))
                    return "";
                return File.ReadAllText(GetPath(module, recipeName) + Extension);
            }
            catch (Exception ex)
            {
                LOG.Write(ex, string.Format("Load recipe {0} of {1} failed", recipeName, module));
                return "";
            }
        }

        public bool CheckRecipe(string module, string content, out List<string> reasons)
        {
            return _context.CheckRecipe(module, content, out reasons);
        }

        public string GetRecipeFormatXml(string module)
        {
            return _context.GetRecipeFormatXml(module);
        }

        public string GetRecipeTemplate(string module)
        {
            return _context.GetRecipeTemplate(module);
        }

        /// <summary>
        /// The recipe names of the module, sorted.
        /// </summary>
        public IEnumerable<string> GetRecipes(string module, bool includeUsedRecipe)
        {
            string root = GetPath(module, "");
            if (!Directory.Exists(root))
                return new List<string>();
            return Directory.GetFiles(root, "*" + Extension, SearchOption.AllDirectories)
                .Select(f => GetName(root, f))
                .Where(n => includeUsedRecipe || !IsHistory(n))
                .OrderBy(n => n).ToList();
        }

        /// <summary>
        /// The same list as a tree: &lt;Folder Name Path&gt; elements holding &lt;Folder&gt; and
        /// &lt;File Name Path&gt; elements, where Path is the folder or recipe name.
        /// </summary>
        public string GetXmlRecipeList(string module, bool includeUsedRecipe)
        {
            string root = GetPath(module, "");
            XElement list = new XElement("Folder", new XAttribute("Name", module), new XAttribute("Path", ""));
            if (Directory.Exists(root))
                AddFolder(list, root, root, includeUsedRecipe);
            return list.ToString();
        }

        public bool SaveRecipe(string module, string recipeName, string content)
        {
            return Do("Save recipe " + recipeName, () =>
            {
                string path = GetPath(module, recipeName) + Extension;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, content, Encoding.UTF8);
            });
        }

        /// <summary>
        /// Saves under a new name: false when a recipe of that name exists.
        /// </summary>
        public bool SaveAsRecipe(string module, string recipeName, string content)
        {
            return !File.Exists(GetPath(module, recipeName) + Extension) && SaveRecipe(module, recipeName, content);
        }

        /// <summary>
        /// Keeps a copy of a recipe that runs, under its running name in the History folder;
        /// an existing copy of that name is replaced only when overwrite is true.
        /// </summary>
        public void SaveRecipeHistory(string module, string recipeName, string content, bool overwrite)
        {
            string name = HistoryFolder + "\\" + recipeName;
            if (overwrite)
                SaveRecipe(module, name, content);
            else
                SaveAsRecipe(module, name, content);
        }

        public bool DeleteRecipe(string module, string recipeName)
        {
            return Do("Delete recipe " + recipeName, () => File.Delete(GetPath(module, recipeName) + Extension));
        }

        /// <summary>
        /// False when the recipe is missing or the new name is taken.
        /// </summary>
        public bool RenameRecipe(string module, string oldName, string newName)
        {
            return Do("Rename recipe " + oldName, () => File.Move(GetPath(module, oldName) + Extension, GetPath(module, newName) + Extension));
        }

        /// <summary>
        /// Moves the recipe into targetFolderName ("" is the module's own folder), keeping its name.
        /// </summary>
        public bool MoveRecipeFile(string module, string recipeName, string targetFolderName)
        {
            return Do("Move recipe " + recipeName, () =>
            {
                string path = GetPath(module, recipeName) + Extension;
                File.Move(path, Path.Combine(GetPath(module, targetFolderName), Path.GetFileName(path)));
            });
        }

        public bool CreateFolder(string module, string folderName)
        {
            return Do("Create folder " + folderName, () => Directory.CreateDirectory(GetPath(module, folderName)));
        }

        /// <summary>
        /// Deletes the folder with the recipes in it.
        /// </summary>
        public bool DeleteFolder(string module, string folderName)
        {
            return Do("Delete folder " + folderName, () => Directory.Delete(GetPath(module, folderName), true));
        }

        public bool RenameFolder(string module, string oldName, string newName)
        {
            return Do("Rename folder " + oldName, () => Directory.Move(GetPath(module, oldName), GetPath(module, newName)));
        }

        private bool Do(string what, Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception ex)
            {
                LOG.Write(ex, what + " failed");
                return false;
            }
        }

        /// <summary>
        /// The path of a recipe (without extension) or folder name; "" is the module's folder.
        /// </summary>
        private string GetPath(string module, string name)
        {
            string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Recipes", module);
            return name == "" ? root : Path.Combine(root, name.Replace('\\', Path.DirectorySeparatorChar));
        }

        private string GetName(string root, string path)
        {
            string name = path.Substring(root.Length).TrimStart(Path.DirectorySeparatorChar);
            if (name.EndsWith(Extension))
                name = name.Substring(0, name.Length - Extension.Length);
            return name.Replace(Path.DirectorySeparatorChar, '\\');
        }

        private bool IsHistory(string name)
        {
            return name.Split('\\')[0].Equals(HistoryFolder, StringComparison.OrdinalIgnoreCase);
        }

        private void AddFolder(XElement parent, string root, string dir, bool includeUsedRecipe)
        {
            foreach (string sub in Directory.GetDirectories(dir).OrderBy(d => d))
            {
                string name = GetName(root, sub);
                if (!includeUsedRecipe && IsHistory(name))
                    continue;
                XElement folder = new XElement("Folder", new XAttribute("Name", Path.GetFileName(sub)), new XAttribute("Path", name));
                parent.Add(folder);
                AddFolder(folder, root, sub, includeUsedRecipe);
            }
            foreach (string file in Directory.GetFiles(dir, "*" + Extension).OrderBy(f => f))
                parent.Add(new XElement("File", new XAttribute("Name", Path.GetFileNameWithoutExtension(file)), new XAttribute("Path", GetName(root, file))));
        }
    }
}
