using System.Windows;
namespace PelneRix
{
    /// <summary>
    /// Shows help as RTF in RichText, or as plain text in RegularText (collapsed until the
    /// caller shows it).
    /// </summary>
    public partial class HelpWindow : Window
    {
        /// <summary>
        /// C-tor.
        /// </summary>
        /// <param name="rtf">The RTF document to show, or null for plain text set by HelpText.</param>
        public HelpWindow(string rtf)
        {
            InitializeComponent();
            this.Owner = mg.GetActiveWindow();
            if (rtf != null)
            {
                RichText.SetRtf(rtf);
            }
        }
        /// <summary>
        /// The plain text shown in RegularText.
        /// </summary>
        public string HelpText
        {
            get { return RegularText.Text; }
            set { RegularText.Text = value; }
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
