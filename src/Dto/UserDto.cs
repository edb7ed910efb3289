namespace RapidServiceRequest.Dto
{
    /// <summary>
    /// The user as the authentication calls return it; Authorization is the session token.
    /// </summary>
    public class UserDto : BaseDto
    {
        public int UserID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Authorization { get; set; }
    }
}
