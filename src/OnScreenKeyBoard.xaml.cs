/*
 * Builds an on-screen keyboard from KeyLayout, with each string as a centred horizontal row of
 * buttons, one per space-separated word. Every button goes to Key_Click, which edits EditText at
 * the caret. Shift toggles upper case, Back deletes the character before the caret, and Space
 * inserts a blank. OK copies the text to ResultValue, while Cancel or closing the window leaves it
 * null.
 */
using System.Windows;
using System.Windows.Controls;
namespace PelneRix
{
    /// <summary>
    /// An on-screen keyboard for editing text.  ResultValue is the edited text, or null when
    /// cancelled or closed.
    /// </summary>
    public partial class OnScreenKeyBoard : Window
    {
        /// <summary>
        /// The edited text, or null on cancel.
        /// </summary>
        public string ResultValue = null;
        /// <summary>
        /// Shift stays on for every following key until it is pressed again; it does not reset
        /// after one letter.
        /// </summary>
        private bool m_bShift = false;
        private const string Shift = "Shift";
        private const string Back = "Back";
        private const string Space = "Space";
        // One row of keys a line; a word is a single key.
        private static readonly string[] KeyLayout =
        {
            "1 2 3 4 5 6 7 8 9 0 Back",
            "q w e r t y u i o p",
            "a s d f g h j k l",
            "Shift z x c v b n m , . -",
            "Space"
        };
        /// <summary>
        /// C-tor.
        /// </summary>
        /// <param name="initial">The text to start with.</param>
        public OnScreenKeyBoard(string initial)
        {
            InitializeComponent();
            this.Owner = mg.GetActiveWindow();
            EditText.Text = initial;
            // The caret starts at the end, so keys append to the initial text; for "abc" the caret
            // is 3.
            EditText.CaretIndex = EditText.Text.Length;
            foreach (string row in KeyLayout)
            {
                StackPanel panel = new StackPanel();
                panel.Orientation = Orientation.Horizontal;
                panel.HorizontalAlignment = HorizontalAlignment.Center;
                foreach (string key in row.Split(' '))
                {
                    Button button = new Button();
                    button.Content = key;
                    button.MinWidth = 60;
                    button.Height = 60;
                    if (key == Space)
                        button.Width = 400;
                    button.Margin = new Thickness(2);
                    // Buttons that cannot take focus leave keyboard focus on EditText while they
                    // are clicked.
                    button.Focusable = false;
                    button.Click += Key_Click;
                    panel.Children.Add(button);
                }
                KeyRows.Children.Add(panel);
            }
            Loaded += (s, e) => EditText.Focus();
        }
        private void Key_Click(object sender, RoutedEventArgs e)
        {
            string key = (string)((Button)sender).Content;
            // Setting Text moves the caret, so the caret is saved first and restored after each
            // edit.
            int caret = EditText.CaretIndex;
            string text = EditText.Text;
            if (key == Shift)
            {
                m_bShift = !m_bShift;
                ((Button)sender).FontWeight = m_bShift ? FontWeights.Bold : FontWeights.Normal;
                return;
            }
            if (key == Back)
            {
                if (caret > 0)
                {
                    // At caret 3 in "abc", Back gives "ab" with the caret at 2; at caret 0 nothing
                    // changes.
                    EditText.Text = text.Remove(caret - 1, 1);
                    EditText.CaretIndex = caret - 1;
                }
                return;
            }
            if (key == Space)
                key = " ";
            else if (m_bShift)
                key = key.ToUpper();
            // Inserting "x" at caret 2 in "abc" gives "abxc" and moves the caret to 3.
            EditText.Text = text.Insert(caret, key);
            EditText.CaretIndex = caret + key.Length;
        }
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            ResultValue = EditText.Text;
            Close();
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
