// Stands in for UnityEngine.WWW and UnityEngine.Networking.UnityWebRequest (with DownloadHandler and
// UnityWebRequestAsyncOperation): real requests over HttpClient, file:// read from disk. A coroutine that
// yields a WWW or the operation of a sent UnityWebRequest resumes once the request has finished (they are
// IEnumerators whose MoveNext waits); one that yields the UnityWebRequest itself waits one frame, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    /// <summary>One request: file:// read at once, anything else sent over HttpClient.</summary>
    internal class WebCall
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        private readonly Task _task;

        public byte[] Bytes;
        public string Error;
        public long ResponseCode;

        public WebCall(string url, string method, byte[] body, Dictionary<string, string> headers = null)
        {
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                var path = Uri.UnescapeDataString(url.Substring("file://".Length));
                if (File.Exists(path))
                {
                    Bytes = File.ReadAllBytes(path);
                    ResponseCode = 200;
                }
                else
                {
                    Error = "Cannot connect to destination host";
                }
                _task = Task.CompletedTask;
                return;
            }
            _task = Run(url, method, body, headers);
        }

        public bool IsDone => _task.IsCompleted;

        public void Wait()
        {
            try
            {
                _task.Wait();
            }
            catch (AggregateException)
            {
            }
        }

        private async Task Run(string url, string method, byte[] body, Dictionary<string, string> headers)
        {
            try
            {
                var request = new HttpRequestMessage(new HttpMethod(method), url);
                if (body != null)
                {
                    request.Content = new ByteArrayContent(body);
                }
                foreach (var h in headers ?? new Dictionary<string, string>())
                {
                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value))
                    {
                        request.Content = request.Content ?? new ByteArrayContent(new byte[0]);
                        request.Content.Headers.Remove(h.Key);
                        request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                }
                using (var response = await Client.SendAsync(request).ConfigureAwait(false))
                {
                    ResponseCode = (long)response.StatusCode;
                    Bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        Error = "HTTP/1.1 " + ResponseCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is UriFormatException)
            {
                Error = e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host";
            }
        }
    }

    public class DownloadHandler
    {
        internal byte[] _data;

        public string text => _data == null ? null : Encoding.UTF8.GetString(_data);
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UploadHandler
    {
        internal byte[] _data;
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            _data = data;
        }
    }

    public class UnityWebRequestAsyncOperation : IEnumerator
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public UnityWebRequest webRequest { get; }

        public object Current => null;

        public bool MoveNext() => webRequest.MoveNext();

        public void Reset()
        {
        }
    }

    public class UnityWebRequest : IDisposable
    {
        private WebCall _call;

        public UnityWebRequest(string url) : this(url, "GET")
        {
        }

        public UnityWebRequest(string url, string method)
            : this(url, method, new DownloadHandlerBuffer(), null)
        {
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();

        public UploadHandler uploadHandler { get; set; }

        /// <summary>Content-Type and the like go on the body, the rest on the request.</summary>
        public void SetRequestHeader(string name, string value) => _headers[name] = value;

        public string url { get; set; }

        public string method { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        /// <summary>True once the sent request has finished.</summary>
        public bool isDone
        {
            get
            {
                Finish();
                return _call != null && _call.IsDone;
            }
        }

        public string error
        {
            get
            {
                Finish();
                return _call?.Error;
            }
        }

        public long responseCode => isDone ? _call.ResponseCode : 0;

        public UnityWebRequestAsyncOperation Send() => SendWebRequest();

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            _call = new WebCall(url, method, uploadHandler?._data, _headers);
            return new UnityWebRequestAsyncOperation(this);
        }

        private void Finish()
        {
            if (_call == null || !_call.IsDone)
            {
                return;
            }
            if (downloadHandler != null && downloadHandler._data == null)
            {
                downloadHandler._data = _call.Bytes;
            }
        }

        /// <summary>Waits for the sent request; false once it has finished (never sent: nothing to wait for).</summary>
        internal bool MoveNext()
        {
            // Waiting blocks the calling thread until the request has finished, so nothing else
            // runs meanwhile; in Unity, frames keep running while a yielded request is in flight.
            _call?.Wait();
            Finish();
            return false;
        }

        /// <summary>
        /// Does nothing in this stub; in Unity, Dispose releases the request and its handlers.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

namespace UnityEngine
{
    public class WWW : IEnumerator, IDisposable
    {
        private readonly WebCall _call;

        /// <summary>Starts the request at once (GET).</summary>
        public WWW(string url)
        {
            _call = new WebCall(url, "GET", null);
        }

        public bool isDone => _call.IsDone;

        /// <summary>Null on success, else the reason, like Unity (read it after the WWW was yielded).</summary>
        public string error => isDone ? (_call.Error?.Replace("HTTP/1.1 ", "")) : null;

        public byte[] bytes => isDone ? (_call.Bytes ?? new byte[0]) : new byte[0];

        public string text => Encoding.UTF8.GetString(bytes);

        /// <summary>A new texture holding the downloaded image (a blank 8x8 one when the data is no image).</summary>
        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                if (!t.LoadImage(bytes))
                {
                    // In Unity, the 8x8 texture given for data that is not an image shows a
                    // question mark; here it is left blank.
                    t = new Texture2D(8, 8);
                }
                return t;
            }
        }

        public object Current => null;

        public bool MoveNext()
        {
            // Blocks the thread until the download ends, unlike Unity, where frames keep running
            // while a yielded WWW loads.
            _call.Wait();
            return false;
        }

        public void Reset()
        {
        }

        public void Dispose()
        {
        }
    }
}
