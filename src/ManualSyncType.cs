/*
 * Data sets that can be synced manually, numbered from zero.
 */
namespace RapidServiceRequest
{
    public enum ManualSyncType
    {
        ServiceClients = 0,
        Jobsites,
        Jobs,
        Equipments
    }
}
