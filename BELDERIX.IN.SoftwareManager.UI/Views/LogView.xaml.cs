/*
 * Shows log entries from a UILogger bound as the data context, and lets Ctrl+C copy the selected
 * entry's text.
 */
using System.Windows;
using System.Windows.Controls;
using BELDERIX.IN.SoftwareManager.UI.Logging;
using System.Windows.Input;

namespace BELDERIX.IN.SoftwareManager.UI.Views
{
    public partial class LogView : UserControl
    {
        public LogView(UILogger Logger)
        {
            InitializeComponent();

            DataContext = Logger;
        }

        private void CtrlCCopyCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Copies the item's ToString text; nothing happens when no entry is selected.
            var sel_item = ((ListBox)sender).SelectedItem;
            if (sel_item != null)
            {
                Clipboard.SetText(sel_item.ToString());
            }
        }

        private void CtrlCCopyCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Copy is always enabled; an empty selection is handled in the execute step.
            e.CanExecute = true;
        }
    }
}
