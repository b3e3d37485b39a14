using System.Windows.Controls;

namespace ERODS.Controls
{
    /// <summary>
    /// The printable chart of a day; its DataContext is a MainWindowViewModel.
    /// </summary>
    public partial class HOS_Print : UserControl
    {
        public HOS_Print()
        {
            InitializeComponent();
        }
    }
}
