/*
 * Table for EquipmentCategory rows mapped from EquipmentDto. It adds no members beyond its base
 * class.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.Dto;
using RapidServiceRequest.Models;

namespace RapidServiceRequest.Data
{
    public class EquipmentCategoryTable : Table<EquipmentCategory, EquipmentDto>
    {
        public EquipmentCategoryTable(AppData dataProvider, ISessionProvider sessionProvider) : base(dataProvider, sessionProvider)
        {
        }
    }
}
