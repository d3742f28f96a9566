// A stand-in for Syncfusion's EditControl written for this project (not the vendor's code).
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Syncfusion.Windows.Edit
{
    /// <summary>
    /// A plain text editor: a TextBox with the members PelneRix's XAML editor uses.
    /// </summary>
    public class EditControl : UserControl
    {
        private TextBox m_TextBox = new TextBox();
        private string m_DocumentSource = "";
        private string m_OldText = "";

        /// <summary>
        /// Raised after each change of the text, with the old and new text.
        /// </summary>
        public event PropertyChangedCallback TextChanged;

        public EditControl()
        {
            m_TextBox.AcceptsReturn = true;
            m_TextBox.AcceptsTab = true;
            m_TextBox.FontFamily = new FontFamily("Consolas, Courier New");
            m_TextBox.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            m_TextBox.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            m_TextBox.TextChanged += OnTextBoxTextChanged;
            Content = m_TextBox;
        }

        /// <summary>
        /// The path of the file being edited; setting it loads the file.
        /// </summary>
        public string DocumentSource
        {
            get { return m_DocumentSource; }
            set
            {
                m_DocumentSource = value;
                LoadFile(value);
            }
        }

        /// <summary>
        /// Replaces the text with the content of a file.
        /// </summary>
        public void LoadFile(string path)
        {
            Text = File.ReadAllText(path);
        }

        public string Text
        {
            get { return m_TextBox.Text; }
            set { m_TextBox.Text = value; }
        }

        /// <summary>
        /// The lines of the text as it is now.
        /// </summary>
        public LineItemsCollection Lines
        {
            get { return new LineItemsCollection(Text); }
        }

        public string SelectedText
        {
            get { return m_TextBox.SelectedText; }
        }

        /// <summary>
        /// Selects from column startCol of line startLine to column endCol of line endLine.  Lines
        /// and columns past the end are clamped, so (0, Lines.Count, 0, length of the last line)
        /// selects all the text and (0, 0, 0, 0) selects nothing.
        /// </summary>
        public void SelectLines(int startLine, int endLine, int startCol, int endCol)
        {
            LineItemsCollection lines = Lines;
            int start = lines.Offset(startLine, startCol);
            int end = lines.Offset(endLine, endCol);
            m_TextBox.Select(start, Math.Max(0, end - start));
        }

        private void OnTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            string oldText = m_OldText;
            m_OldText = m_TextBox.Text;
            if (TextChanged != null)
            {
                TextChanged(this, new DependencyPropertyChangedEventArgs(TextBox.TextProperty, oldText, m_OldText));
            }
        }
    }
}
