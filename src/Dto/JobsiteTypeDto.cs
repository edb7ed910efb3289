/*
 * Pairs a jobsite type ID with its display name.
 */
namespace RapidServiceRequest.Dto
{
    public class JobsiteTypeDto
    {
        public int TypeID { get; set; }
        public string TypeName { get; set; }
    }
}
