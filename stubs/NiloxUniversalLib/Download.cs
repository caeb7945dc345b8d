// Replaces the maker's library NiloxUniversalLib (not served by any registry); written from its callers in IxsaTra.
using System;
using System.IO;
using System.Net.Http;

namespace NiloxUniversalLib.Download
{
    public class DownloaderSync
    {
        /// <summary>
        /// Downloads uri to filePath and waits for it; throws on a failed status
        /// </summary>
        public void Download(Uri uri, string filePath)
        {
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.UserAgent.ParseAdd("NiloxUniversalLib");
                File.WriteAllBytes(filePath, client.GetByteArrayAsync(uri).Result);
            }
        }
    }
}
