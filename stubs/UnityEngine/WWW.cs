// Stand-in for the Unity engine (WWW): not Unity's code. Loads file:// and http(s):// addresses for
// real on a background task; a coroutine that yields it resumes once it is done.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        private static readonly HttpClient client = new HttpClient();

        private byte[] m_bytes;
        private string m_error;
        private volatile bool done;

        public WWW(string url)
        {
            Task.Run(() => Load(url));
        }

        public override bool keepWaiting { get { return !done; } }

        /// <summary>Null on success; the failure's message (e.g. "404 Not Found") otherwise.</summary>
        public string error { get { return done ? m_error : null; } }

        public byte[] bytes { get { return done && m_bytes != null ? m_bytes : new byte[0]; } }

        /// <summary>A blank texture once bytes have arrived (images are not decoded here).</summary>
        public Texture2D texture { get { return bytes.Length > 0 ? new Texture2D() : null; } }

        private async Task Load(string address)
        {
            try
            {
                Uri uri = new Uri(address);
                if (uri.IsFile)
                {
                    m_bytes = File.ReadAllBytes(uri.LocalPath);
                }
                else if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                {
                    using (HttpResponseMessage response = await client.GetAsync(uri))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            m_bytes = await response.Content.ReadAsByteArrayAsync();
                        }
                        else
                        {
                            m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
                        }
                    }
                }
                else
                {
                    m_error = "Unsupported protocol: " + uri.Scheme;
                }
            }
            catch (Exception e)
            {
                m_error = e.Message;
            }
            done = true;
        }
    }
}
