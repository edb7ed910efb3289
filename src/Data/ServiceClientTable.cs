using System.Linq;
using RapidServiceRequest.Dto;
using RapidServiceRequest.Common;
using Xamarin.Forms;
using System.Collections.Generic;
using System;

namespace RapidServiceRequest.Data
{
	public class ServiceClientTable : Table<Models.ServiceClient, ServiceClientDto>
	{
		public ServiceClientTable(AppData dataProvider, ISessionProvider sessionProvider) : base(dataProvider, sessionProvider)
		{
		}

		/// <summary>
		/// Returns null when no client is primary. If several are flagged, only the first one found
		/// is returned.
		/// </summary>
		public Models.ServiceClient GetPrimary()
		{
			return this.Table.FirstOrDefault(r => r.IsPrimary == true);
		}

		/// <summary>
		/// Makes the given client the only primary one by saving the old and new rows in a single
		/// batch.
		/// </summary>
		public void SetPrimary(Models.ServiceClient newPrimary)
		{
			var itemsToUpdate = new List<Models.ServiceClient>();
			itemsToUpdate.Add(newPrimary);

			//Need to uncheck any existing primary is exists
			var existingPrimary = GetPrimary();

			// Only the IDs are compared, so passing the current primary, or passing null when none
			// exists, writes nothing.
			if (newPrimary?.ID == existingPrimary?.ID)
			{
				//New and existing are the same, no DB updates needed
				return;
			}

			if (existingPrimary != null)
			{
				//Uncheck the existing one
				existingPrimary.IsPrimary = false;
				itemsToUpdate.Add(existingPrimary);
			}

			// A null argument throws here whenever a primary already exists.
			newPrimary.IsPrimary = true;
			UpdateItemsLocal(itemsToUpdate);
		}

		/// <summary>
		/// The primary is read before the merge so the same client keeps the flag. The merge
		/// overwrites local rows with server data, which can clear IsPrimary, so the merged row is
		/// read back and flagged again; a primary the server no longer sends gives a new default.
		/// </summary>
		public override void MergeReceivedRecords(List<ServiceClientDto> receivedRecords)
		{
			var existingPrimary = GetPrimary();
			base.MergeReceivedRecords(receivedRecords);
			SetDefaultPrimary(existingPrimary == null ? null : FindLocal(existingPrimary.ID));
		}

		/// <summary>
		/// Picks a primary in this order: the given client, then the latest order date, then the
		/// latest added date, then any row. Rows with no order date are skipped in the second step.
		/// An empty table is left as is.
		/// </summary>
		private void SetDefaultPrimary(Models.ServiceClient existingPrimary = null)
		{
			if (this.Table.Count() == 0)
			{
				//Nothing in database to set
				return;
			}

			var primaryClient = existingPrimary;

			if (primaryClient == null)
			{
				//First try to find the most recently ordered one.
				//It's more likely that the most recently ordered one is the one that is in use
				primaryClient = this.Table.Where(r => r.DateLastOrderedUtc != default(DateTimeOffset))
											.OrderByDescending(r => r.DateLastOrderedUtc)
											.FirstOrDefault();
			}

			if (primaryClient == null)
			{
				//Next fall back on the most recently added
				primaryClient = this.Table.OrderByDescending(r => r.DateAddedUtc).FirstOrDefault();
			}

			if (primaryClient == null)
			{
				//Fall back on the first one
				primaryClient = this.Table.FirstOrDefault();
			}

			//Set the one found to be the primary
			primaryClient.IsPrimary = true;
			// Only the chosen row is written, so any other row that still has IsPrimary set is not
			// cleared.
			UpdateItemLocal(primaryClient);
		}

		public void CheckAndSetPrimaryClientIfNeeded()
		{
			var existingPrimary = GetPrimary();

			if (existingPrimary != null)
			{
				//Found one, no changes needed
				return;
			}

			SetDefaultPrimary();
		}

		/// <summary>
		/// The server adds the client first, and the local merge runs only after that call returns.
		/// </summary>
		public async System.Threading.Tasks.Task AddLocalAndRemote(string activationCode)
		{
			var dto = await dataProvider.ServiceClientsRemoteService.Add(activationCode, sessionProvider);
			await dataProvider.MergeReceivedServiceClients(dto);
		}
		
		public async System.Threading.Tasks.Task<ValidateActivationCodeDto> ValidateActivationCode(string activationCode)
		{
			return await dataProvider.ServiceClientsRemoteService.ValidateActivationCode(activationCode, sessionProvider);
		}

		/// <summary>
		/// Local rows are removed only when the server reports no error. An error response leaves
		/// local data unchanged and is handed back to the caller.
		/// </summary>
		public async System.Threading.Tasks.Task<BaseDto> DeleteLocalAndRemote(Models.ServiceClient clientToDelete)
		{
			var baseDtoResponse = await dataProvider.ServiceClientsRemoteService.Delete(clientToDelete.ServiceClientID, clientToDelete.ContractorID, sessionProvider);

			if (!baseDtoResponse.IsError)
			{
				//Need to also delete all the ServiceClient's test report along with their associated records.
				await dataProvider.DeleteServiceClientAssociatedRecords(clientToDelete);

				DeleteItemLocal(clientToDelete);

				// IsPrimary is read from the object passed in, not reloaded from the database.
				// After the row is deleted, a new primary is chosen from the clients that remain.
				if (clientToDelete.IsPrimary)
				{
					SetDefaultPrimary();
				}
			}

			return baseDtoResponse;
		}

		/// <summary>
		/// The same ServiceClientID can exist under different contractors, so both IDs are needed
		/// for an exact match.
		/// </summary>
		public Models.ServiceClient FindByClientAndContractorIDs(int clientID, int contractorID)
		{
			return Table.FirstOrDefault(r => r.ServiceClientID == clientID && r.ContractorID == contractorID);
		}

		/// <summary>
		/// Returns the first client with this ID, whatever its contractor.
		/// </summary>
		public Models.ServiceClient FindByClientID(int clientID)
		{
			return Table.FirstOrDefault(r => r.ServiceClientID == clientID);
		}
	}
}
