using RapidServiceRequest.Data;
using RapidServiceRequest.Dto;
using SQLite;

namespace RapidServiceRequest.Models
{
    /// <summary>
    /// Links an equipment size to a blob by the server's blob ID.
    /// </summary>
    [Table("equipment_size_blob")]
    public class EquipmentSizeBlob : ILongID, IFromDto<EquipmentSizeBlob, BlobDtoWithParentId>
    {
        [Column("id"), PrimaryKey]
        public long ID
        {
            // Packed like Job.ID: the size ID in the high 32 bits and the blob ID in the low 32
            // bits, so one link maps to one row. The setter only lets SQLite-net load the column.
            get => (long)EquipmentSizeID << 32 | (long)BlobID;
            set { }
        }
        [Column("equipment_size_id")]
        public int EquipmentSizeID { get; set; }
        [Column("blob_id")]
        public int BlobID { get; set; }

        public EquipmentSizeBlob CreateFromDto(BlobDtoWithParentId dto)
        {
            EquipmentSizeID = dto.ParentId;
            BlobID = dto.Blob.ID;

            return this;
        }
    }
}
