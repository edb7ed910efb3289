// Stands in for the Telerik.XamarinForms.Input.AutoComplete namespace, which the app only imports with
// `using` (src/Views/AutoSuggest/AutoCompleteItem.cs) and takes no type from; one type so it exists.
namespace Telerik.XamarinForms.Input.AutoComplete
{
    public static class NamespaceMarker
    {
    }
}
