using ERODS.Util;
using ERODS.ViewModels;
using System;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace ERODS.Modals
{
    /// <summary>
    /// Base of the Poll and Search windows, which list headers found on the portal (ERODList).
    /// </summary>
    public class ResultsWindow : RadWindow
    {
        private BaseResultsViewModel Results => (BaseResultsViewModel)DataContext;

        /// <summary>
        /// Runs a query on the portal and counts it as portal activity; a failure is logged and told.
        /// </summary>
        protected void Query(Action query, string description)
        {
            if (Utility.RunAndCatch(query, description))
            {
                Results.Parent.LogWSActivity();
            }
            else
            {
                RadWindow.Alert(Utility.WrapText("Unable to reach the eRODS portal, please try again later"));
            }
        }

        /// <summary>
        /// Opens a found record in the main window (CustomCommands.LoadFromWebservice with its id).
        /// </summary>
        protected void LoadFromWebservice(object sender, ExecutedRoutedEventArgs e)
        {
            if (Utility.RunAndCatch(() => Results.LoadFromWebservice(sender, e), "Loading HOS log from the eRODS portal"))
            {
                Close();
            }
            else
            {
                RadWindow.Alert(Utility.WrapText("Error loading HOS log"));
            }
        }
    }
}
