/*
 * Job statuses with explicit, non-contiguous codes from Default -1 to Booked 128; numbers between
 * them have no name.
 */
namespace RapidServiceRequest.Views.Home
{
    public enum JobStatus
    {
        Default = -1,
        None = 0,
        Canceled = 1,
        WillCall = 2,
        WaitList = 3,
        Ordered = 4,
        WashOut = 16,
        InRoute = 25,
        OnJob = 30,
        Clear = 32,
        Returning = 45,
        BackAtBase = 50,
        AwaitingConfirmation = 60,
        Confirmed = 64,
        Acknowledged = 70,
        Unknown = 100,
        Booked = 128
    }
}
