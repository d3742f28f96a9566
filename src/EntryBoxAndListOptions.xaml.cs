using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace PelneRix
{
    /// <summary>
    /// Interaction logic for EntryBoxAndListOptions.xaml
    /// This window provides a text box prompt and a way to collect user input through a list of options
    /// by setting optionsList to a list of strings.
    /// Check the "OkClicked" variable in your caller.
    /// If it's true, then "TheTextBoxResult" contains what ever was put in the text box. Initialized with what
    /// was passed with construction.
    /// 
    /// The Message is the prompt for the input.
    /// On the instrument hardware the on screen keyboard pops up to enter the text.
    /// </summary> 
    public partial class EntryBoxAndListOptions : Window
    {
        public bool OkClicked = false;
        public string TheTextBoxResult;
        /// <summary>
        /// When true the options show as checkboxes that allow several picks; when false they show
        /// as radio buttons in one group that allow a single pick.
        /// </summary>
        bool Mutual = false;
        bool ThisIsDallenoHardware = false;
        public List<string> selectedItems = new List<string>();
        public EntryBoxAndListOptions(bool embedded, string message, string textBoxPrefill, bool mutual, List<string> optionsList = null, Window owner = null)
        {
            ThisIsDallenoHardware = embedded;
            // Owner must be set before the window is shown so that CenterOwner has a window to
            // center on.
            Owner = (owner == null) ? Application.Current.MainWindow : owner;
            Mutual = mutual;
            InitializeComponent();
            MessageText.Content = message;
            // Setting Text here raises TextChanged, which copies the prefill into
            // TheTextBoxResult.
            TextBoxResult.Text = textBoxPrefill;
            if (optionsList == null)
            {
                // Hidden rather than Collapsed, so the empty panel still keeps its margin in the
                // layout.
                SelectionPanel.Visibility = Visibility.Hidden;
            }
            else
            {
                for (int i = 0; i < optionsList.Count; i++)
                {
                    if (mutual)
                    {
                        CheckBox cBox = new CheckBox() { Content = optionsList[i] };
                        cBox.Checked += SelectionMade;
                        cBox.Unchecked += UnSelected;
                        if (i == 0)
                        {
                            // Checking the first item here raises SelectionMade, so selectedItems
                            // starts with that item before the user does anything.
                            cBox.IsChecked = true;
                        }
                        SelectionPanel.Children.Add(cBox);
                    }
                    else
                    {
                        // Every radio button uses the one group name, so checking one unchecks the
                        // previous one and UnSelected drops it from selectedItems.
                        RadioButton rBox = new RadioButton() { Content = optionsList[i], GroupName = "same" };
                        rBox.Checked += SelectionMade;
                        rBox.Unchecked += UnSelected;
                        if (i == 0)
                        {
                            rBox.IsChecked = true;
                        }
                        SelectionPanel.Children.Add(rBox);
                    }
                }
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            OkClicked = false;
            Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            OkClicked = true;
            Close();
        }
        private void SelectionMade(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox)
            {
                // Items are stored by their display text, so two options with the same text add
                // duplicate entries, and Remove takes out only the first.
                selectedItems.Add((sender as CheckBox).Content.ToString());
            }
            else
            {
                selectedItems.Add((sender as RadioButton).Content.ToString());
            }
        }
        private void UnSelected(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox)
            {
                selectedItems.Remove((sender as CheckBox).Content.ToString());
            }
            else
            {
                selectedItems.Remove((sender as RadioButton).Content.ToString());
            }
        }

        private void TextBoxResult_TextChanged(object sender, TextChangedEventArgs e)
        {
            TheTextBoxResult = TextBoxResult.Text;
        }

        private void TextBoxResult_GotFocus(object sender, RoutedEventArgs e)
        {
            // On the instrument hardware the typed text comes from the on screen keyboard dialog.
            // An empty result leaves the text unchanged, so the keyboard cannot clear the box.
            if (ThisIsDallenoHardware)
            {
                OnScreenKeyBoard kb = new OnScreenKeyBoard(TextBoxResult.Text);
                kb.ShowDialog();
                if (!string.IsNullOrEmpty(kb.ResultValue))
                {
                    (sender as TextBox).Text = kb.ResultValue;
                }
            }
        }
    }
}
