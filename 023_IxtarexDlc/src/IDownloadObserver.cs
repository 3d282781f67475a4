/*
 * Receiver for download start, size progress and per-file validation callbacks.
 */
namespace Ixtarex.Dlc
{
    internal interface IDownloadObserver
    {
        void OnDownloadStart(DownloadStartEventData eventData);
        void OnDownloadUpdate(DownloadEventData eventData);
        void OnFileValidation(DownloadFileInfo fileInfo);
    }
}
