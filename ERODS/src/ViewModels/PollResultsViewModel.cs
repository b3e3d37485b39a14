/*
 * Polls the web service for record headers sent to the parent's safety official code and adds them
 * to Results, newest first. Each poll asks only for what arrived since the parent's LastPoll and
 * then advances it.
 */
using LANMEMEX.ELD.Infrastructure.ServiceAccess;
using LANMEMEX.ELD.Models;
using System.Collections.Generic;
using System.Linq;

namespace ERODS.ViewModels
{
    public class PollResultsViewModel : BaseResultsViewModel
    {
        private string soCode;
        /// <summary>
        /// Changing the code to a different value empties Results, so headers from the old code are
        /// not mixed with the new one.
        /// </summary>
        public string SOCode { get { return soCode; } set { if (soCode != value) { Results = new List<Header>(); } soCode = value; NotifyPropertyChanged("SOCode"); } }
        public void Update()
        {
            // With a blank or whitespace-only key, no request is made and Results stays as it is.
            if (!string.IsNullOrWhiteSpace(Parent.LookupKey))
            {
                var response = Parent.WSClient.Poll(new PollRequest()
                {
                    InspectorKey = Parent.LookupKey,
                    LastPoll = Parent.LastPoll
                });
                Parent.LastPoll = response.AsOfTime;
                // Old and new headers are merged, Distinct drops repeats according to Header's
                // equality, and the list is sorted by CurrentDateTime, newest first.
                Results = Results.ToList().Concat(response.Results).Distinct().OrderByDescending(x => x.CurrentDateTime);
            }
        }
    }
}
