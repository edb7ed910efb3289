/*
 * Shows one service client and its contractor. Each address is built as one line whenever
 * ServiceClient is assigned.
 */
using System;
using System.Linq;
using RapidServiceRequest.Common;
using RapidServiceRequest.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

using RapidServiceRequest.Data;
using RapidServiceRequest.Views;
using RapidServiceRequest.Views.Controls;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Resx;

namespace RapidServiceRequest.ViewModels.ServiceClients
{
	public class ScDetailViewModel: BaseViewModel
	{
        private ServiceClient serviceClient;
        public ScDetailViewModel(AppData appData) : base(appData)
	    {	    }

        public ServiceClient ServiceClient
        {
            get { return serviceClient; }
            set {
                // The addresses are recomputed on every assignment, even when SetProperty reports
                // no change.
                SetProperty(ref serviceClient, value);
                SetFormattedAddresses();
            }
        }

        private string serviceClientAddress;
        public string ServiceClientAddress
        {
            get { return serviceClientAddress; }
            set { SetProperty(ref serviceClientAddress, value); }
        }

        private string contractorAddress;
        public string ContractorAddress
        {
            get { return contractorAddress; }
            set { SetProperty(ref contractorAddress, value); }
        }

        /// <summary>
        /// Each address joins street, city and locality with ", " and skips blank parts. The
        /// locality puts a space between state and zip only when the state is not blank. For
        /// example, street "A", blank city, state "C" and zip "D" give "A, C D". With state also
        /// blank, the result is "A, D".
        /// </summary>
        private void SetFormattedAddresses()
        {
            //Service Client
            var scLocality = $"{ServiceClient.ServiceClientState}{(ServiceClient.ServiceClientState.IsNullOrWhitespace() ? "" : " ")}{ServiceClient.ServiceClientZipCode}";
            var scStreet = $"{ServiceClient.ServiceClientStreet}";
            var scCity = $"{ServiceClient.ServiceClientCity}";
            ServiceClientAddress = String.Join(", ", new string[] { scStreet, scCity, scLocality }.Where(s => !s.IsNullOrWhitespace()));

            //Contractor
            var conLocality = $"{ServiceClient.ContractorState}{(ServiceClient.ContractorState.IsNullOrWhitespace() ? "" : " ")}{ServiceClient.ContractorZipCode}";
            var conStreet = $"{ServiceClient.ContractorStreet}";
            var conCity = $"{ServiceClient.ContractorCity}";
            ContractorAddress = String.Join(", ", new string[] { conStreet, conCity, conLocality }.Where(s => !s.IsNullOrWhitespace()));
        }
	}
}
