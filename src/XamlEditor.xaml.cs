/*
 * Edits a XAML form file in a Syncfusion edit control, in a window owned by the main window. The
 * constructor and the open command load the text, a text-change handler marks the document dirty,
 * and saving writes the whole editor text back as UTF-8. Loading through LoadFile and every save
 * store the path in the registry under XAML_FILE. Closing with unsaved changes offers to save
 * first.
 */
using Syncfusion.Windows.Edit;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
namespace PelneRix
{
    public partial class XamlEditor : Window
    {
        protected bool bDirty = false;
        protected string FileName = "";
        /// <summary>
        /// C-tor.
        /// </summary>
        public XamlEditor(string fileName)
        {
            FileName = fileName;
            InitializeComponent();
            this.Owner = mg.Main;
            UpdateTitle();
            long FileLength = 0;
            // A missing or unreadable file leaves the length at 0, so it goes through LoadFile,
            // which reports a file that does not exist.
            try
            {
                FileInfo fi = new FileInfo(FileName);
                FileLength = fi.Length;
            }
            catch { }
            // A non-empty file becomes the control's document source; this path does not record
            // the file in the registry.
            if (FileLength > 0)
            {
                ScriptControl.DocumentSource = FileName;
            }
            else
            {
                LoadFile();
            }
            // The constructor starts clean whatever changes the load raised.
            bDirty = false;
        }
        /// <summary>
        /// Loads a file into the code editor.
        /// </summary>
        protected void LoadFile()
        {
            if (!File.Exists(FileName))
            {
                mg.Message(Properties.Resources.FileDoesNotExist + "(" + FileName + ")");
            }
            else
            {
                ScriptControl.LoadFile(FileName);
                mg.RegistryWriteStr(RegKey.XAML_FILE, FileName);
            }
        }
        public bool WasChanged() { return bDirty; }
        protected void UpdateTitle()
        {
            Title = Properties.Resources.XamlEditor + ":" + FileName;
        }
        protected void MySaveFile()
        {
            // The dirty flag is cleared and the path recorded only after SaveFile returns, so a
            // write that throws leaves the flag set.
            SaveFile(FileName);
            bDirty = false;
            mg.RegistryWriteStr(RegKey.XAML_FILE, FileName);
            UpdateTitle();
        }
        protected void SaveFile(string fileName)
        {
            LineItemsCollection lines = ScriptControl.Lines;
            int NumLines = lines.Count;
            // An editor with no lines writes nothing, leaving any existing file untouched.
            if (NumLines > 0)
            {
                // The last line's length marks the end column, so the selection covers all the
                // text; it is then cleared so no selection stays visible.
                int NumCols = lines[NumLines - 1].ToString().Length;
                ScriptControl.SelectLines(0, NumLines, 0, NumCols);
                string s = ScriptControl.SelectedText;
                ScriptControl.SelectLines(0, 0, 0, 0);
                // FileMode.Create truncates an existing file, and Flush(true) pushes the bytes to
                // disk before the stream closes.
                using (FileStream file = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite))
                {
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(s);
                    file.Write(bytes, 0, bytes.Length);
                    file.Flush(true);
                }
            }
        }
        private void OnExit(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void OnSaveAs(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Title = Properties.Resources.SaveAsTitle;
            dlg.DefaultExt = "xaml";
            dlg.InitialDirectory = new FileInfo(FileName).Directory.FullName;
            dlg.FileName = new FileInfo(FileName).Name;
            if (dlg.ShowDialog() == true)
            {
                FileName = dlg.FileName;
                MySaveFile();
            }
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            if (bDirty)
            {
                // The prompt returns true only on OK; either way the window still closes, because
                // e.Cancel is never set.
                if (mg.Message(Properties.Resources.SaveXamlPrompt, true))
                    MySaveFile();
            }
            base.OnClosing(e);
        }
        private void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bDirty = true;
        }
        private void OnSave(object sender, RoutedEventArgs e)
        {
            MySaveFile();
        }
        private void OnOpen(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "XAML FORM (*.xaml)|*.xaml";
            if (dlg.ShowDialog() == true)
            {
                FileName = dlg.FileName;
                LoadFile();
                UpdateTitle();
                // Loading the text raises TextChanged, so the dirty flag is cleared after the load.
                bDirty = false;
            }
        }
    }
}
