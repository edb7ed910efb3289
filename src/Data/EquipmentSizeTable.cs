/*
 * Table for EquipmentSize rows mapped from EquipmentDto. It adds no members beyond its base class.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.Dto;
using RapidServiceRequest.Models;

namespace RapidServiceRequest.Data
{
    public class EquipmentSizeTable : Table<EquipmentSize, EquipmentDto>
    {
        public EquipmentSizeTable(AppData dataProvider, ISessionProvider sessionProvider) : base(dataProvider, sessionProvider)
        {
        }
    }
}
