using System.Windows;
using System.Windows.Controls;
namespace ERODS.Controls
{
    /// <summary>
    /// Interaction logic for HOS_Header.xaml
    /// </summary>
    public partial class HOS_Header : UserControl
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public HOS_Header()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles moving to next day log.
        /// </summary>
        /// <param name="sender">Next day button.</param>
        /// <param name="e">Event args.</param>
        private void nextDayBtn_Click(object sender, RoutedEventArgs e)
        {
            // Steps one entry forward in CB_Dates, so the next day is the next item in the list.
            CB_Dates.SelectedIndex += 1;
        }

        /// <summary>
        /// Handles moving to prev day log.
        /// </summary>
        /// <param name="sender">Prev day button.</param>
        /// <param name="e">Event args.</param>
        private void prevDayBtn_Click(object sender, RoutedEventArgs e)
        {
            // From the first entry this sets -1, which in a Selector means no date is selected.
            CB_Dates.SelectedIndex -= 1;
        }

        private void soCodeEdit_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
