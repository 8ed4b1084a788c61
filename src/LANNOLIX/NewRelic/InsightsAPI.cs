using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace LANNOLIX.NewRelic
{
    /// <summary>
    /// Posts events to the Insights insert API. A failed post is logged, never thrown.
    /// </summary>
    public class InsightsAPI : IDisposable
    {
        private static readonly TimeSpan DisposeGrace = TimeSpan.FromSeconds(2);

        private readonly string key;
        private readonly string uri;
        private readonly HttpClient client = new HttpClient();
        private readonly List<Task> inFlight = new List<Task>();

        public InsightsAPI(string key, string uri)
        {
            this.key = key;
            this.uri = uri;
        }

        /// <summary>
        /// Sends without waiting for the answer.
        /// </summary>
        public void Post(InsightsEvent insightsEvent)
        {
            Send(insightsEvent);
        }

        /// <summary>
        /// A routine that ends once the post has been answered.
        /// </summary>
        public IEnumerator PostYield(InsightsEvent insightsEvent)
        {
            Task post = Send(insightsEvent);
            while (!post.IsCompleted)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Lets posts still in flight finish for a short time, so a last event can go out.
        /// </summary>
        public void Dispose()
        {
            Task[] pending;
            lock (inFlight)
            {
                pending = inFlight.ToArray();
            }
            Task.WaitAll(pending, DisposeGrace);
            client.Dispose();
        }

        private Task Send(InsightsEvent insightsEvent)
        {
            Task post = SendAsync(JsonConvert.SerializeObject(new[] { insightsEvent }));
            lock (inFlight)
            {
                inFlight.RemoveAll(task => task.IsCompleted);
                inFlight.Add(post);
            }
            return post;
        }

        private async Task SendAsync(string body)
        {
            try
            {
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri))
                {
                    request.Headers.Add("X-Insert-Key", key);
                    request.Content = new StringContent(body, Encoding.UTF8, "application/json");
                    using (HttpResponseMessage response = await client.SendAsync(request))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            Debug.LogError($"Insights post to '{uri}' answered {(int)response.StatusCode} {response.ReasonPhrase}.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"Insights post to '{uri}' failed: {ex.Message}");
            }
        }
    }
}
