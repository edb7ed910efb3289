/*
 * Mirrors the int-keyed Table for entities whose ID is a long: the same find, merge and delete
 * flow, with Changesets built over long keys. Local and received ID sets are diffed, then rows are
 * deleted, updated and inserted one at a time through the BaseTable methods. MergeReceivedRecord
 * upserts a single DTO and never deletes.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using SQLite;
using RapidServiceRequest.Common;
using RapidServiceRequest.Extensions;

namespace RapidServiceRequest.Data
{
	//To look up things by LongId, not INT hence the "LongId" at the end of the class name
	public class TableLongId<TEntity, TDto> : BaseTable<TEntity> where TEntity : class, ILongID, IFromDto<TEntity, TDto>, new() where TDto : class
	{
		public TableLongId(AppData dataProvider, ISessionProvider sessionProvider) : base(dataProvider, sessionProvider)
		{

		}

		public virtual TEntity FindLocal(long id)
		{
			return Table.FirstOrDefault(i => i.ID == id);
		}

		/// <summary>
		/// A null list gives null rather than an empty list. Repeated IDs are reduced to a single
		/// lookup entry.
		/// </summary>
		public virtual List<TEntity> FindLocal(List<long> ids)
		{
			if (ids == null)
			{
				return null;
			}
			var lookup = ids.ToHashSet();
			return Table.Where(i => lookup.Contains(i.ID)).ToList();
		}

		/// <summary>
		/// Takes entities that are already converted, so received rows replace local ones by ID as
		/// they are. A null list leaves the table untouched.
		/// </summary>
		public virtual void MergeConvertedRecords(List<TEntity> receivedRecords)
		{
			if (receivedRecords == null)
			{
				return;
			}

			var existingRecords = GetAllLocal();
			var recordsET = existingRecords.Select(p => p.ID).ToHashSet();
			var recordsRT = receivedRecords.Select(p => p.ID).ToHashSet();

			var changesets = Changesets<long>.Get(recordsET, recordsRT);

			//Delete from DB
			foreach (var id in changesets.Delete)
			{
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
			// Deferred: the DTOs are converted again each time this sequence is enumerated. The ID
			// set and each lookup below therefore work on separate entity instances.
			IEnumerable<TEntity> convertedList = receivedRecords.Select(p => FromDto(p));
			var recordsET = existingRecords.Select(p => p.ID).ToHashSet();
			var recordsRT = convertedList.Select(p => p.ID).ToHashSet();

			var changesets = Changesets<long>.Get(recordsET, recordsRT);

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
			// If no row has this ID the record is inserted; otherwise it overwrites the stored
			// row. Either way the converted entity is returned.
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
			
			// One snapshot of the table is taken, and each passed item is replaced by the stored
			// row with the same ID before deletion.
			var existingRecords = GetAllLocal();
			foreach (var item in items)
			{
				var itemToDelete = existingRecords.FirstOrDefault(p => p.ID == item.ID);
				DeleteItemLocal(itemToDelete);
			}
		}
	}
}
