// Stand-in for the BestHTTP plug-in: HTTPRequest (GET/POST with form fields) run on HttpClient off the main
// thread; state, response and callback are delivered on the frame loop (EngineLoop.Post). The request is an
// IEnumerator that yields null until it is done, so `yield return StartCoroutine(request)` waits for it.
// HTTPManager.GetGeneralStatistics counts requests queued or in flight until they have been handled.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    public enum HTTPMethods { Get, Head, Post, Put, Delete, Patch, Merge, Options }

    public enum HTTPRequestStates { Initial, Queued, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPResponse
    {
        public int StatusCode { get; internal set; }
        public string Message { get; internal set; }
        public byte[] Data { get; internal set; }
        /// <summary>
        /// Always false in this stub, which has no cache. BestHTTP can answer a request from its
        /// own cache and then reports true.
        /// </summary>
        public bool IsFromCache => false;
        public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;
        string _text;
        public string DataAsText => Data == null ? "" : (_text ??= System.Text.Encoding.UTF8.GetString(Data));
    }

    public class HTTPRequest : IEnumerator
    {
        public Uri Uri { get; set; }
        public HTTPMethods MethodType { get; set; }
        public OnRequestFinishedDelegate Callback { get; set; }
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(20);
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
        public HTTPRequestStates State { get; internal set; } = HTTPRequestStates.Initial;
        public HTTPResponse Response { get; internal set; }
        public Exception Exception { get; internal set; }

        internal readonly List<KeyValuePair<string, string>> Fields = new List<KeyValuePair<string, string>>();
        internal CancellationTokenSource Cts;
        internal bool _delivered, _enumerated, _enumEnded;
        internal int _deliveredFrame = -1, _enumEndFrame = -1;

        public HTTPRequest(Uri uri) : this(uri, HTTPMethods.Get, null) { }
        public HTTPRequest(Uri uri, HTTPMethods methodType) : this(uri, methodType, null) { }
        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback) { }
        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri; MethodType = methodType; Callback = callback;
        }

        public void AddField(string fieldName, string value) => Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));

        public HTTPRequest Send()
        {
            if (State != HTTPRequestStates.Initial && !_delivered) return this; // already on its way
            HTTPManager.SendRequest(this);
            return this;
        }

        public object Current => null;
        public bool MoveNext()
        {
            _enumerated = true;
            if (!_delivered) return true;
            if (!_enumEnded) { _enumEnded = true; _enumEndFrame = Time.frameCount; }
            return false;
        }
        public void Reset() => throw new NotSupportedException();
    }

    public static class HTTPManager
    {
        static readonly HttpClient Client = CreateClient();
        static readonly List<HTTPRequest> Live = new List<HTTPRequest>();
        static int _generation, _inFlight;

        // Stand-in only: requests whose HTTP exchange has not returned yet (any thread may read it), so a frame
        // loop that runs on virtual time can give them real time to answer.
        public static int InFlightCount => Volatile.Read(ref _inFlight);

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            EngineLoop.AddLateHook(50, Sweep);
            EngineLoop.OnReset += () =>
            {
                _generation++;
                foreach (var r in Live) { try { r.Cts?.Cancel(); } catch { } }
                Live.Clear();
            };
        }

        sealed class ConnectTimeoutException : Exception
        {
            public ConnectTimeoutException() : base("Connection timed out") { }
        }

        static HttpClient CreateClient()
        {
            var handler = new SocketsHttpHandler
            {
                AllowAutoRedirect = true,
                AutomaticDecompression = System.Net.DecompressionMethods.All,
                ConnectCallback = async (ctx, ct) =>
                {
                    var timeout = ctx.InitialRequestMessage.Options.TryGetValue(ConnectTimeoutKey, out var t) ? t : TimeSpan.FromSeconds(20);
                    var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
                    using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                    cts.CancelAfter(timeout);
                    try
                    {
                        await socket.ConnectAsync(ctx.DnsEndPoint, cts.Token).ConfigureAwait(false);
                        return new NetworkStream(socket, true);
                    }
                    catch (OperationCanceledException) when (!ct.IsCancellationRequested)
                    {
                        socket.Dispose();
                        throw new ConnectTimeoutException();
                    }
                    catch { socket.Dispose(); throw; }
                }
            };
            var client = new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
            client.DefaultRequestHeaders.UserAgent.ParseAdd("BestHTTP");
            return client;
        }

        static readonly HttpRequestOptionsKey<TimeSpan> ConnectTimeoutKey = new HttpRequestOptionsKey<TimeSpan>("ConnectTimeout");

        internal static void SendRequest(HTTPRequest req)
        {
            req.State = HTTPRequestStates.Queued;
            req.Response = null; req.Exception = null;
            req._delivered = req._enumerated = req._enumEnded = false;
            req._deliveredFrame = req._enumEndFrame = -1;
            req.Cts = new CancellationTokenSource();
            if (!Live.Contains(req)) Live.Add(req);
            int gen = _generation;
            bool online = Phone.Online;
            Interlocked.Increment(ref _inFlight);
            var target = req.Uri;
            Task.Run(() => Run(req, target, gen, online));
        }

        static async Task Run(HTTPRequest req, Uri target, int gen, bool online)
        {
            var token = req.Cts.Token;
            EngineLoop.Post(() => { if (gen == _generation && req.State == HTTPRequestStates.Queued) req.State = HTTPRequestStates.Processing; });
            HTTPRequestStates state;
            HTTPResponse response = null;
            Exception error = null;
            using var timeout = new CancellationTokenSource(req.Timeout);
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(token, timeout.Token);
            try
            {
                // Phone.Online is read when the request is sent. When it is false, the request
                // ends in Error with a network-unreachable exception and never connects, a switch
                // the BestHTTP plug-in does not have.
                if (!online) throw new HttpRequestException("Network is unreachable", new SocketException((int)SocketError.NetworkUnreachable));
                using var msg = new HttpRequestMessage(ToMethod(req.MethodType), target);
                msg.Options.Set(ConnectTimeoutKey, req.ConnectTimeout);
                if (req.Fields.Count > 0) msg.Content = new FormUrlEncodedContent(req.Fields);
                using var res = await Client.SendAsync(msg, HttpCompletionOption.ResponseContentRead, linked.Token).ConfigureAwait(false);
                response = new HTTPResponse
                {
                    StatusCode = (int)res.StatusCode,
                    Message = res.ReasonPhrase ?? "",
                    Data = await res.Content.ReadAsByteArrayAsync(linked.Token).ConfigureAwait(false),
                };
                state = HTTPRequestStates.Finished;
            }
            catch (Exception e)
            {
                if (token.IsCancellationRequested) state = HTTPRequestStates.Aborted;
                else if (FindConnectTimeout(e)) state = HTTPRequestStates.ConnectionTimedOut;
                else if (timeout.IsCancellationRequested) state = HTTPRequestStates.TimedOut;
                else { state = HTTPRequestStates.Error; error = e; }
                response = null;
            }
            Interlocked.Decrement(ref _inFlight);
            EngineLoop.Post(() => Deliver(req, gen, state, response, error));
        }

        static bool FindConnectTimeout(Exception e)
        {
            for (; e != null; e = e.InnerException) if (e is ConnectTimeoutException) return true;
            return false;
        }

        static void Deliver(HTTPRequest req, int gen, HTTPRequestStates state, HTTPResponse response, Exception error)
        {
            if (gen != _generation) return;
            if (req.State == HTTPRequestStates.Aborted) { state = HTTPRequestStates.Aborted; response = null; error = null; }
            req.State = state; req.Response = response; req.Exception = error;
            req._delivered = true; req._deliveredFrame = Time.frameCount;
            if (req.Callback != null)
            {
                try { req.Callback(req, response); }
                catch (Exception e) { Debug.LogError("BestHTTP: exception in the request callback of " + req.Uri + ": " + e); }
            }
            if (req.Callback != null && !req._enumerated) Live.Remove(req);
        }

        // A request with a callback (and no coroutine on it) is dropped once the callback has run. One that a
        // coroutine waits on stays counted until the frame after its enumeration ended, so the waiting coroutine
        // has handled the answer before IsAllTaskDone-like checks see it gone; otherwise (no coroutine, or one
        // stopped early) it is dropped at the end of the frame after delivery.
        static void Sweep()
        {
            int frame = Time.frameCount;
            for (int i = Live.Count - 1; i >= 0; i--)
            {
                var r = Live[i];
                if (!r._delivered) continue;
                if (r._enumEnded ? frame > r._enumEndFrame : frame > r._deliveredFrame) Live.RemoveAt(i);
            }
        }

        static HttpMethod ToMethod(HTTPMethods m) => m switch
        {
            HTTPMethods.Head => HttpMethod.Head,
            HTTPMethods.Post => HttpMethod.Post,
            HTTPMethods.Put => HttpMethod.Put,
            HTTPMethods.Delete => HttpMethod.Delete,
            HTTPMethods.Patch => HttpMethod.Patch,
            HTTPMethods.Merge => new HttpMethod("MERGE"),
            HTTPMethods.Options => HttpMethod.Options,
            _ => HttpMethod.Get,
        };

        public static Statistics.GeneralStatistics GetGeneralStatistics(Statistics.StatisticsQueryFlags queryFlags)
        {
            // Only connection and queue counts are filled and queryFlags is merely copied back.
            // BestHTTP's statistics also carry cache and cookie figures, which this struct lacks.
            int queued = 0, active = 0;
            foreach (var r in Live)
            {
                if (r.State == HTTPRequestStates.Processing && !r._delivered) active++;
                else queued++;
            }
            return new Statistics.GeneralStatistics
            {
                QueryFlags = queryFlags,
                Connections = active,
                ActiveConnections = active,
                RequestsInQueue = queued,
            };
        }
    }
}

namespace BestHTTP.Statistics
{
    [Flags]
    public enum StatisticsQueryFlags : byte { Connections = 0x01, Cache = 0x02, Cookies = 0x04, All = 0xFF }

    public struct GeneralStatistics
    {
        public StatisticsQueryFlags QueryFlags;
        public int Connections, ActiveConnections, RequestsInQueue;
    }
}
