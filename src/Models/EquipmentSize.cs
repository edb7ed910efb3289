/*
 * Leaf of the equipment tree, stored in equipment_size and keyed by the server's EquipmentTypeID,
 * with ParentID pointing at its category.
 */
using System.Collections.Generic;
using RapidServiceRequest.Data;
using RapidServiceRequest.Dto;
using SQLite;

namespace RapidServiceRequest.Models
{
    [Table("equipment_size")]
    public class EquipmentSize : IID, IFromDto<EquipmentSize, EquipmentDto>
    {
        [Column("id"), PrimaryKey]
        public int ID { get; set; }
        [Column("parent_id")]
        public int ParentID { get; set; }
        [Column("name")]
        public string Name { get; set; }
        [Column("description")]
        public string Description { get; set; }

        /// <summary>
        /// CategoryName and Blobs are not columns and stay null after a load until a caller fills
        /// them.
        /// </summary>
        [Ignore]
        public string CategoryName { get; set; }

        [Ignore]
        public List<Blob> Blobs { get; set; }

        /// <summary>
        /// ParentID is left as it is; the category sets it.
        /// </summary>
        public EquipmentSize CreateFromDto(EquipmentDto dto)
        {
            ID = dto.EquipmentTypeID;
            Name = dto.EquipmentTypeName;
            Description = dto.Description;

            return this;
        }
    }
}
