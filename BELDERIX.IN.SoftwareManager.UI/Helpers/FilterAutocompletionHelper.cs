using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BELDERIX.IN.SoftwareManager.UI.Helpers
{
    /// <summary>
    /// Offers the search filter suggestions that fit the text typed into the search box.
    /// </summary>
    public static class FilterAutocompletionHelper
    {
        /// <summary>
        /// Fills the list box with the suggestions that contain the text, ignoring case; hides it
        /// when the text is empty or nothing fits.
        /// </summary>
        public static void FilterTextChanged(ListBox listBox, TextBox textBox, List<string> suggestions)
        {
            List<string> fitting = string.IsNullOrEmpty(textBox.Text)
                ? new List<string>()
                : suggestions.Where(s => s.IndexOf(textBox.Text, StringComparison.OrdinalIgnoreCase) != -1).ToList();
            listBox.ItemsSource = fitting;
            listBox.Visibility = fitting.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        public static void NavigateDown(ListBox listBox)
        {
            if (listBox.SelectedIndex < listBox.Items.Count - 1)
            {
                listBox.SelectedIndex++;
            }
        }

        public static void NavigateUp(ListBox listBox)
        {
            if (listBox.SelectedIndex > 0)
            {
                listBox.SelectedIndex--;
            }
        }

        /// <summary>
        /// Puts the selected suggestion into the text box, with the caret at its end, and empties
        /// the list.
        /// </summary>
        public static void ApplySelection(ListBox listBox, TextBox textBox)
        {
            if (listBox.SelectedItem is string suggestion)
            {
                textBox.Text = suggestion;
                textBox.CaretIndex = suggestion.Length;
            }
            listBox.ItemsSource = null;
            listBox.Visibility = Visibility.Collapsed;
        }
    }
}
