/*
 * Keeps the client-to-equipment link rows in step with server data and finds which service clients
 * have a given equipment size. These rows are keyed by the pair (ClientID, EquipID) rather than by
 * one ID. The merge therefore repeats the base Table merge with tuple keys instead of inheriting
 * it, deleting, updating and inserting one row at a time.
 */
using RapidServiceRequest.Models;
using System.Collections.Generic;
using System.Linq;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Common;

namespace RapidServiceRequest.Data
{	
	public class ServiceClientEquipmentTable : BaseTable<ServiceClientEquipment>
	{
		public ServiceClientEquipmentTable(AppData dataProvider, ISessionProvider sessionProvider) : base(dataProvider, sessionProvider)
		{
		}

		public virtual void MergeRecords(List<ServiceClientEquipment> receivedRecords)
		{
			if (receivedRecords == null)
			{
				return;
			}

			var existingRecords = GetAllLocal();
			// Both sides are reduced to key pairs. Duplicate pairs in the received list collapse
			// into one, and the lookups below then take the first record that matches.
			var recordsET = existingRecords.Select(p => (p.ClientID, p.EquipID)).ToHashSet();
			var recordsRT = receivedRecords.Select(p => (p.ClientID, p.EquipID)).ToHashSet();

			var changesets = Changesets<(int ClientID, int EquipID)>.Get(recordsET, recordsRT);

			//Delete from DB
			foreach (var id in changesets.Delete)
			{
				var itemToDelete = existingRecords.FirstOrDefault(p => (p.ClientID == id.ClientID && p.EquipID == id.EquipID));
				DeleteItemLocal(itemToDelete);
			}

			//Update changed ones
			foreach (var id in changesets.Update)
			{
				var recordToUpdate = receivedRecords.FirstOrDefault(p => (p.ClientID == id.ClientID && p.EquipID == id.EquipID));
				UpdateItemLocal(recordToUpdate);
			}

			//Add new
			foreach (var id in changesets.New)
			{
				var recordToInsert = receivedRecords.FirstOrDefault(p => (p.ClientID == id.ClientID && p.EquipID == id.EquipID));
				InsertItemLocal(recordToInsert);
			}
		}

		public List<Models.ServiceClient> GetForEquipmentSize(int equipmentSizeID)
		{
			var clientEquipment = Table.Where(e => e.EquipID == equipmentSizeID).ToList();
			// Loads every service client and keeps those whose ServiceClientID, not their ID,
			// appears among the ClientID values of the matching link rows.
			return dataProvider.ServiceClientTable.GetAllLocal().Where(t => clientEquipment.Any(c => c.ClientID == t.ServiceClientID)).ToList();
		}
	}
}
