/*
 * Describes one jobsite: name, description, address parts, parcel and cross-street details,
 * powerline flag, coordinates, verify status and type ID. It has the same fields as
 * AddEditJobsiteDto, but without the BaseDto message and error members.
 */
namespace RapidServiceRequest.Dto
{
    public class JobsiteDto
    {
        public int JobsiteID { get; set; }
        public string JobsiteName { get; set; }
        public string JobsiteDescription { get; set; }
        public string Location { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string ParcelNumber { get; set; }
        public string XStreet { get; set; }
        public string BldgLot { get; set; }
        public bool IsPowerlinePresent { get; set; }
        public decimal Latitude { get; set; }
        public decimal Longitude { get; set; }
        public byte VerifyStatus { get; set; }
        /// <summary>
        /// Matches JobsiteTypeDto.TypeID, which pairs this ID with a readable type name.
        /// </summary>
        public int TypeID { get; set; }
    }
}
