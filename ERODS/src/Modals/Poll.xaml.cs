using ERODS.ViewModels;

namespace ERODS.Modals
{
    /// <summary>
    /// The HOS logs sent to the official's code; opening one loads it into the main window.
    /// </summary>
    public partial class Poll : ResultsWindow
    {
        public PollResultsViewModel VM
        {
            get { return (PollResultsViewModel)DataContext; }
        }

        public Poll()
        {
            InitializeComponent();
        }
    }
}
