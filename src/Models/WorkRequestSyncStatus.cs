/*
 * Integer codes for a work request's sync state, from Draft 0 to SendSuccess 3.
 */
namespace RapidServiceRequest.Models
{
    public static class WorkRequestSyncStatus
    {
        public const int Draft = 0;
        public const int Resend = 1;
        public const int SendError = 2;
        public const int SendSuccess = 3;
    }
}
