/*
 * Holds the safety official code entered in the update-code view, with change notification, and a
 * link to the main window model.
 */
namespace ERODS.ViewModels
{
    public class UpdateCodeViewModel : BaseViewModel
    {
        private string soCode;
        public MainWindowViewModel Parent { get; set; }
        #region Properties
        public string SOCode { get { return soCode; } set { soCode = value; NotifyPropertyChanged("SOCode"); } }
        #endregion
    }
}
