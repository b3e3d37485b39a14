/*
 * Edits the code that the main view model uses for lookups: loading fills the dialog from the
 * parent's LookupKey and focuses the field, Save copies the dialog value back and then stores it
 * under the user's id, and Cancel closes with LookupKey untouched.
 */
using ERODS.Util;
using ERODS.ViewModels;
using LANMEMEX.ELD.Data.Local;
using System.Windows;
using Telerik.Windows.Controls;

namespace ERODS.Modals
{
    /// <summary>
    /// Sets the code that polls look for; the code is saved for the official's next login.
    /// </summary>
    public partial class UpdateCode : RadWindow
    {
        public UpdateCodeViewModel VM
        {
            get { return (UpdateCodeViewModel)DataContext; }
        }

        public UpdateCode()
        {
            InitializeComponent();
        }

        private void RadWindow_Loaded(object sender, RoutedEventArgs e)
        {
            VM.SOCode = VM.Parent.LookupKey;
            soCode.Focus();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            VM.Parent.LookupKey = VM.SOCode;
            // LookupKey is set before this store, so a failed store only loses the code for later
            // logins, and the dialog closes either way.
            if (!Utility.RunAndCatch(() => LocalDataAccess.SetSavedSafetyOfficialCode(VM.Parent.User.Id, VM.SOCode), "Saving safety official code"))
            {
                RadWindow.Alert(Utility.WrapText("The code is set for this session but could not be saved for the next login"));
            }
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
