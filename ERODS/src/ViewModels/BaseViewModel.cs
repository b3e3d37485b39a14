using System.ComponentModel;

namespace ERODS.ViewModels
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for the named property.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
