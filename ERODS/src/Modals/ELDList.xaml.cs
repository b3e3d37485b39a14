using ERODS.ViewModels;
using Telerik.Windows.Controls;

namespace ERODS.Modals
{
    /// <summary>
    /// The registered ELDs of the local database.
    /// </summary>
    public partial class ELDList : RadWindow
    {
        public ELDListViewModel VM
        {
            get { return (ELDListViewModel)DataContext; }
        }

        public ELDList()
        {
            InitializeComponent();
        }
    }
}
