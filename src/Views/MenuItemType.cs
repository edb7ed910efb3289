/*
 * Menu item kinds numbered from zero, starting with Unknown and Empty.
 */
namespace RapidServiceRequest.Views
{
    public enum MenuItemType
    {
        Unknown = 0, Empty, Home, Requests, Equipment, Jobsites, ServiceClients, Login
    }
}
