// Stand-in for the Unity engine: web requests and the images they bring, with only the members
// that the SDK calls.
using System;
using System.Buffers.Binary;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// A GET, or a POST when postData is given, sent through one HttpClient, so http_proxy applies.
    /// isDone turns true once the player loop has seen the request end.
    /// </summary>
    public class WWW
    {
        static readonly HttpClient client = new HttpClient();

        readonly Task request;
        byte[] bytes = new byte[0];

        public bool isDone { get; private set; }
        public string error { get; private set; }

        public WWW(string url) : this(url, null)
        {
        }

        public WWW(string url, byte[] postData)
        {
            request = Send(url, postData);
        }

        async Task Send(string url, byte[] postData)
        {
            try
            {
                HttpResponseMessage response = postData == null
                    ? await client.GetAsync(url)
                    : await client.PostAsync(url, new ByteArrayContent(postData));
                bytes = await response.Content.ReadAsByteArrayAsync();
                if (!response.IsSuccessStatusCode)
                    error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        internal bool Poll()
        {
            isDone = request.IsCompleted;
            return isDone;
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }

        // A new texture on each read, sized from the PNG header; anything else gives 8 x 8.
        public Texture2D texture
        {
            get
            {
                if (bytes.Length < 24 || Encoding.ASCII.GetString(bytes, 1, 3) != "PNG")
                    return new Texture2D(8, 8);
                return new Texture2D(BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(16)),
                    BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(20)));
            }
        }
    }

    public class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { rect = rect };
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
