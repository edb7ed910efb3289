/*
 * Middle level of the equipment tree, stored in equipment_category. CreateFromDto fills it from a
 * server equipment type and builds its child sizes, stamping each size with this category's ID as
 * ParentID.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RapidServiceRequest.Data;
using RapidServiceRequest.Dto;
using SQLite;

namespace RapidServiceRequest.Models
{
    [Table("equipment_category")]
    public class EquipmentCategory : IID, IFromDto<EquipmentCategory, EquipmentDto>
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
        /// Title-cases with the current culture, e.g. "large pumps" gives "Large Pumps"; a null
        /// Name gives an empty string.
        /// </summary>
        [Ignore]
        public string NameCapitalized => CultureInfo.CurrentCulture.TextInfo.ToTitleCase(Name ?? "");

        [Ignore]
        public List<EquipmentSize> Sizes { get; set; }

        /// <summary>
        /// Sizes is not a column, so after a database load it is null and this reads 0.
        /// </summary>
        [Ignore]
        public int SizeCount => Sizes?.Count ?? 0;

        /// <summary>
        /// ParentID is left as it is; the class sets it. The sizes are built from the sub types.
        /// </summary>
        public EquipmentCategory CreateFromDto(EquipmentDto dto)
        {
            ID = dto.EquipmentTypeID;
            Name = dto.EquipmentTypeName;
            Description = dto.Description;
            // ID is assigned above first, so each size's ParentID gets the new value and not a
            // stale one.
            Sizes = dto.SubTypesOrDefault.Select(p => new EquipmentSize { ParentID = ID }.CreateFromDto(p)).ToList();

            return this;
        }
    }
}
