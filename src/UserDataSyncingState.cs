/*
 * States of a user data sync: in progress, completed, or one of two errors.
 */
namespace RapidServiceRequest
{
    public enum UserDataSyncingState
    {
        Syncing = 0,
        Completed,
        RefreshNetworkError,
        GeneralError
    }
}
