/*
 * Shows a popup of file actions placed relative to an owner window and reports the chosen one.
 * Each menu handler sets DialogResult to true, stores the choice in RetVal and closes, while the
 * image click closes with false. Callers should open it with ShowDialog, because WPF only allows
 * DialogResult on a dialog-shown window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PelneRix
{
    /// <summary>
    /// Interaction logic for FileMenu.xaml
    /// This popup window is used as the file manage for all applications
    /// </summary>
    public partial class FileMenu : Window
    {
        /// <summary>
        /// Holds OPEN, the enum default, until a handler assigns it, so read it only after a true
        /// dialog result.
        /// </summary>
        public FM_OPTIONS RetVal;
        public enum FM_OPTIONS { OPEN, SAVE, SAVE_AS, SAVE_AS_PDF, NEW }
        public FileMenu(Window OwnerIn = null, double topOfOwnerOffset = 0, double leftInOwnerOffSet = 0)
        {
            // A missing owner falls back to the main window, which then anchors the offsets.
            if (OwnerIn == null)
            {
                OwnerIn = System.Windows.Application.Current.MainWindow;
            }
            this.Owner = OwnerIn;
            // For example, an owner at Left 100 with an offset of 20 places the menu at 120.
            Left = Owner.Left + leftInOwnerOffSet;
            Top = Owner.Top + topOfOwnerOffset;
            InitializeComponent();
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // False tells the caller nothing was chosen, and RetVal is left unchanged.
            DialogResult = false;
            Close();
        }
        private void OnSaveFile(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            RetVal = FM_OPTIONS.SAVE;
            Close();
        }

        private void OnFileOpen(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            RetVal = FM_OPTIONS.OPEN;
            Close();
        }

        private void OnFileSaveAs(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            RetVal = FM_OPTIONS.SAVE_AS;
            Close();
        }

        private void OnFileSaveAsPdf(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            RetVal = FM_OPTIONS.SAVE_AS_PDF;
            Close();
        }

        private void OnFileNew(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            RetVal = FM_OPTIONS.NEW;
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }
        private void PlaceWindow()
        {

        }
    }
}
