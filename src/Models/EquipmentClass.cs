using System.Collections.Generic;
using System.Linq;
using RapidServiceRequest.Data;
using RapidServiceRequest.Dto;
using SQLite;

namespace RapidServiceRequest.Models
{
    /// <summary>
    /// Top level of the equipment tree (class → category → size). Each level is keyed by the
    /// server's EquipmentTypeID and points at its parent with ParentID.
    /// </summary>
    [Table("equipment_class")]
    public class EquipmentClass : IID, IFromDto<EquipmentClass, EquipmentDto>
    {
        [Column("id"), PrimaryKey]
        public int ID { get; set; }
        [Column("name")]
        public string Name { get; set; }
        [Column("description")]
        public string Description { get; set; }

        [Ignore]
        public List<EquipmentCategory> Categories { get; set; }

        /// <summary>
        /// Also builds the categories and their sizes from the sub types.
        /// </summary>
        public EquipmentClass CreateFromDto(EquipmentDto dto)
        {
            ID = dto.EquipmentTypeID;
            Name = dto.EquipmentTypeName;
            Description = dto.Description;
            Categories = dto.SubTypesOrDefault.Select(p => new EquipmentCategory { ParentID = ID }.CreateFromDto(p)).ToList();

            return this;
        }
    }
}
