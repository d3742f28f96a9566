/*
 * Dialog for choosing a file name and save options for data written into a given directory, with
 * its properties bound through the window's own DataContext. With no name given, the constructor
 * picks the first DataFile number whose full path does not exist yet, for example DataFile001,
 * then DataFile002.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
namespace PelneRix
{
    public partial class XamlSaveDialog : Window
    {
        public string m_FileName { get; set; }  = "";
        public bool IsSaveAsCsv { get; set; } = true;

        public bool IsSavePdf { get; set; } = true;
        public bool IsSaveFormInfo { get; set; } = true;
        private string m_DataDirectory = "";
        public XamlSaveDialog(string DataDir, string FileName = "")
        {
            this.Owner = mg.GetActiveWindow();
            m_DataDirectory = DataDir;
            m_FileName = FileName;
            if (FileName == "")
            {
                int i = 1;
                while (true)
                {
                    m_FileName = "DataFile" + i.ToString("000");
                    // The check uses FilePath, so it tests the .csv name while IsSaveAsCsv is at
                    // its default of true.
                    if (!File.Exists(FilePath))
                        break;
                    i++;
                }
            }
            InitializeComponent();
            this.DataContext = this;
        }
        public string FilePath
        {
            get
            {
                string s = m_DataDirectory + "\\" + m_FileName;
                string ext = Path.GetExtension(m_FileName).ToLower();
                // The extension is forced to TargetExtension, compared case-insensitively: when
                // saving as CSV, "run" becomes run.csv and "run.txt" also becomes run.csv.
                if (ext == "")
                {
                    s = s + TargetExtension;
                }
                else if (ext != TargetExtension.ToLower())
                {
                    s = Path.ChangeExtension(s, TargetExtension);
                }
                return s;
            }
        }
        public bool IsSaveAsPdbXml { get; set; }
        public string TargetExtension
        {
            get
            {
                if (IsSaveAsCsv)
                    return ".csv";
                return ".PdbXml";
            }
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
