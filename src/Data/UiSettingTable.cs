/*
 * Reads and clears the UI settings stored for one service client, matched on both the client ID
 * and its contractor ID. Reads come back ordered by SortOrder. Clearing hands the matching query
 * to the inherited DeleteItemsLocal, which deletes each matching stored row.
 */
using System.Collections.Generic;
using System.Linq;
using RapidServiceRequest.Common;
using RapidServiceRequest.Dto;

namespace RapidServiceRequest.Data
{
	public class UiSettingTable : Table<Models.UiSetting, UiSettingDtoWithServiceClientId>
	{
		public UiSettingTable(AppData dataProvider, ISessionProvider sessionProvider) : base(dataProvider, sessionProvider)
		{
		}

		public List<Models.UiSetting> GetForServiceClientLocal(int serviceClientID, int serviceClientContractorID)
		{
			return this.Table.Where(p => p.ServiceClientID == serviceClientID && p.ServiceClientContractorID == serviceClientContractorID)
							 .OrderBy(p => p.SortOrder)
							 .ToList();
		}

		//Used when ServiceClient is changing
		public void DeleteForServiceClientLocal(int serviceClientID, int serviceClientContractorID)
		{
			var setToDelete = this.Table.Where(p => p.ServiceClientID == serviceClientID && p.ServiceClientContractorID == serviceClientContractorID);
			DeleteItemsLocal(setToDelete);
		}
	}
}
