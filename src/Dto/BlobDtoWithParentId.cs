/*
 * Pairs a BlobDto with the integer ID of the record that owns it.
 */
namespace RapidServiceRequest.Dto
{
    public class BlobDtoWithParentId
    {
        public int ParentId { get; set; }
        public BlobDto Blob { get; set; }
    }
}
