/*
 * Code-behind for a dialog that adds a package source or edits an existing one. The constructor
 * used sets createNew, and the edit constructor pre-fills the text boxes from the given source. OK
 * checks that both fields are filled and rejects a name already used by another source, ignoring
 * case. It then adds or updates the source through SourcesViewModel and closes the dialog, while
 * Test checks only the typed address.
 */
using BELDERIX.API.Core.Logging;
using BELDERIX.IN.SoftwareManager.Common;
using BELDERIX.IN.SoftwareManager.UI.ViewModels;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Cursors = System.Windows.Input.Cursors;
using MessageBox = System.Windows.Forms.MessageBox;

namespace BELDERIX.IN.SoftwareManager.UI.Views
{
    public partial class ServerDetailsWindow : Window
    {
        private Source selectedServerDetail;
        SourcesViewModel sourcesViewModel;
        UIStatus uIStatus;
        private bool createNew;
        /// <summary>
        /// The source's name before editing, passed to UpdateSource so that it identifies the entry
        /// being changed even after a rename.
        /// </summary>
        private string idOld;
        public ServerDetailsWindow(SourcesViewModel sourcesViewModel, UIStatus uIStatus, ILogger logger)
        {
            this.uIStatus = uIStatus;
            this.sourcesViewModel = sourcesViewModel;
            InitializeComponent();
            createNew = true;
        }

        public ServerDetailsWindow(SourcesViewModel sourcesViewModel, UIStatus uIStatus, Source sourceTochange, ILogger logger)
        {
            this.uIStatus = uIStatus;
            this.sourcesViewModel = sourcesViewModel;
            InitializeComponent();
            selectedServerDetail = sourceTochange;
            idOld = selectedServerDetail.Name;
            serverNameTextBox.Text = selectedServerDetail.Name;
            serverAdressTextBox.Text = selectedServerDetail.Adress;
            createNew = false;
        }

        private async void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // The wait cursor is cleared before each message box, so no dialog appears under it,
            // and again before the window closes.
            if (serverNameTextBox.Text.Length < 1 || serverAdressTextBox.Text.Length < 1)
            {
                Mouse.OverrideCursor = null;
                MessageBox.Show(UI.Properties.Resources.NameAndAdressEmpty, UI.Properties.Resources.MissingValuesCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // The duplicate check runs for new sources and for renames. Keeping the name, or
            // changing only its case (for example "Main" to "main"), skips the check, so a source
            // is not rejected for matching itself.
            if (createNew || serverNameTextBox.Text.ToLower() != selectedServerDetail.Name.ToLower())
            {
                if (sourcesViewModel.Sources.Where((server) => server.Name.ToLower() == serverNameTextBox.Text.ToLower()).Count() > 0)
                {
                    Mouse.OverrideCursor = null;
                    MessageBox.Show(UI.Properties.Resources.ServerNameAllreadyExisting, UI.Properties.Resources.InvalidValuesCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            if (createNew)
            {
                // The window closes only after the add or update has finished.
                await sourcesViewModel.AddSource(serverNameTextBox.Text, serverAdressTextBox.Text);
            }
            else
            {
                await sourcesViewModel.UpdateSource(idOld, serverNameTextBox.Text, serverAdressTextBox.Text);
            }
            Mouse.OverrideCursor = null;
            Close();
        }

        private async void TestButton_Click(object sender, RoutedEventArgs e)
        {
            // Tests the address as typed, before anything is saved.
            if (await sourcesViewModel.TestConnection(serverAdressTextBox.Text))
            {
                MessageBox.Show(UI.Properties.Resources.ConnectionTestSuccessfull, UI.Properties.Resources.ConnectionTestSuccessfullCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show(UI.Properties.Resources.ConnectionTestFail, UI.Properties.Resources.ConnectionTestFailCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
