using System.Globalization;
using System.Windows;
using System.Windows.Controls;
namespace PelneRix
{
    /// <summary>
    /// A numeric keypad.  Set m_InitialValue (a number with optional units, ie: "12.5 V") before
    /// ShowDialog; afterwards ResultValue is the number typed, or "discard" on cancel, and
    /// m_Units is the units part of the initial value.
    /// </summary>
    public partial class NumberPad : Window
    {
        /// <summary>
        /// The text to edit, set by the caller before ShowDialog.
        /// </summary>
        public string m_InitialValue = "";
        /// <summary>
        /// Whatever follows the number in m_InitialValue, ie: " V".
        /// </summary>
        public string m_Units = "";
        /// <summary>
        /// The number typed, or "discard" when the pad was cancelled or closed.
        /// </summary>
        public string ResultValue = "discard";
        // The next digit replaces the initial number instead of adding to it.
        private bool m_bReplace = true;
        private const string Back = "Back";
        private const string Clear = "Clear";
        private const string Sign = "+/-";
        /// <summary>
        /// C-tor.
        /// </summary>
        /// <param name="owner">The owner, or null for the active window.</param>
        public NumberPad(Window owner)
        {
            InitializeComponent();
            this.Owner = owner != null ? owner : mg.GetActiveWindow();
            string dec = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            string[] keys = { "7", "8", "9", "4", "5", "6", "1", "2", "3", Sign, "0", dec, Clear, Back };
            foreach (string key in keys)
            {
                Button button = new Button();
                button.Content = key;
                button.Width = 110;
                button.Height = 60;
                button.Margin = new Thickness(2);
                button.Focusable = false;
                button.Click += Key_Click;
                Keys.Children.Add(button);
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The number is the leading run of digits, separators and signs; the rest, spaces
            // included, are the units the caller puts back.
            NumberFormatInfo nfi = NumberFormatInfo.CurrentInfo;
            int i = 0;
            while (i < m_InitialValue.Length && (char.IsDigit(m_InitialValue[i]) || m_InitialValue[i] == '-' || m_InitialValue[i] == '+'
                   || m_InitialValue[i] == nfi.NumberDecimalSeparator[0] || m_InitialValue[i] == nfi.NumberGroupSeparator[0]))
            {
                i++;
            }
            Display.Text = m_InitialValue.Substring(0, i);
            m_Units = m_InitialValue.Substring(i);
        }
        private void Key_Click(object sender, RoutedEventArgs e)
        {
            string key = (string)((Button)sender).Content;
            string text = Display.Text;
            if (key == Back)
            {
                if (text.Length > 0)
                    text = text.Substring(0, text.Length - 1);
            }
            else if (key == Clear)
            {
                text = "";
            }
            else if (key == Sign)
            {
                text = text.StartsWith("-") ? text.Substring(1) : "-" + text;
            }
            else
            {
                if (m_bReplace)
                    text = "";
                // Only one decimal separator.
                if (!(key == NumberFormatInfo.CurrentInfo.NumberDecimalSeparator && text.Contains(key)))
                    text += key;
            }
            m_bReplace = false;
            Display.Text = text;
        }
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            ResultValue = Display.Text;
            Close();
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
