using System.Windows;
namespace PelneRix
{
    /// <summary>
    /// A message with an OK button, and a Cancel button when bShowCancel is set.
    /// </summary>
    public partial class MessageWindow : Window
    {
        /// <summary>
        /// True only when OK was pressed.
        /// </summary>
        public bool IsOk = false;
        /// <summary>
        /// C-tor.  A non-empty message is shown at once, modally; with an empty one the caller
        /// sets MsgText and calls ShowDialog itself.
        /// </summary>
        /// <param name="msg">The message text.</param>
        /// <param name="fontSize">The message font size, ie: "30".</param>
        public MessageWindow(string msg, string fontSize)
        {
            InitializeComponent();
            this.Owner = mg.GetActiveWindow();
            MessageText.FontSize = mg.DoubleTryParse(fontSize);
            if (msg != "")
            {
                MsgText = msg;
                ShowDialog();
            }
        }
        /// <summary>
        /// The message text.
        /// </summary>
        public string MsgText
        {
            get { return MessageText.Text; }
            set { MessageText.Text = value; }
        }
        /// <summary>
        /// Shows the Cancel button.
        /// </summary>
        public bool bShowCancel
        {
            get { return CancelButton.Visibility == Visibility.Visible; }
            set { CancelButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            IsOk = true;
            Close();
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
