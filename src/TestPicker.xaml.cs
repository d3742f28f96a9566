using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace PelneRix
{
    /// <summary>
    /// To create a test picker call the constructor with a list of strings to be used as options for the user to pick from
    /// the list index that the user picked will be accessed with the public int SelectedIndex, and it can be checked for
    /// cancellation with the public bool Canceled
    /// </summary>
    public partial class TestPicker : Window
    {
        /// <summary>
        /// Left false when Enter is pressed with no button chosen, so SelectedIndex then stays 0.
        /// </summary>
        public bool Canceled = false;
        public int SelectedIndex = 0;
        private bool m_Entered = false;
        public TestPicker(List<string> options)
        {
            InitializeComponent();
            Owner = PelneRix.mg.GetActiveWindow();


            for (int i = 0; i < options.Count; i++)
            {
                Button button = new Button();
                button.Content = options[i];
                // The index is kept in Uid so the handler can recover which option was picked.
                button.Uid = $"{i}";
                button.Click += ButtonSelected;
                OptionPicker.Children.Add(button);
            }
        }

        private void ButtonSelected(object sender, RoutedEventArgs e)
        {
            // Every option is reset to grey so only the latest choice is highlighted.
            foreach (object child in OptionPicker.Children)
                if (child is Button)
                    (child as Button).Background = Brushes.LightGray;

            // The Uid always holds an index written by the constructor, so this parse only fails
            // if the Uid is changed elsewhere.
            Canceled = !int.TryParse((sender as Button).Uid, out SelectedIndex);
            (sender as Button).Background = Brushes.LightGreen;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Canceled = true;
            Close();
        }

        private void EnterButton_Click(object sender, RoutedEventArgs e)
        {
            m_Entered = true;
            Close();
        }

        /// <summary>
        /// Closing the window any way but Enter, its title bar button too, cancels.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            Canceled |= !m_Entered;
            base.OnClosed(e);
        }
    }
}
