namespace ERODS.ViewModels
{
    /// <summary>
    /// The credentials being entered in the Login window and the error of the last attempt.
    /// </summary>
    public class LoginViewModel : BaseViewModel
    {
        private string userID;
        private string password;
        private string errorMessage;

        public MainWindowViewModel Parent { get; set; }

        public string UserID { get { return userID; } set { userID = value; NotifyPropertyChanged("UserID"); } }

        public string Password { get { return password; } set { password = value; NotifyPropertyChanged("Password"); } }

        public string ErrorMessage { get { return errorMessage; } set { errorMessage = value; NotifyPropertyChanged("ErrorMessage"); } }
    }
}
