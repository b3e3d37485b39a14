/*
 * Holds the search criteria entered in the search form, each with a change notification, and runs
 * a search through the parent window's web service client. Update builds one request from the
 * current criteria. It replaces Results with the response, so results from an earlier search are
 * discarded. The carrier field also accepts a DOT number, which Update detects and sends in the
 * request's number field.
 */
using LANMEMEX.ELD.Infrastructure.ServiceAccess;
using LANMEMEX.ELD.Models.Lookups;
using System;
using System.Collections.Generic;

namespace ERODS.ViewModels
{
    public class SearchResultsViewModel : BaseResultsViewModel
    {
        #region Properties
        private DateTime? dateFrom;
        private DateTime? dateTo;
        private int? dotNumber;
        private string carrierName;
        private string firstName;
        private string lastName;
        private string licenseStateCode;
        private string licenseNumber;
        private string soKey;

        public DateTime? DateFrom { get { return dateFrom; } set { dateFrom = value; NotifyPropertyChanged("DateFrom"); } }
        public DateTime? DateTo { get { return dateTo; } set { dateTo = value; NotifyPropertyChanged("DateTo"); } }
        public int? DOTNumber { get { return dotNumber; } set { dotNumber = value; NotifyPropertyChanged("DOTNumber"); } }
        public string CarrierName { get { return carrierName; } set { carrierName = value; NotifyPropertyChanged("CarrierName"); } }
        public string FirstName { get { return firstName; } set { firstName = value; NotifyPropertyChanged("FirstName"); } }
        public string LastName { get { return lastName; } set { lastName = value; NotifyPropertyChanged("LastName"); } }
        public string LicenseStateCode { get { return licenseStateCode; } set { licenseStateCode = value; NotifyPropertyChanged("LicenseStateCode"); } }
        public string LicenseNumber { get { return licenseNumber; } set { licenseNumber = value; NotifyPropertyChanged("LicenseNumber"); } }
        public string SOKey { get { return soKey; } set { soKey = value; NotifyPropertyChanged("SOKey"); } }

        private List<State> states;
        /// <summary>
        /// List of states the view offers for the licence state choice; it is filled from outside
        /// this class.
        /// </summary>
        public List<State> States { get { return states; } set { states = value; NotifyPropertyChanged("States"); } }

        #endregion
        /// <summary>
        /// Needs Parent and Parent.WSClient to be set; any failure in the service call propagates
        /// to the caller.
        /// </summary>
        public void Update()
        {
            int dotNumber;
            var carrier = CarrierName;
            int? dot = null;
            // The carrier box doubles as a DOT number field. Input "12345" parses, so the request
            // carries DOTNumber 12345 and an empty carrier name. Text that is not a whole number,
            // or a blank box, leaves DOTNumber null and sends the text as typed.
            if (!string.IsNullOrWhiteSpace(CarrierName) && int.TryParse(carrier, out dotNumber))
            {
                carrier = "";
                dot = dotNumber;
            }

            // SOKey is sent as the inspector key; the date range and driver details go through
            // unchanged, including nulls.
            var response = Parent.WSClient.Search(new SearchRequest()
            {
                DateFrom = DateFrom,
                DateTo = DateTo,
                DOTNumber = dot,
                CarrierName = carrier,
                DriverFirstName = FirstName,
                DriverLastName = LastName,
                LicenseState = LicenseStateCode,
                LicenseNumber = LicenseNumber,
                InspectorKey = SOKey
            });

            // The response's list replaces Results outright instead of being merged.
            Results = response.Results;
        }
    }
}
