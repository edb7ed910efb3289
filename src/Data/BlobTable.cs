/*
 * Keeps the local blob rows. It finds a blob by provider key and lists the blobs linked to
 * equipment sizes through the equipment_size_blob join table. It moves a blob's download state
 * only through a conditional SQL update. Deleting a blob removes its file before the row.
 */
using System.Collections.Generic;
using System.Linq;
using RapidServiceRequest.Common;
using RapidServiceRequest.Dto;
using RapidServiceRequest.Models;

namespace RapidServiceRequest.Data
{
    public class BlobTable : Table<Blob, BlobDto>
    {
        public BlobTable(AppData dataProvider, ISessionProvider sessionProvider) : base(dataProvider, sessionProvider)
        {
        }

        /// <summary>
        /// Removes the blob's file before the row. The return value is whatever the base class
        /// returns.
        /// </summary>
        public override int DeleteItemLocal(Blob item)
        {
            item.DeleteFile();
            return base.DeleteItemLocal(item);
        }
        public Blob FindByKey(string key)
        {
            // Returns null when no row has this key. If several rows share the key, only the first
            // is returned.
            return Table.FirstOrDefault(p => p.ProviderKey == key);
        }

        public List<Blob> GetForEquipmentSize(int equipmentSizeId)
        {
            // With no DISTINCT, a blob linked to this size by several link rows comes back once
            // per link.
            const string query = @"SELECT b.* FROM blob AS b
                        JOIN equipment_size_blob AS esb ON esb.blob_id = b.blob_id
                        WHERE esb.equipment_size_id = ?";

            return Connection.Query<Blob>(query, equipmentSizeId);
        }

        public List<Blob> GetAllForEquipmentSize()
        {
            // Lists blobs linked to any equipment size. A blob linked to three sizes is returned
            // three times.
            const string query = @"SELECT b.* FROM blob AS b
                        JOIN equipment_size_blob AS esb ON esb.blob_id = b.blob_id";

            return Connection.Query<Blob>(query);
        }

        public void ResetStateForInterruptedDownloads()
        {
            const string query = "UPDATE blob SET download_state = ? WHERE download_state < ?";
            // Every row with download_state below 100 is set to 0. Rows at 100 or above are left
            // as they are.
            Connection.Execute(query, 0, 100);
        }

        public bool UpdateDownloadStateToNotDownloaded(Blob blob)
        {
            return UpdateDownloadState(blob, BlobDownloadState.NotDownloaded);
        }

        public bool UpdateDownloadStateToDownloading(Blob blob)
        {
            return UpdateDownloadState(blob, BlobDownloadState.Downloading);
        }

        public bool UpdateDownloadStateToDownloaded(Blob blob)
        {
            return UpdateDownloadState(blob, BlobDownloadState.Downloaded);
        }

        private bool UpdateDownloadState(Blob blob, BlobDownloadState downloadState)
        {
            // The clause skipping rows already in the target state makes Execute report 1 only on
            // a real change. If two callers ask for Downloading on the same blob, only the first
            // gets true. An unknown ID also gives false. On false, blob.DownloadState is left
            // untouched.
            const string query = "UPDATE blob SET download_state = ? WHERE id = ? AND download_state <> ?";

            if (Connection.Execute(query, (int)downloadState, blob.ID, (int)downloadState) == 1)
            {
                blob.DownloadState = (int)downloadState;
                return true;
            }

            return false;
        }
    }
}
