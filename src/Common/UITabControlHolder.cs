/*
 * Pairs a UITab with an RSRScreenContentView; both stay settable after construction.
 */
using RapidServiceRequest.Views;
using Xamarin.Forms;

namespace RapidServiceRequest.Common
{
    public class UITabControlHolder
    {
        public UITab Tab { get; set; }

        public RSRScreenContentView View { get; set; }

        public UITabControlHolder(UITab tab, RSRScreenContentView view)
        {
            Tab = tab;
            View = view;
        }
    }
}
