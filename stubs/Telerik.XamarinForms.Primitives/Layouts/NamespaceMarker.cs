// Stands in for the Telerik.XamarinForms.Primitives.Layouts namespace, which the app only imports with
// `using` (src/Views/WorkRequests/JobListView.2.xaml.cs) and takes no type from; one type so it exists.
namespace Telerik.XamarinForms.Primitives.Layouts
{
    public static class NamespaceMarker
    {
    }
}
