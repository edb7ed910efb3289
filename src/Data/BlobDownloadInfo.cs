/*
 * Carries one blob download state change to subscribers, with IsLast marking the last notice of a
 * request and ProcessError flagging a failed request.
 */
using RapidServiceRequest.Models;

namespace RapidServiceRequest.Data
{
    public class BlobDownloadInfo
    {
        public BlobDownloadInfo(Blob blob, BlobDownloadState downloadState, bool isLast, bool processError = false)
        {
            Blob = blob;
            DownloadState = downloadState;
            IsLast = isLast;
            ProcessError = processError;
        }

        public Blob Blob { get; set; }
        public BlobDownloadState DownloadState { get; set; }
        public bool IsLast { get; set; }
        public bool ProcessError { get; set; }
    }
}
