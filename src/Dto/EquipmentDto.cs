/*
 * Describes an equipment type as a tree: each node has its own sub-types, blobs and the client IDs
 * it applies to. Two computed properties, hidden from JSON, give null-safe views of the tree and
 * its blobs.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace RapidServiceRequest.Dto
{
    public class EquipmentDto
    {
        public int EquipmentTypeID { get; set; }
        public string EquipmentTypeName { get; set; }
        public string Description { get; set; }
        public List<EquipmentDto> SubTypes { get; set; }
        public List<BlobDto> Blobs { get; set; }
        public List<int> ClientIDs { get; set; }
        
        /// <summary>
        /// Returns a new empty list when SubTypes is null, so recursive walks over the tree need no
        /// null checks. Adding to that fallback list does not change SubTypes.
        /// </summary>
        [JsonIgnore]
        public List<EquipmentDto> SubTypesOrDefault => SubTypes ?? new List<EquipmentDto>();

        /// <summary>
        /// Wraps each blob with this node's EquipmentTypeID as ParentId. For example, type 7 with
        /// two blobs gives two entries whose ParentId is 7. Null Blobs gives an empty list, and
        /// each read builds a new list.
        /// </summary>
        [JsonIgnore]
        public List<BlobDtoWithParentId> BlobsWithParentIdOrDefault =>
            Blobs?.Select(
                blob => new BlobDtoWithParentId
                {
                    Blob = blob,
                    ParentId = EquipmentTypeID
                }
            )
            .ToList() ?? new List<BlobDtoWithParentId>();
    }
}
