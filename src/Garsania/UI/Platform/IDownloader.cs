/*
 * Downloads a file to a destination name, with optional async callbacks for completion and for
 * errors.
 */
using System;
using System.Threading.Tasks;

namespace Garsania.UI.Platform
{
    public interface IDownloader
    {
        void DownloadLargeFile(string urlToDownload, string destinationFilename, Func<string, Task> afterDownload = null, Func<string, Exception, Task> onError = null);
    }
}
