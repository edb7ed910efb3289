// Stands in for Xamarin.Essentials' Connectivity: reports Internet until the host or a test sets
// NetworkAccess to another value (e.g. NetworkAccess.None for offline).
namespace Xamarin.Essentials
{
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }
}
