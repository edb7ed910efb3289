namespace RapidServiceRequest.Models
{
    /// <summary>
    /// Values of the VerifyStatus byte on jobs and jobsites.
    /// </summary>
    public enum VerifyStatus
    {
        NotVerified = 0,
        Verified = 1
    }
}
