/*
 * Table for EquipmentClass rows mapped from EquipmentDto. It adds no members beyond its base
 * class.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.Dto;
using RapidServiceRequest.Models;

namespace RapidServiceRequest.Data
{
    public class EquipmentClassTable : Table<EquipmentClass, EquipmentDto>
    {
        public EquipmentClassTable(AppData dataProvider, ISessionProvider sessionProvider) : base(dataProvider, sessionProvider)
        {
        }
    }
}
