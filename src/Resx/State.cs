using RapidServiceRequest.Views.AutoSuggest;

namespace RapidServiceRequest.Resx
{
    /// <summary>
    /// A state or province of the jobsite address form, with its postal abbreviation.
    /// </summary>
    public class State
    {
        public State(string stateAbbr, string stateName)
        {
            StateAbbr = stateAbbr;
            StateName = stateName;
        }

        public string StateAbbr { get; }
        public string StateName { get; }

        public AutoCompleteItem ToAutoCompleteItem()
        {
            return new AutoCompleteItem(StateName, StateName, this);
        }
    }
}
