using ERODS.ViewModels;
using System.Windows;

namespace ERODS.Modals
{
    /// <summary>
    /// Searches the portal's HOS logs; opening one loads it into the main window.
    /// </summary>
    public partial class Search : ResultsWindow
    {
        public SearchResultsViewModel VM
        {
            get { return (SearchResultsViewModel)DataContext; }
        }

        public Search()
        {
            InitializeComponent();
        }

        private void Search_Click(object sender, RoutedEventArgs e)
        {
            Query(VM.Update, "Searching the eRODS portal");
        }
    }
}
