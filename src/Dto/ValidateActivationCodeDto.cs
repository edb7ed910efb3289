/*
 * Holds the outcome of an activation-code check: a validity flag plus nullable client, customer
 * and person IDs and names.
 */
namespace RapidServiceRequest.Dto
{
    public class ValidateActivationCodeDto : BaseDto
    {
        public bool IsValid { get; set; }
        public int? ClientID { get; set; }
        public string ClientName { get; set; }
        public int? CustomerID { get; set; }
        public int? PersonID { get; set; }
        public string CustomerName { get; set; }
    }
}
