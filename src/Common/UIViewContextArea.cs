/*
 * App areas a view context can belong to, with Unknown as zero.
 */
namespace RapidServiceRequest.Common
{
    public enum UIViewContextArea
    {
        Unknown = 0,
        Profile,
        Home,
        Requests,
        Equipment,
        Jobsites,
        ServiceClients,
    }
}
