using System.Collections.Generic;
using System.Linq;

namespace RapidServiceRequest.Resx
{
    /// <summary>
    /// The countries a jobsite can be in. The United States is the fallback for unknown codes.
    /// </summary>
    public static class Countries
    {
        public static readonly Country UnitedStates = new Country("US", "United States");

        public static IEnumerable<Country> Source { get; } = new[] { UnitedStates, new Country("CA", "Canada") };

        public static IEnumerable<string> AvailableCountryCodes()
        {
            return Source.Select(c => c.CountryAbbr);
        }
    }
}
