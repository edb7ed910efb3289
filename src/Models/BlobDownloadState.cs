/*
 * Blob download states; Downloaded is 100, while NotDownloaded is 0 and Downloading is 1.
 */
namespace RapidServiceRequest.Models
{
    public enum BlobDownloadState
    {
        NotDownloaded = 0,
        Downloading = 1,
        Downloaded = 100
    }
}
