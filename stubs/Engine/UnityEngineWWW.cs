// Stand-in for Unity's WWW and WWWForm: real HTTP requests through HttpClient, polled by coroutines.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Fields are kept but never exposed, so unlike Unity's WWWForm there is no data or headers
        /// to post.
        /// </summary>
        public void AddField(string fieldName, string value) => _fields.Add(new KeyValuePair<string, string>(fieldName, value));
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly HttpRequestMessage _request;
        readonly Task<(byte[] body, string error)> _task;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            HttpRequestMessage req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null) req.Content = new ByteArrayContent(postData);
            if (headers != null)
                foreach (KeyValuePair<string, string> h in headers)
                    if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value)) req.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
            _task = Send(_request = req);
        }

        public void Dispose() => _request.Dispose();

        static async Task<(byte[], string)> Send(HttpRequestMessage req)
        {
            try
            {
                using HttpResponseMessage res = await _client.SendAsync(req).ConfigureAwait(false);
                byte[] body = await res.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                return (body, res.IsSuccessStatusCode ? null : (int)res.StatusCode + " " + res.ReasonPhrase);
            }
            catch (Exception e)
            {
                return (new byte[0], e is TaskCanceledException ? "Request timeout" : e.Message);
            }
        }

        public string url { get; }
        public bool isDone => _task.IsCompleted;
        public override bool keepWaiting => !isDone;
        public byte[] bytes => isDone ? _task.Result.body : new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);
        public string error => isDone ? _task.Result.error : null;
        public void LoadImageIntoTexture(Texture2D texture)
        {
            // Only stores the raw response bytes on the texture; Unity decodes the image data into
            // pixels.
            if (texture != null) texture._bytes = bytes;
        }
    }
}
