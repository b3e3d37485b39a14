using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ERODS.Controls
{
    /// <summary>
    /// Interaction logic for HOS.xaml
    /// </summary>
    public partial class HOS : UserControl
    {
        /// <summary>
        /// Returns the generic view model.
        /// </summary>
        ViewModels.MainWindowViewModel VM
        {
            get
            {
                // DataContext must be a MainWindowViewModel. Any other type throws
                // InvalidCastException here, and a null DataContext makes the handlers below throw
                // on first use.
                return (ViewModels.MainWindowViewModel)DataContext;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public HOS()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles the Zoom In requests.
        /// </summary>
        /// <param name="sender">Object that sent the message.</param>
        /// <param name="e">Event arguments for the event.</param>
        private void ZoomIn_Click(object sender, RoutedEventArgs e)
        {
            // Zoom stays between 1 and the MaxZoomLevel application resource. That resource must
            // exist and hold a boxed int, or the lookup or the unboxing throws.
            if (VM.ZoomLevel < (int)Application.Current.FindResource("MaxZoomLevel"))
                VM.ZoomLevel += 1;
        }

        /// <summary>
        /// Handles the Zoom Out requests.
        /// </summary>
        /// <param name="sender">Object that sent the message.</param>
        /// <param name="e">Event arguments for the event.</param>
        private void ZoomOut_Click(object sender, RoutedEventArgs e)
        {
            if (VM.ZoomLevel > 1)
                VM.ZoomLevel -= 1;
        }

        /// <summary>
        /// Handles the mouse wheel on the driver activity canvas.
        /// </summary>
        /// <param name="sender">Object that sent the message.</param>
        /// <param name="e">Event arguments for the event.</param>
        private void Canvas_DriverActivity_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A negative Delta (wheel toward the user) zooms out and a positive one zooms in,
            // within the same bounds as the buttons. A zero Delta changes nothing.
            if (e.Delta < 0 && VM.ZoomLevel > 1)
                VM.ZoomLevel -= 1;
            else if (e.Delta > 0 && VM.ZoomLevel < (int)Application.Current.FindResource("MaxZoomLevel"))
                VM.ZoomLevel += 1;
        }

        /// <summary>
        /// The Label's DataContext is the item ViolationTemplate was applied to, so it must be an
        /// HOSViolation. EventSelect serves both the event and event marker templates.
        /// </summary>
        private void ViolationSelect(object sender, MouseButtonEventArgs e)
        {
            VM.SelectedViolation = (LANMEMEX.ELD.Models.HOSViolation)((Label)sender).DataContext;
        }

        /// <summary>
        /// Handles moving to currently selected event when clicked.
        /// </summary>
        /// <param name="sender">Object that sent the message.</param>
        /// <param name="e">Event arguments for the event.</param>
        private void EventSelect(object sender, MouseButtonEventArgs e)
        {
            // Update selected event to this event
            VM.SelectedEvent = (LANMEMEX.ELD.Models.Event)((Label)sender).DataContext;
        }
    }
}
