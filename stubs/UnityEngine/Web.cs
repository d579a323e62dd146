// A plain stand-in for the Unity engine's WWW and WWWForm: a real HTTP request made with .NET's
// HttpClient, which follows the http_proxy setting.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal MultipartFormDataContent content = new MultipartFormDataContent();

        public void AddField(string fieldName, string value)
        {
            content.Add(new StringContent(value), fieldName);
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            ByteArrayContent file = new ByteArrayContent(contents);
            file.Headers.ContentType = new MediaTypeHeaderValue(mimeType);
            content.Add(file, fieldName, fileName);
        }
    }

    public class WWW
    {
        static HttpClient client = new HttpClient();
        Task request;
        public string error;
        public string text;
        public float uploadProgress;

        public WWW(string url)
        {
            request = Run(client.GetAsync(url));
        }

        public WWW(string url, WWWForm form)
        {
            request = Run(client.PostAsync(url, form.content));
        }

        public bool isDone { get { return request.IsCompleted; } }

        async Task Run(Task<HttpResponseMessage> send)
        {
            try
            {
                HttpResponseMessage response = await send;
                // Upload progress here stays 0 until the response arrives and then becomes 1,
                // unlike Unity, which reports fractions while the form is sent.
                uploadProgress = 1;
                text = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }
    }
}
