/*
 * String constants for job request statuses; NotDisplayed's value contains a space, so it differs
 * from the member name.
 */
namespace RapidServiceRequest.Models
{
    public static class JobRequestStatus
    {
        public const string Pending = "Pending";
        public const string Active = "Active";
        public const string Upcoming = "Upcoming";
        public const string Completed = "Completed";
        public const string NotDisplayed = "Not Displayed";
    }
}
