/*
 * Adds ID lookups and server sync on top of BaseTable for entities that can be built from a DTO. A
 * merge diffs the set of local IDs against the set of received IDs through Changesets. It then
 * deletes, updates and inserts one row at a time through the BaseTable methods, so a subclass that
 * overrides those methods changes the merge too. MergeReceivedRecord handles a single DTO and
 * never deletes.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using SQLite;
using RapidServiceRequest.Common;
using RapidServiceRequest.Extensions;

namespace RapidServiceRequest.Data
{
	public class Table<TEntity, TDto> : BaseTable<TEntity> where TEntity : class, IID, IFromDto<TEntity, TDto>, new() where TDto : class
	{
		public Table(AppData dataProvider, ISessionProvider sessionProvider) : base(dataProvider, sessionProvider)
		{

		}

		public virtual TEntity FindLocal(int id)
		{
			return Table.FirstOrDefault(i => i.ID == id);
		}

		/// <summary>
		/// A null list gives null rather than an empty list. Repeated IDs are collapsed before the
		/// query runs.
		/// </summary>
		public virtual List<TEntity> FindLocal(List<int> ids)
		{
			if (ids == null)
			{
				return null;
			}
			var lookup = ids.ToHashSet();
			return Table.Where(i => lookup.Contains(i.ID)).ToList();
		}

		public virtual void MergeConvertedRecords(List<TEntity> receivedRecords)
		{
			if (receivedRecords == null)
			{
				return;
			}

			var existingRecords = GetAllLocal();
			var recordsET = existingRecords.Select(p => p.ID).ToHashSet();
			var recordsRT = receivedRecords.Select(p => p.ID).ToHashSet();

			var changesets = Changesets<int>.Get(recordsET, recordsRT);

			//Delete from DB
			foreach (var id in changesets.Delete)
			{
				// IDs to delete are resolved against the local rows. Updates and inserts below
				// take the received record instead, so the stored row ends up exactly as the
				// server sent it.
				var itemToDelete = existingRecords.FirstOrDefault(p => p.ID == id);
				DeleteItemLocal(itemToDelete);
			}

			//Update changed ones
			foreach (var id in changesets.Update)
			{
				var recordToUpdate = receivedRecords.FirstOrDefault(p => p.ID == id);
				UpdateItemLocal(recordToUpdate);
			}

			//Add new
			foreach (var id in changesets.New)
			{
				var recordToInsert = receivedRecords.FirstOrDefault(p => p.ID == id);
				InsertItemLocal(recordToInsert);
			}
		}

		protected TEntity FromDto(TDto dto)
		{
			return new TEntity().CreateFromDto(dto);
		}

		public virtual void MergeReceivedRecords(List<TDto> receivedRecords)
		{
			if (receivedRecords == null)
			{
				return;
			}

			var existingRecords = GetAllLocal();
			// This is a deferred query. Each pass over it, including every FirstOrDefault below,
			// runs FromDto again on the DTOs up to the match and yields a new entity.
			IEnumerable<TEntity> convertedList = receivedRecords.Select(p => FromDto(p));
			var recordsET = existingRecords.Select(p => p.ID).ToHashSet();
			var recordsRT = convertedList.Select(p => p.ID).ToHashSet();

			var changesets = Changesets<int>.Get(recordsET, recordsRT);

			//Delete from DB
			foreach (var id in changesets.Delete)
			{
				var itemToDelete = existingRecords.FirstOrDefault(p => p.ID == id);
				DeleteItemLocal(itemToDelete);
			}

			//Update changed ones
			foreach (var id in changesets.Update)
			{
				var recordToUpdate = convertedList.FirstOrDefault(p => p.ID == id);
				UpdateItemLocal(recordToUpdate);
			}

			//Add new
			foreach (var id in changesets.New)
			{
				var recordToInsert = convertedList.FirstOrDefault(p => p.ID == id);
				InsertItemLocal(recordToInsert);
			}
		}

		public TEntity MergeReceivedRecord(TDto receivedRecord)
		{
			var convertedRecord = FromDto(receivedRecord);
			// Existence is checked by the converted record's ID. The value returned is the
			// converted entity that was written, not a row read back from the table.
			var existingRecord = FindLocal(convertedRecord.ID);
			if (existingRecord == null)
			{
				InsertItemLocal(convertedRecord);
			}
			else
			{
				UpdateItemLocal(convertedRecord);
			}
			return convertedRecord;
		}

		public virtual void DeleteItemsLocal(IEnumerable<TEntity> items)
		{
			if (items.Count() == 0)
			{
				return;
			}
			
			// The table is read once, and each passed item is swapped for the stored row with the
			// same ID before it is deleted.
			var existingRecords = GetAllLocal();
			foreach (var item in items)
			{
				var itemToDelete = existingRecords.FirstOrDefault(p => p.ID == item.ID);
				DeleteItemLocal(itemToDelete);
			}
		}
	}
}
