using Telerik.Windows.Controls;

namespace ERODS.Modals
{
    /// <summary>
    /// Versions of eRODS, its database and its components.
    /// </summary>
    public partial class About : RadWindow
    {
        public About()
        {
            InitializeComponent();
        }
    }
}
