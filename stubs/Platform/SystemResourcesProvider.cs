// Stands in for the Android head's system resources provider, which Xamarin.Forms' Application needs;
// the app uses none of the system styles, so the dictionary is empty.
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RapidServiceRequest.Droid
{
    internal class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
