// Stand-in for Unity's web requests (UnityEngine.Networking.UnityWebRequest and multipart form sections):
// Post sends a real multipart/form-data POST with .NET's HttpClient. The environment variable
// IXMEZO_WEBHOOK_URL replaces the address the caller gives (the game's webhook address can't be reached
// here): it points at a server on this machine, by default http://127.0.0.1:8787/webhook, so a test can
// run a server there and read the request.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        /// <summary>Null for a plain field; the file name for a file part.</summary>
        string fileName { get; }
        string contentType { get; }
    }

    /// <summary>A text field of a form.</summary>
    public class MultipartFormDataSection : IMultipartFormSection
    {
        private readonly string _name;
        private readonly byte[] _data;

        public MultipartFormDataSection(string name, string data)
        {
            _name = name;
            _data = System.Text.Encoding.UTF8.GetBytes(data ?? "");
        }

        public string sectionName => _name;
        public byte[] sectionData => _data;
        public string fileName => null;
        public string contentType => null;
    }

    /// <summary>A file part of a form; the name given is both the part's name and the file's name.</summary>
    public class MultipartFormFileSection : IMultipartFormSection
    {
        private readonly string _name;
        private readonly byte[] _data;

        public MultipartFormFileSection(string name, byte[] data)
        {
            _name = name;
            _data = data ?? new byte[0];
        }

        public string sectionName => _name;
        public byte[] sectionData => _data;
        public string fileName => _name;
        public string contentType => "application/octet-stream";
    }

    /// <summary>The body of a response as text.</summary>
    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    /// <summary>Yielded by a coroutine: done, with the request's result filled in, at the start of the
    /// first frame after the answer (or the failure) came.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private static readonly List<UnityWebRequestAsyncOperation> s_pending = new List<UnityWebRequestAsyncOperation>();

        private readonly UnityWebRequest _request;
        private readonly Task _task;

        static UnityWebRequestAsyncOperation()
        {
            FrameDriver.BeforeUpdate += FinishCompleted;
            FrameDriver.Resetting += () => { lock (s_pending) s_pending.Clear(); };
        }

        internal UnityWebRequestAsyncOperation(UnityWebRequest request, Task task)
        {
            _request = request;
            _task = task;
            lock (s_pending) s_pending.Add(this);
        }

        private static void FinishCompleted()
        {
            UnityWebRequestAsyncOperation[] pending;
            lock (s_pending) pending = s_pending.ToArray();
            foreach (UnityWebRequestAsyncOperation operation in pending)
            {
                if (!operation._task.IsCompleted) continue;
                lock (s_pending) s_pending.Remove(operation);
                operation._request.ApplyOutcome();
                operation.Complete();
            }
        }
    }

    public class UnityWebRequest
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError,
        }

        private const string AddressOverrideVariable = "IXMEZO_WEBHOOK_URL";
        private static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private readonly string _url;
        private readonly List<IMultipartFormSection> _sections;
        private readonly DownloadHandler _downloadHandler = new DownloadHandler();
        private UnityWebRequestAsyncOperation _operation;

        // Written by the sending task, read on the main thread once it has finished.
        private Result _outcomeResult;
        private string _outcomeError;
        private string _outcomeText = "";

        private UnityWebRequest(string url, List<IMultipartFormSection> sections)
        {
            string overrideUrl = Environment.GetEnvironmentVariable(AddressOverrideVariable);
            _url = string.IsNullOrEmpty(overrideUrl) ? "http://127.0.0.1:8787/webhook" : overrideUrl;
            _sections = sections ?? new List<IMultipartFormSection>();
        }

        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections) =>
            new UnityWebRequest(uri, multipartFormSections);

        public Result result { get; private set; } = Result.InProgress;

        public string error { get; private set; }

        public DownloadHandler downloadHandler => _downloadHandler;

        /// <summary>Starts sending; the returned operation is done once the answer is in.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent.");
            _operation = new UnityWebRequestAsyncOperation(this, SendAsync());
            return _operation;
        }

        private async Task SendAsync()
        {
            try
            {
                using var content = new MultipartFormDataContent();
                foreach (IMultipartFormSection section in _sections)
                {
                    var part = new ByteArrayContent(section.sectionData);
                    if (section.contentType != null) part.Headers.ContentType = MediaTypeHeaderValue.Parse(section.contentType);
                    if (section.fileName != null) content.Add(part, section.sectionName, section.fileName);
                    else content.Add(part, section.sectionName);
                }
                using HttpResponseMessage response = await s_client.PostAsync(_url, content).ConfigureAwait(false);
                _outcomeText = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    _outcomeResult = Result.Success;
                }
                else
                {
                    _outcomeResult = Result.ProtocolError;
                    _outcomeError = $"HTTP/1.1 {(int) response.StatusCode} {response.ReasonPhrase}";
                }
            }
            catch (Exception exception)
            {
                _outcomeResult = Result.ConnectionError;
                _outcomeError = exception.InnerException?.Message ?? exception.Message;
            }
        }

        internal void ApplyOutcome()
        {
            result = _outcomeResult;
            error = _outcomeError;
            _downloadHandler.text = _outcomeText ?? "";
        }
    }
}
