using System.IO;
using RapidServiceRequest.Data;
using RapidServiceRequest.Dto;
using SQLite;

namespace RapidServiceRequest.Models
{
    /// <summary>
    /// A document stored in the blob store, merged locally by ProviderKey. The local ID stays the
    /// same through updates, and DownloadState holds a BlobDownloadState value.
    /// </summary>
    [Table("blob")]
    public class Blob : IID, IFromDto<Blob, BlobDto>
    {
        [Column("id"), PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        [Column("blob_id")]
        public int BlobID { get; set; }
        [Column("name")]
        public string Name { get; set; }
        [Column("title")]
        public string Title { get; set; }
        [Column("description")]
        public string Description { get; set; }
        [Column("provider_key")]
        public string ProviderKey { get; set; }
        [Column("thumbnail")]
        public string Thumbnail { get; set; }
        [Column("download_state")]
        public int DownloadState { get; set; }
        /// <summary>
        /// The folder under Settings.DataPath that holds the downloaded file.
        /// </summary>
        [Column("data_path")]
        public string DataPath { get; set; }

        /// <summary>
        /// The file is named after the local ID with the extension of Name, e.g. "7.pdf".
        /// </summary>
        [Ignore]
        public string FullFilePath => Path.Combine(Settings.Instance.DataPath, DataPath ?? "", ID + Path.GetExtension(Name ?? ""));

        public void DeleteFile()
        {
            if (File.Exists(FullFilePath))
            {
                File.Delete(FullFilePath);
            }
        }

        public Blob CreateFromDto(BlobDto dto)
        {
            BlobID = dto.ID;
            Name = dto.Name;
            Title = dto.Title;
            Description = dto.Description;
            ProviderKey = dto.ProviderKey;
            Thumbnail = dto.Thumbnail;

            return this;
        }

        public Blob CreateFromDto(BlobDto dto, string dataPath)
        {
            DataPath = dataPath;

            return CreateFromDto(dto);
        }

        /// <summary>
        /// ID and DownloadState are kept, so a downloaded file stays usable.
        /// </summary>
        public Blob UpdateFromDto(BlobDto dto, string dataPath)
        {
            return CreateFromDto(dto, dataPath);
        }
    }
}
