/*
 * Generic SQLite access for one entity type. Every member reaches the connection through the
 * shared AppData on each call, so all tables use the same connection, and Table builds a new query
 * each time it is read. The two insert methods lock on that connection; the other reads and writes
 * call it directly.
 */
using System.Collections.Generic;
using SQLite;

namespace RapidServiceRequest.Data
{
	public class BaseTable<TEntity> where TEntity : class, new()
	{
		protected AppData dataProvider;
		protected Common.ISessionProvider sessionProvider;

		protected SQLiteConnection Connection => dataProvider.Database.Connection;
		protected TableQuery<TEntity> Table => Connection.Table<TEntity>();

		public BaseTable(AppData dataProvider, Common.ISessionProvider sessionProvider)
		{
			this.dataProvider = dataProvider;
			this.sessionProvider = sessionProvider;
		}

		public List<TEntity> GetAllLocal()
		{
			return Table.ToList();
		}

		public virtual int InsertItemLocal(TEntity item)
		{
			// The new key is read back as the connection's last inserted rowid, so inserts from the
			// sync thread and the UI thread must not interleave on the shared connection.
			lock (Connection)
			{
				return Connection.Insert(item);
			}
		}

		/// <summary>
		/// By default this only seeds an empty table. For example, a table that already has 3 rows
		/// inserts nothing and returns 0. Pass false to insert the whole batch regardless.
		/// </summary>
		public virtual int InsertItemsLocal(IEnumerable<TEntity> items, bool isOnlyInsertIfEmpty = true)
		{
			if (isOnlyInsertIfEmpty == false || Table.Count() == 0)
			{
				lock (Connection)
				{
					return Connection.InsertAll(items);
				}
			}

			return 0;
		}

		public virtual int UpdateItemLocal(TEntity item)
		{
			return Connection.Update(item);
		}

		public virtual int UpdateItemsLocal(IEnumerable<TEntity> items)
		{
			return Connection.UpdateAll(items);
		}

		public virtual int DeleteItemLocal(TEntity item)
		{
			return Connection.Delete(item);
		}

		public virtual int DeleteAllLocal()
		{
			return Connection.DeleteAll<TEntity>();
		}

		public virtual int Count()
		{
			return Table.Count();
		}
	}
}
