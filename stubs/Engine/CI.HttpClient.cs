// Stand-in for the CI.HttpClient asset: a real GET through System.Net.Http whose callback runs on
// the main loop, as the asset does.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace CI.HttpClient
{
    public enum HttpCompletionOption { AllResponseContent, StreamResponseContent }

    public class HttpResponseMessage
    {
        internal string content = "";
        public int StatusCode { get; internal set; }
        public bool IsSuccessStatusCode => StatusCode >= 200 && StatusCode < 300;
        public string ReadAsString() => content;
    }

    public class HttpClient
    {
        private static readonly System.Net.Http.HttpClient http = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// completionOption is ignored here: the whole body is always read before the single
        /// callback runs, whereas the asset's StreamResponseContent calls back as content arrives.
        /// </summary>
        public void Get(Uri uri, HttpCompletionOption completionOption, Action<HttpResponseMessage> responseCallback)
        {
            var post = EngineLoop.Poster();
            Task.Run(async () =>
            {
                var message = new HttpResponseMessage();
                try
                {
                    using var response = await http.GetAsync(uri);
                    message.StatusCode = (int)response.StatusCode;
                    message.content = await response.Content.ReadAsStringAsync();
                }
                catch (Exception)
                {
                    message.StatusCode = 0;
                }
                post(() => responseCallback?.Invoke(message));
            });
        }
    }
}
