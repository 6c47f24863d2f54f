// Stand-in for the Unity engine's UnityWebRequest (this machine has no Unity): a real HTTP request
// (System.Net.Http), sent when SendWebRequest is called; the operation it returns is done, for a coroutine
// yielding on it, once the response (or the failure) has arrived. The body of the response is not kept.
using System;
using System.Net.Http;
using System.Threading;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError,
        }

        private static readonly HttpClient s_Client = new HttpClient();

        private readonly string m_Url;
        private readonly string m_Method;
        private UnityWebRequestAsyncOperation m_Operation;

        public UnityWebRequest(string url, string method)
        {
            m_Url = url;
            m_Method = method;
        }

        public Result result { get; private set; } = Result.InProgress;

        public string error { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");

        /// <summary>Starts the request; the operation is done when it has ended, well or not.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            m_Operation = new UnityWebRequestAsyncOperation();
            Send(new HttpRequestMessage(new HttpMethod(m_Method), new Uri(m_Url)));
            return m_Operation;
        }

        private async void Send(HttpRequestMessage request)
        {
            try
            {
                using var response = await s_Client.SendAsync(request).ConfigureAwait(false);
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                if (result == Result.ProtocolError) error = $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}";
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e.GetBaseException().Message;
            }

            // The results are written before the operation reads as done on the main thread.
            Thread.MemoryBarrier();
            m_Operation.isDone = true;
        }

        public void Dispose()
        {
        }
    }
}
