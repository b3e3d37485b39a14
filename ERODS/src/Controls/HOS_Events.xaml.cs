using System;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace ERODS.Controls
{
    /// <summary>
    /// Interaction logic for HOS_Events.xaml
    /// </summary>
    public partial class HOS_Events : UserControl
    {
        /// <summary>
        /// Returns the generic view model.
        /// </summary>
        ViewModels.MainWindowViewModel VM
        {
            get
            {
                // Throws InvalidCastException unless DataContext is a MainWindowViewModel.
                return (ViewModels.MainWindowViewModel)DataContext;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public HOS_Events()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles scrolling to selected event when changed.
        /// </summary>
        /// <param name="sender">Object that sent the message.</param>
        /// <param name="e">Event arguments for the event.</param>
        private void SelectedEventChanged(object sender, SelectionChangeEventArgs e)
        {
            // SelectedItem is bound TwoWay to SelectedEvent, so an event picked on the chart also
            // selects its row here. This brings that row into view.
            eventGrid.ScrollIntoView(VM.SelectedEvent);
        }
    }
}
