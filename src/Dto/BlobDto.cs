/*
 * Describes one stored blob by ID, name, title, description, provider key and thumbnail string.
 */
namespace RapidServiceRequest.Dto
{
    public class BlobDto
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ProviderKey { get; set; }
        public string Thumbnail { get; set; }
    }
}
