using RapidServiceRequest.Views.AutoSuggest;

namespace RapidServiceRequest.Resx
{
    /// <summary>
    /// A country of the jobsite address form. CountryAbbr is the ISO 3166 two-letter code.
    /// </summary>
    public class Country
    {
        public Country(string countryAbbr, string countryName)
        {
            CountryAbbr = countryAbbr;
            CountryName = countryName;
        }

        public string CountryAbbr { get; }
        public string CountryName { get; }

        public AutoCompleteItem ToAutoCompleteItem()
        {
            return new AutoCompleteItem(CountryName, CountryName, this);
        }
    }
}
