/*
 * Table for EquipmentSizeBlob rows built on TableLongId, with BlobDtoWithParentId as the transfer
 * type. It adds no members.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.Dto;
using RapidServiceRequest.Models;

namespace RapidServiceRequest.Data
{
    public class EquipmentSizeBlobTable : TableLongId<EquipmentSizeBlob, BlobDtoWithParentId>
    {
        public EquipmentSizeBlobTable(AppData dataProvider, ISessionProvider sessionProvider) : base(dataProvider, sessionProvider)
        {
        }
    }
}
