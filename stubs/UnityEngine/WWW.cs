// Stand-in for the Unity engine's WWW and WWWForm: real HTTP requests through System.Net.Http.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWW
    {
        private static readonly HttpClient s_client = new HttpClient();

        private readonly string m_url;
        private volatile bool m_isDone;
        private byte[] m_bytes = new byte[0];
        private string m_error;

        public WWW(string url)
        {
            m_url = url;
            Send(new HttpRequestMessage(HttpMethod.Get, url));
        }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

        // Posts the bytes with those headers; without bytes it gets.
        public WWW(string url, byte[] postData, Hashtable headers)
        {
            m_url = url;
            var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null)
                request.Content = new ByteArrayContent(postData);
            if (headers != null)
            {
                foreach (DictionaryEntry header in headers)
                {
                    string key = header.Key.ToString(), value = header.Value?.ToString() ?? "";
                    bool isContentHeader = key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase);
                    if ((isContentHeader || !request.Headers.TryAddWithoutValidation(key, value)) && request.Content != null)
                    {
                        request.Content.Headers.Remove(key);
                        request.Content.Headers.TryAddWithoutValidation(key, value);
                    }
                }
            }
            Send(request);
        }

        private void Send(HttpRequestMessage a_request)
        {
            Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage response = await s_client.SendAsync(a_request).ConfigureAwait(false))
                    {
                        m_bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        if (!response.IsSuccessStatusCode)
                            m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
                catch (Exception e)
                {
                    m_error = e.Message;
                }
                finally
                {
                    a_request.Dispose();
                    m_isDone = true;
                }
            });
        }


        public bool isDone { get { return m_isDone; } }

        public string error { get { return m_isDone ? m_error : null; } }

        public byte[] bytes { get { return m_isDone ? m_bytes : new byte[0]; } }

        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        // A texture named after the URL's file; nothing is decoded.
        public Texture2D texture
        {
            get
            {
                string file = m_url;
                if (Uri.TryCreate(m_url, UriKind.Absolute, out Uri uri))
                    file = uri.AbsolutePath;
                return new Texture2D(8, 8) { name = Uri.UnescapeDataString(file.Substring(file.LastIndexOf('/') + 1)) };
            }
        }

        /// <summary>
        /// Spaces become %20 here, unlike Unity's EscapeURL, which gives +.
        /// </summary>
        public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
    }

    public sealed class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();
        private readonly List<(string fieldName, byte[] contents, string fileName, string mimeType)> m_files =
            new List<(string, byte[], string, string)>();
        private readonly string m_boundary = "----UnityFormBoundary" + Guid.NewGuid().ToString("N");

        public void AddField(string fieldName, string value) { m_fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }

        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        // From now on the form is sent as multipart/form-data.
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            m_files.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        private bool IsMultipart { get { return m_files.Count > 0; } }

        public Hashtable headers
        {
            get
            {
                var result = new Hashtable();
                result["Content-Type"] = IsMultipart ? "multipart/form-data; boundary=" + m_boundary : "application/x-www-form-urlencoded";
                return result;
            }
        }

        public byte[] data
        {
            get
            {
                if (!IsMultipart)
                {
                    var parts = new List<string>();
                    foreach (var pair in m_fields)
                        parts.Add(Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value));
                    return Encoding.UTF8.GetBytes(string.Join("&", parts));
                }
                var body = new MemoryStream();
                void Write(string s) { byte[] b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); }
                foreach (var pair in m_fields)
                    Write("--" + m_boundary + "\r\nContent-Disposition: form-data; name=\"" + pair.Key + "\"\r\n\r\n" + pair.Value + "\r\n");
                foreach (var file in m_files)
                {
                    Write("--" + m_boundary + "\r\nContent-Disposition: form-data; name=\"" + file.fieldName + "\"; filename=\"" + file.fileName +
                        "\"\r\nContent-Type: " + file.mimeType + "\r\n\r\n");
                    body.Write(file.contents, 0, file.contents.Length);
                    Write("\r\n");
                }
                Write("--" + m_boundary + "--\r\n");
                return body.ToArray();
            }
        }
    }
}
