/*
 * Base for views that list record headers found by the web service. It holds the current Results
 * with change notification and loads a chosen record into the parent window model.
 */
using LANMEMEX.ELD.Infrastructure.ServiceAccess;
using LANMEMEX.ELD.Models;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace ERODS.ViewModels
{
    public class BaseResultsViewModel : BaseViewModel
    {
        #region Variables/Properties
        private IEnumerable<Header> results = new List<Header>();
        public IEnumerable<Header> Results
        {
            get
            {
                return results;
            }
            set
            {
                results = value;
                NotifyPropertyChanged("Results");
            }
        }
        #endregion
        #region Methods
        public MainWindowViewModel Parent { get; set; }

        /// <summary>
        /// Routed command handler: e.Parameter must be the record's Guid, or the cast throws.
        /// Parent and its WSClient must be set first. Assigning Parent.EROD starts the parent's day
        /// and event selection.
        /// </summary>
        public void LoadFromWebservice(object sender, ExecutedRoutedEventArgs e)
        {
            Parent.EROD = Parent.WSClient.GetEROD(new GetERODRequest()
            {
                Id = (Guid)e.Parameter
            }).EROD;
        }

        #endregion
    }
}
