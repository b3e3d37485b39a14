using System.Windows.Controls;
using System.Windows;

namespace ERODS.Controls
{
    /// <summary>
    /// Interaction logic for Landing.xaml
    /// </summary>
    public partial class Landing : UserControl
    {
        public Landing()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles opening email.
        /// </summary>
        /// <param name="sender">Email button.</param>
        /// <param name="e">Event args.</param>
        private void Email_Click(object sender, RoutedEventArgs e)
        {
            // The mailto URI goes to the shell, which opens the default mail handler. It throws
            // Win32Exception if no handler is registered.
            System.Diagnostics.Process.Start("mailto:helpdesk@support.example");
        }
    }
}
