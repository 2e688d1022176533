// Stand-in for the Unity engine's value types, attributes, assets, utilities and UI graphics that
// the scripts call. Real work is handed on: JSON to Newtonsoft.Json, image decoding to
// StbImageSharp, colour names to System.Drawing, HTTP to HttpClient.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using StbImageSharp;

namespace UnityEngine
{
    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
        public static Color white { get { return new Color(1f, 1f, 1f); } }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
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

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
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

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    // The drawer attributes only shape the editor's inspector.
    [AttributeUsage(AttributeTargets.Field)]
    public abstract class PropertyAttribute : Attribute { }

    public class HeaderAttribute : PropertyAttribute
    {
        public HeaderAttribute(string header) { }
    }

    public class RangeAttribute : PropertyAttribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public class SpaceAttribute : PropertyAttribute
    {
        public SpaceAttribute(float height) { }
    }

    public static class Random
    {
        private static readonly System.Random s_random = new System.Random();

        /// <summary>A float in [min, max].</summary>
        public static float Range(float min, float max)
        {
            // NextDouble stays below 1, so apart from float rounding this stub never returns max,
            // while Unity's float Range can.
            return min + (float)s_random.NextDouble() * (max - min);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }
        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
        public static void LogException(Exception exception)
        {
            Console.WriteLine("Exception: " + exception);
        }
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        public static string persistentDataPath { get { return Engine.PersistentDataPath; } }
        public static NetworkReachability internetReachability
        {
            get
            {
                return Engine.Reachability ?? (NetworkInterface.GetIsNetworkAvailable()
                    ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable);
            }
        }
    }

    public class Animator : Component
    {
        private readonly Dictionary<string, bool> m_bools = new Dictionary<string, bool>();

        public float speed = 1f;
        public RuntimeAnimatorController runtimeAnimatorController;

        public void SetBool(string name, bool value)
        {
            m_bools[name] = value;
        }
        public bool GetBool(string name)
        {
            return m_bools.TryGetValue(name, out bool value) && value;
        }
        /// <summary>Resets the state, parameters included, to the controller's defaults.</summary>
        public void Rebind()
        {
            // This stub only forgets the set values, so every bool reads false afterwards,
            // whatever defaults the controller has.
            m_bools.Clear();
        }
    }

    public class RuntimeAnimatorController : Object { }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
        public int width { get; private set; }
        public int height { get; private set; }

        /// <summary>Decodes PNG or JPEG bytes and takes the image's size; false when it can't.</summary>
        public bool LoadImage(byte[] data)
        {
            try
            {
                // Only the width and height are taken: unlike Unity, which loads the decoded
                // pixels into the texture, this stub keeps no pixel data.
                ImageResult image = ImageResult.FromMemory(data);
                width = image.Width;
                height = image.Height;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // Only the rect is kept, and the texture and pivot are ignored here, unlike Unity,
            // whose sprite refers to both.
            return new Sprite { rect = rect };
        }
    }

    public static class ColorUtility
    {
        /// <summary>Parses #RGB, #RRGGBB, #RGBA, #RRGGBBAA or a colour name.</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default(Color);
            if (string.IsNullOrEmpty(htmlString))
                return false;
            if (htmlString[0] != '#')
            {
                // Any name that System.Drawing knows is accepted here, which is far more than the
                // short list of colour names that Unity's parser takes.
                System.Drawing.Color named = System.Drawing.Color.FromName(htmlString);
                if (!named.IsKnownColor)
                    return false;
                color = new Color(named.R / 255f, named.G / 255f, named.B / 255f, named.A / 255f);
                return true;
            }
            string hex = htmlString.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.AllowHexSpecifier, null, out uint value))
                return false;
            if (hex.Length == 6)
                value = value << 8 | 0xFF;
            color = new Color((value >> 24) / 255f, (value >> 16 & 0xFF) / 255f, (value >> 8 & 0xFF) / 255f, (value & 0xFF) / 255f);
            return true;
        }
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings { ContractResolver = new SerializedFields() };

        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, s_settings);
        }

        // Reads the fields the engine serializes: public ones and [SerializeField] private ones.
        private sealed class SerializedFields : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return objectType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(Engine.IsSerialized).Cast<MemberInfo>().ToList();
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Writable = true;
                return property;
            }
        }
    }

    /// <summary>An HTTP GET that runs in the background; a coroutine that yields it waits until done.</summary>
    public class WWW
    {
        private static readonly HttpClient s_client = new HttpClient();
        private readonly Task m_request;

        public WWW(string url)
        {
            m_request = Task.Run(() => Fetch(url));
        }
        public bool isDone { get { return m_request.IsCompleted; } }
        public string error { get; private set; }
        public byte[] bytes { get; private set; }

        private async Task Fetch(string url)
        {
            try
            {
                using (HttpResponseMessage response = await s_client.GetAsync(url))
                {
                    if (response.IsSuccessStatusCode)
                        bytes = await response.Content.ReadAsByteArrayAsync();
                    else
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

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic { }

    public class Image : Graphic
    {
        public Sprite sprite;
    }
}
