/*
 * Login dialog that checks credentials against the web service on a worker thread, then hands the
 * signed-in client to the parent view model. ExecuteLogin copies the user name and password into a
 * new service client and calls GetUser. On success it starts two background jobs on that same
 * client: one uploads encrypted output files queued locally, the other refreshes vendor and
 * validation data. Every change to controls or the view model is marshalled back through the
 * Dispatcher. The view model comes from DataContext, so that must be a LoginViewModel before any
 * handler runs.
 */
using ERODS.ViewModels;
using LANMEMEX.ELD.Data.Local;
using LANMEMEX.ELD.Infrastructure.ServiceAccess;
using System;
using System.Data;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using Telerik.Windows.Controls;
using ERODS.Util;
using System.ServiceModel.Web;
using System.ServiceModel;
using System.ServiceModel.Security;
using LANMEMEX.ELD.Models.eRODS;

namespace ERODS.Modals
{
    /// <summary>
    /// Interaction logic for Login.xaml
    /// </summary>
    public partial class Login : RadWindow
    {
        /// <summary>
        /// Casts DataContext on every read, which throws if the context is another type; with no
        /// context, VM is null and VM.Parent throws.
        /// </summary>
        public LoginViewModel VM
        {
            get
            {
                return (LoginViewModel)this.DataContext;
            }
        }
        public Login()
        {
            InitializeComponent();
        }

        

        /// <summary>
        /// Returns true whatever its arguments, so this check never disables login.
        /// </summary>
        public bool CanLogin(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            return true;
        }

