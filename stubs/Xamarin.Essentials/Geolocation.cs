// Stands in for Xamarin.Essentials' Geolocation and Geocoding and their data types: they answer with
// the position (Geolocation.LastKnownLocation) and placemark (Geocoding.Placemark) that the host or a
// test sets; null means none is known.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Geolocation
    {
        public static Location LastKnownLocation { get; set; }

        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(LastKnownLocation);
    }

    public static class Geocoding
    {
        public static Placemark Placemark { get; set; }

        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude)
        {
            IEnumerable<Placemark> placemarks = Placemark == null ? new Placemark[0] : new[] { Placemark };
            return Task.FromResult(placemarks);
        }
    }

    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public class Placemark
    {
        public string CountryCode { get; set; }
    }
}
