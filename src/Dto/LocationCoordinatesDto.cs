/*
 * Latitude and longitude as decimals, plus the BaseDto message and error flags.
 */
namespace RapidServiceRequest.Dto
{
    public class LocationCoordinatesDto: BaseDto
    {
        public decimal Latitude { get; set; }
        public decimal Longitude { get; set; }
    }
}
