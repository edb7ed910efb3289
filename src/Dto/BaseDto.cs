/*
 * Adds a message ID, message text and warning and error flags to every DTO that derives from it.
 */
namespace RapidServiceRequest.Dto
{
    public class BaseDto
    {
        public string MessageID { get; set; }
        public string Message { get; set; }
        public bool IsWarning { get; set; }
        public bool IsError { get; set; }
    }
}
