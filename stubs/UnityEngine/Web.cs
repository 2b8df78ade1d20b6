// Stand-in for Unity's WWW and UnityEngine.Networking (file:// and http:// only), written for these scripts; not Unity's code.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWWForm
    {
        StringBuilder fields = new StringBuilder();

        public void AddField(string fieldName, string value)
        {
            fields.Append(fields.Length > 0 ? "&" : "").Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value));
        }

        public byte[] data { get { return Encoding.UTF8.GetBytes(fields.ToString()); } }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        public WWW(string url) : this(url, null) { }

        /// <summary>
        /// The request runs to completion inside the constructor, so isDone is already true and
        /// yielding never waits, unlike Unity's WWW, which downloads in the background.
        /// </summary>
        public WWW(string url, WWWForm form)
        {
            var request = new UnityWebRequest(url, form == null ? "GET" : "POST") { downloadHandler = new DownloadHandlerBuffer() };
            request.upload = form == null ? null : form.data;
            request.Run();
            error = request.error;
            bytes = request.downloadHandler.data ?? new byte[0];
            isDone = true;
        }

        public string error { get; private set; }
        public byte[] bytes { get; private set; }
        public bool isDone { get; private set; }
        public string text { get { return DownloadHandler.Decode(bytes); } }
        public override bool keepWaiting { get { return !isDone; } }

        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                t.LoadImage(bytes);
                return t;
            }
        }

        public void Dispose() { }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public string url;
        public string method;
        public DownloadHandler downloadHandler;
        public bool useHttpContinue = true;
        public bool chunkedTransfer;
        public int redirectLimit = 32;
        public int timeout;
        internal byte[] upload;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public bool isDone { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            new Thread(() =>
            {
                Run();
                op.isDone = true;
            }) { IsBackground = true }.Start();
            return op;
        }

        internal void Run()
        {
            try
            {
                byte[] body;
                if (url.StartsWith("file://"))
                {
                    body = File.ReadAllBytes(url.Substring(7));
                }
                else
                {
                    var request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = method;
                    request.AllowAutoRedirect = redirectLimit > 0;
                    request.MaximumAutomaticRedirections = Math.Max(1, redirectLimit);
                    request.ServicePoint.Expect100Continue = useHttpContinue;
                    if (timeout > 0)
                    {
                        request.Timeout = request.ReadWriteTimeout = timeout * 1000;
                    }
                    if (upload != null)
                    {
                        request.ContentType = "application/x-www-form-urlencoded";
                        request.SendChunked = chunkedTransfer;
                        using (var s = request.GetRequestStream())
                        {
                            s.Write(upload, 0, upload.Length);
                        }
                    }
                    HttpWebResponse response;
                    try
                    {
                        response = (HttpWebResponse)request.GetResponse();
                    }
                    catch (WebException e)
                    {
                        response = e.Response as HttpWebResponse;
                        if (response == null)
                        {
                            throw;
                        }
                    }
                    using (response)
                    {
                        responseCode = (long)response.StatusCode;
                        var m = new MemoryStream();
                        response.GetResponseStream().CopyTo(m);
                        body = m.ToArray();
                        if (responseCode >= 400)
                        {
                            error = "HTTP/1.1 " + responseCode + " " + response.StatusDescription;
                        }
                        else if (responseCode >= 300)
                        {
                            error = "Redirect limit exceeded";
                        }
                    }
                }
                if (downloadHandler != null)
                {
                    downloadHandler.Receive(body);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            isDone = true;
        }

        /// <summary>
        /// Does nothing here, unlike Unity, where Dispose releases the request's resources.
        /// </summary>
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class DownloadHandler
    {
        public byte[] data { get; protected set; }
        public string text { get { return data == null ? null : Decode(data); } }

        internal virtual void Receive(byte[] body)
        {
            data = body;
        }

        internal static string Decode(byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');
        }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class DownloadHandlerFile : DownloadHandler
    {
        string path;

        public DownloadHandlerFile(string path)
        {
            this.path = path;
        }

        internal override void Receive(byte[] body)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllBytes(path, body);
        }
    }
}
