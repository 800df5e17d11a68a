/*
 * Shows a modal file chooser and reports the chosen file through Helper's static fields.
 * ShowDialogEx sets isCancel, picks the starting folder, and splits Filter into the types
 * drop-down and a matching pattern list. Its first listing comes from ShowFolder, called directly
 * or through the types handler. ShowFolder rebuilds the folder drop-down from the path's ancestors
 * and fills the list with sorted subfolders, then sorted matching files. Changing the filter
 * entry, toggling thumbnails or creating a folder re-lists current, and picking an ancestor lists
 * that ancestor. OpenSelected, reached by item activation or OK, either descends into a folder or
 * stores the file's path and closes with OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DalvoRa;
namespace NETCFOpenFileDialog.Dialogs
{
    /// <summary>
    /// The open-file window: lists a folder's subfolders, then its files that match the chosen filter
    /// entry, and reports the chosen file through Helper.selected_filename and Helper.isCancel.
    /// </summary>
    class MainWindow : Form
    {
        /// <summary>
        /// Holds description|pattern pairs. An odd trailing part is dropped, so "Text|*.txt|All"
        /// gives one entry.
        /// </summary>
        public string Filter = string.Empty;
        /// <summary>
        /// When empty, ShowDialogEx starts at the directory separator as a path, which is the root.
        /// </summary>
        public string DefaultPath = string.Empty;
        internal ComboBox folders = new ComboBox();
        internal ListView list = new ListView();
        internal ComboBox types = new ComboBox();
        internal Button ok = new Button();
        internal Button cancel = new Button();
        internal MenuItem newFolder = new MenuItem("New folder");
        internal MenuItem thumbnails = new MenuItem("Thumbnails");
        /// <summary>
        /// AddItem stores indexes from this cache, and its ImageList becomes the list's
        /// SmallImageList.
        /// </summary>
        private ShellIconCache icons = new ShellIconCache(ShellIconCache.IconSize.Details);
        /// <summary>
        /// Kept parallel to types.Items, so entry i of the drop-down selects patterns[i].
        /// </summary>
        private List<string> patterns = new List<string>();
        // The folder shown and each folder above it, root first, as the folder drop-down lists them.
        private List<DirectoryInfo> parents = new List<DirectoryInfo>();
        /// <summary>
        /// ShowDialogEx sets this before any listing, and ShowFolder replaces it with the folder's
        /// full name.
        /// </summary>
        private string current;

        public MainWindow()
        {
            ClientSize = new Size(480, 320);
            folders.DropDownStyle = ComboBoxStyle.DropDownList;
            folders.Dock = DockStyle.Top;
            folders.SelectedIndexChanged += delegate
            {
                // ShowFolder ends by selecting the last entry, which is current, so this check
                // stops that selection from listing the folder again. It also skips an index of
                // -1.
                if (folders.SelectedIndex >= 0 && parents[folders.SelectedIndex].FullName != current)
                    ShowFolder(parents[folders.SelectedIndex].FullName);
            };
            list.View = View.Details;
            list.FullRowSelect = true;
            list.MultiSelect = false;
            list.Dock = DockStyle.Fill;
            list.SmallImageList = icons.ImageList;
            list.Columns.Add("Name", 240, HorizontalAlignment.Left);
            list.Columns.Add("Size", 70, HorizontalAlignment.Right);
            list.Columns.Add("Type", 140, HorizontalAlignment.Left);
            list.ItemActivate += delegate { OpenSelected(); };
            types.DropDownStyle = ComboBoxStyle.DropDownList;
            types.Dock = DockStyle.Fill;
            // ShowDialogEx setting SelectedIndex to 0 also lands here, and that produces the first
            // listing when Filter has entries.
            types.SelectedIndexChanged += delegate { ShowFolder(current); };
            ok.Text = "OK";
            ok.Dock = DockStyle.Right;
            // OK sets no DialogResult, so the window closes only when OpenSelected chooses a file.
            ok.Click += delegate { OpenSelected(); };
            cancel.Text = "Cancel";
            cancel.Dock = DockStyle.Right;
            cancel.DialogResult = DialogResult.Cancel;
            CancelButton = cancel;
            Panel bottom = new Panel();
            bottom.Height = 24;
            bottom.Dock = DockStyle.Bottom;
            bottom.Controls.AddRange(new Control[] { types, ok, cancel });
            Controls.AddRange(new Control[] { list, folders, bottom });
            newFolder.Click += delegate { NewFolder(); };
            thumbnails.Click += delegate
            {
                // After the toggle the folder is re-listed, so every item asks the cache for its
                // icon again under the new setting.
                thumbnails.Checked = !thumbnails.Checked;
                icons.AllowThumbnails = thumbnails.Checked;
                ShowFolder(current);
            };
            Menu = new MainMenu(new MenuItem[] { new MenuItem("Menu", new MenuItem[] { newFolder, thumbnails }) });
        }

        /// <summary>
        /// Shows the window modally. Helper.isCancel stays true unless a file is chosen.
        /// </summary>
        public void ShowDialogEx()
        {
            // Set before showing, so closing any way other than choosing a file reports cancel.
            Helper.isCancel = true;
            // A relative DefaultPath is allowed here, because ShowFolder normalizes it through
            // DirectoryInfo.FullName.
            current = DefaultPath.Length == 0 ? Path.DirectorySeparatorChar.ToString() : DefaultPath;
            // Filter holds description|pattern pairs; a pattern may hold several, separated by ';'.
            string[] parts = Filter.Split('|');
            // "Text files|*.txt|All files|*.*" splits into 4 parts, so i takes 0 and 2 and adds
            // two entries.
            for (int i = 0; i + 1 < parts.Length; i += 2)
            {
                types.Items.Add(parts[i]);
                patterns.Add(parts[i + 1]);
            }
            // Selecting entry 0 raises the types handler, which lists the folder. With no entries
            // the folder is listed directly, using pattern "*".
            if (types.Items.Count > 0)
                types.SelectedIndex = 0;
            else
                ShowFolder(current);
            // Blocks until DialogResult is set by OpenSelected or by the cancel button.
            ShowDialog();
        }

        private void ShowFolder(string path)
        {
            DirectoryInfo dir = new DirectoryInfo(path);
            current = dir.FullName;
            // Both are rebuilt together, so index i in the drop-down and in parents names the same
            // folder.
            parents.Clear();
            folders.Items.Clear();
            // Walks up to the root, inserting at the front. For C:\a\b this gives [C:\, a, b].
            for (DirectoryInfo d = dir; d != null; d = d.Parent)
                parents.Insert(0, d);
            for (int i = 0; i < parents.Count; i++)
                folders.Items.Add(Helper.PadLeft(i, "  ") + parents[i].Name);
            folders.SelectedIndex = parents.Count - 1;

            list.BeginUpdate();
            list.Items.Clear();
            // Subfolders are listed whatever filter entry is chosen.
            string[] dirs = Directory.GetDirectories(current);
            Array.Sort(dirs);
            foreach (string d in dirs)
                AddItem(d, string.Empty, string.Empty);
            List<string> files = new List<string>();
            string pattern = types.SelectedIndex < 0 ? "*" : patterns[types.SelectedIndex];
            // Each ';'-separated pattern is trimmed and queried on its own. A file matched by two
            // patterns is added only once.
            foreach (string p in pattern.Split(';'))
                foreach (string f in Directory.GetFiles(current, p.Trim()))
                    if (!files.Contains(f))
                        files.Add(f);
            files.Sort();
            foreach (string f in files)
                AddItem(f, FileHelper.ToByteString(new FileInfo(f).Length), Helper.getMimeType(f));
            list.EndUpdate();
        }

        private void AddItem(string path, string size, string type)
        {
            ListViewItem item = new ListViewItem(new string[] { Path.GetFileName(path), size, type });
            item.ImageIndex = icons[path];
            // The full path is kept in Tag, and OpenSelected reads it back.
            item.Tag = path;
            list.Items.Add(item);
        }

        // Activating an item, or OK: a folder is listed, a file is chosen and closes the window.
        private void OpenSelected()
        {
            // With nothing selected, OK does nothing and the window stays open.
            if (list.SelectedItems.Count == 0)
                return;
            string path = (string)list.SelectedItems[0].Tag;
            // A folder is entered instead of chosen, and the window stays open.
            if (Directory.Exists(path))
            {
                ShowFolder(path);
                return;
            }
            // The result is written before DialogResult is set, because setting it ends the modal
            // loop in ShowDialog.
            Helper.selected_filename = path;
            Helper.isCancel = false;
            DialogResult = DialogResult.OK;
        }

        private void NewFolder()
        {
            // An empty name is ignored. The shared FolderDialog clears its box each time it is
            // shown.
            if (Helper.folderdlg.ShowDialog(this) == DialogResult.OK && Helper.folderdlg.FolderName.Length > 0)
            {
                // The typed name is taken as relative to the shown folder, and the folder is
                // re-listed so the new entry appears.
                Directory.CreateDirectory(Path.Combine(current, Helper.folderdlg.FolderName));
                ShowFolder(current);
            }
        }
    }
}
