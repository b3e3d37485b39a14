using LANMEMEX.ELD.Models.Registration;
using System.Collections.Generic;

namespace ERODS.ViewModels
{
    /// <summary>
    /// The registered ELDs that the ELD list window shows, under a title that tells when they were
    /// last refreshed.
    /// </summary>
    public class ELDListViewModel : BaseViewModel
    {
        private IEnumerable<Device> elds;
        private string title;

        public MainWindowViewModel Parent { get; set; }

        public IEnumerable<Device> ELDs { get { return elds; } set { elds = value; NotifyPropertyChanged("ELDs"); } }

        public string Title { get { return title; } set { title = value; NotifyPropertyChanged("Title"); } }
    }
}
