/*
 * Talks to the server through one HttpClient, and the relative routes resolve against its base
 * address. Download streams a body into memory and reports the bytes read to a new ProgressContext
 * item, which ends when the download does. DownloadData adds a status check on top of Download.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace ContainerPlanner.Launcher
{
    public class Client
    {
        private readonly ProgressContext progressContext;
        private readonly HttpClient httpClient;

        public Client(ProgressContext progressContext, string serverAddress)
        {
            this.progressContext = progressContext;
            this.httpClient = new HttpClient { BaseAddress = new Uri(serverAddress) };
        }

        public string GetResponse(string uri)
        {
            // Running the call on the thread pool keeps its continuation off the caller's
            // synchronization context, so blocking here on the UI thread does not deadlock.
            return Task.Run(() => this.httpClient.GetStringAsync(uri)).GetAwaiter().GetResult();
        }

        public async Task<byte[]> DownloadData(string uri, string message)
        {
            var response = await this.Download(uri, message).ConfigureAwait(false);
            if (response.Item1 != HttpStatusCode.OK)
            {
                // A missing file, for example, gives a message ending in (404 NotFound).
                throw new Exception($"Fout bij downloaden {uri}: ({(int)response.Item1} {response.Item1})");
            }

            return response.Item2;
        }

        public async Task<Tuple<HttpStatusCode, byte[]>> Download(string uri, string message)
        {
            // Only the headers are awaited here, so the body is read in chunks below; without a
            // Content-Length the progress count is 0.
            using (var response = await this.httpClient.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
            using (var progress = this.progressContext.Create(message, (int)(response.Content.Headers.ContentLength ?? 0)))
            using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
            using (var data = new MemoryStream())
            {
                var buffer = new byte[81920];
                int read;
                while ((read = await stream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                {
                    data.Write(buffer, 0, read);
                    progress.SetProgress((int)data.Length);
                }

                return Tuple.Create(response.StatusCode, data.ToArray());
            }
        }
    }
}