        private void ExecuteLogin(object sender, RoutedEventArgs e)
        {
            // Set before any work starts, and cleared on both the success and failure paths inside
            // Dispatcher.Invoke.
            loadingIndicator.IsBusy = true;
            // A fresh client per attempt; the credentials are read from the view model now, so
            // later edits don't affect this attempt.
            var service_client = new ERODSServiceClient();
            service_client.ClientCredentials.UserName.UserName = VM.UserID;
            service_client.ClientCredentials.UserName.Password = VM.Password;

            Task.Run(() =>
            {
                try
                {
                    // First service call; if it throws, for bad credentials or no network, neither
                    // background job starts and the catch below reports the error.
                    var user = service_client.GetUser();

                    // Not awaited, so the dialog closes without waiting for uploads, while this
                    // job keeps using the client that is also handed to VM.Parent.WSClient.
                    Task.Run(() =>
                    {
                        Utility.RunAndCatch(() =>
                        {
                            var dt = LocalDataAccess.GetPendingELDTransmisisons();

                            // Each row is sent on its own and deleted only after its save returns,
                            // so a failing row is logged, stays queued for a later login, and
                            // doesn't stop the rest.
                            foreach (System.Data.DataRow row in dt.Rows)
                            {
                                try
                                {
                                    service_client.SaveEncryptedELDFile(
                                        new LANMEMEX.ELD.Models.EncryptedELDOutputFile()
                                        {
                                            FileName = row.Field<string>("file_name"),
                                            Contents = row.Field<byte[]>("contents_enc"),
                                            IV = row.Field<byte[]>("iv_enc"),
                                            Key = row.Field<byte[]>("key_enc")
                                        }
                                    );

                                    LocalDataAccess.DeletePendingELDTransmission(row.Field<Guid>("eld_id"));
                                }
                                catch (Exception ex)
                                {
                                    Utility.LogException(ex, "Saving ELD Output File");
                                }
                            }

                        }, "Saving ELD Output Files");
                    });
                    
                    // Runs alongside the upload job; a failure here is caught by RunAndCatch and
                    // doesn't affect the login.
                    Task.Run(() =>
                    {
                        Utility.RunAndCatch(() =>
                        {
                            var updateResponse = service_client.GetELDProviderFile();
                            LANMEMEX.ELD.Data.Local.LocalDataAccess.UpdateVendorInfo(updateResponse.ELDs, updateResponse.Providers);

                            ValidationDataSet data = service_client.GetValidationMetadataUpdate();
                            LANMEMEX.ELD.Data.Local.LocalDataAccess.UpdateValidationMetadata(data.ErorrMessages.ToDataTable(),
                                                                                          data.ErrorMessageDescriptions.ToDataTable(),
                                                                                          data.RegularExpressions.ToDataTable(),
                                                                                          data.FileLineValues.ToDataTable(),
                                                                                          data.FileLines.ToDataTable(),
                                                                                          data.LookupSets.ToDataTable(),
                                                                                          data.LookupSetValues.ToDataTable());

                            // Stored as a count of seconds since 1970 in text, and written only if
                            // every call above it returned without throwing.
                            LocalDataAccess.SetConfigValue("last_db_update", DateTimeOffset.Now.ToUnixTimeSeconds().ToString());
                        }, "Updating eRODS Data Provider");
                    });

                    // Invoke blocks this worker until the UI work finishes, since the view model
                    // and controls belong to the UI thread.
                    this.Dispatcher.Invoke(() =>
                    {
                        VM.Parent.User = user;
                        this.loadingIndicator.IsBusy = false;
                        var savedKey = LocalDataAccess.GetSavedSafetyOfficialCode(VM.Parent.User.Id);
                        // Prefers the safety official code saved for this user id, and falls back
                        // to the badge number when none is saved or it is empty.
                        VM.Parent.LookupKey = string.IsNullOrEmpty(savedKey) ? VM.Parent.User.BadgeNumber : savedKey;
                        VM.Parent.LogWSActivity();

                        // Handing the client on here is what the catch below checks before it
                        // aborts the client.
                        VM.Parent.WSClient = service_client;
                        VM.UserID = "";
                        VM.Password = "";
                        passwordBox.Clear();
                        VM.ErrorMessage = "";
                        // The dialog closes before the owner's silent update check runs, and Owner
                        // must be a MainWindow or the cast throws.
                        this.Close();
                        ((MainWindow)this.Owner).CheckForUpdateSilent();
                    });
                }
                catch (Exception ex)
                {
                    // A client that was not handed on is dropped with its channel; the next try
                    // makes a new one.
                    if (VM.Parent.WSClient != service_client) service_client.Abort();
                    this.Dispatcher.Invoke(() =>
                    {
                        this.loadingIndicator.IsBusy = false;
                        // With no inner exception, the user sees a generic message and the whole
                        // exception is logged; otherwise the inner message is both shown and
                        // logged as a failure audit.
                        if (ex.InnerException == null)
                        {
                            VM.ErrorMessage = "Unexpected Error";
                            Utility.LogException(ex, "Login Exception");
                        }
                        else
                        {
                            VM.ErrorMessage = ex.InnerException.Message;
                            Utility.LogMessage(ex.InnerException.Message, EventLogEntryType.FailureAudit);
                        }

                        // Hidden on load and shown only after a failed attempt; focus returns to
                        // the user id for a retry, and the typed credentials are kept.
                        troubleMessage.Visibility = Visibility.Visible;
                        this.userId.Focus();
                    });
                }
            });            
        }

        /// <summary>
        /// Clears the credentials and the error so a reopened dialog starts blank; the password box
        /// is cleared directly because it isn't bound.
        /// </summary>
        private void Cancel(object sender, RoutedEventArgs e)
        {
            VM.UserID = "";
            VM.Password = "";
            passwordBox.Clear();
            VM.ErrorMessage = "";
            this.Close();            
        }       

        /// <summary>
        /// Each time the dialog loads, the trouble message starts hidden and the user id field has
        /// focus.
        /// </summary>
        private void RadWindow_Loaded(object sender, RoutedEventArgs e)
        {
            userId.Focus();
            troubleMessage.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A PasswordBox cannot bind its password, so each change is copied to the view model.
        /// </summary>
        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            VM.Password = ((PasswordBox)sender).Password;
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Passes the link's address to Process.Start, so the system handler for that address
            // opens it outside the application.
            Process.Start(e.Uri.ToString());
        }
    }
}
