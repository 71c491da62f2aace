// Stand-in for the Unity engine (UnityEngine): JsonUtility (Unity's rules: public and [SerializeField] fields) and UnityEngine.Networking (file: URLs only).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// FromJson creates the target and parses the text with System.Text.Json, allowing comments and
    /// trailing commas. It fills public or SerializeField fields by name through ReadInto and Read,
    /// and leaves fields that the JSON lacks, or that fail to convert, unchanged. UnityWebRequest
    /// reads file URLs straight from disk, hands the bytes to its download handler, and finishes
    /// its operation inside SendWebRequest.
    /// </summary>
    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object o = type.IsValueType ? Activator.CreateInstance(type) : Activator.CreateInstance(type, true);
            using var doc = Parse(json);
            return ReadInto(doc.RootElement, o);
        }
        static JsonDocument Parse(string json)
        {
            try { return JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Supported(f.FieldType)) yield return f;
        }
        static bool Supported(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Supported(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Supported(t.GetGenericArguments()[0]);
            return (t.IsDefined(typeof(SerializableAttribute), false) || (t.Namespace ?? "").StartsWith("UnityEngine")) && !t.IsAbstract && !(t.Namespace ?? "").StartsWith("System");
        }

        static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            w.WriteStartObject();
            foreach (var f in Fields(obj.GetType())) { w.WritePropertyName(f.Name); WriteValue(w, f.GetValue(obj), f.FieldType, depth + 1); }
            w.WriteEndObject();
        }
        static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
        {
            if (typeof(Object).IsAssignableFrom(t)) { w.WriteStartObject(); w.WriteNumber("instanceID", v is Object o && o ? o.GetInstanceID() : 0); w.WriteEndObject(); return; }
            if (t == typeof(string)) { w.WriteStringValue((string)v ?? ""); return; }
            if (t.IsEnum) { w.WriteNumberValue(Convert.ToInt64(v)); return; }
            if (t == typeof(bool)) { w.WriteBooleanValue((bool)v); return; }
            if (t == typeof(float)) { float f = (float)v; if (float.IsFinite(f)) w.WriteNumberValue(f); else w.WriteStringValue(f.ToString(System.Globalization.CultureInfo.InvariantCulture)); return; }
            if (t == typeof(double)) { w.WriteNumberValue((double)v); return; }
            if (t == typeof(char)) { w.WriteNumberValue((char)v); return; }
            if (t.IsPrimitive) { w.WriteRawValue(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)); return; }
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                w.WriteStartArray();
                if (v != null) foreach (var x in (IEnumerable)v) WriteValue(w, x, et, depth + 1);
                w.WriteEndArray();
                return;
            }
            if (depth > 10) { w.WriteStartObject(); w.WriteEndObject(); return; }
            if (v == null) { try { v = Activator.CreateInstance(t, true); } catch (Exception) { w.WriteStartObject(); w.WriteEndObject(); return; } }
            WriteObject(w, v, depth);
        }

        static object ReadInto(JsonElement e, object target)
        {
            if (e.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
            foreach (var f in Fields(target.GetType()))
                if (e.TryGetProperty(f.Name, out var p))
                {
                    try { f.SetValue(target, Read(p, f.FieldType, f.GetValue(target))); } catch (Exception) { }
                }
            return target;
        }
        static object Read(JsonElement e, Type t, object existing)
        {
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            if (typeof(Object).IsAssignableFrom(t)) return existing;
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.ValueKind == JsonValueKind.Null ? "" : e.GetRawText();
            if (t == typeof(bool)) return e.ValueKind == JsonValueKind.True || (e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0);
            if (t.IsEnum) return Enum.ToObject(t, e.ValueKind == JsonValueKind.Number ? e.GetInt64() : 0L);
            if (t.IsPrimitive)
            {
                if (e.ValueKind == JsonValueKind.String) return Convert.ChangeType(double.Parse(e.GetString(), inv), t, inv);
                if (t == typeof(float) || t == typeof(double)) return Convert.ChangeType(e.GetDouble(), t, inv);
                if (t == typeof(char)) return (char)e.GetInt32();
                return Convert.ChangeType(e.TryGetInt64(out long l) ? l : (long)e.GetDouble(), t, inv);
            }
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = e.ValueKind == JsonValueKind.Array ? e.EnumerateArray().Select(x => Read(x, et, null)).ToList() : new List<object>();
                if (t.IsArray) { var a = Array.CreateInstance(et, items.Count); for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i); return a; }
                var list = (IList)Activator.CreateInstance(t);
                foreach (var x in items) list.Add(x);
                return list;
            }
            object o = existing ?? (t.IsValueType ? Activator.CreateInstance(t) : Activator.CreateInstance(t, true));
            return e.ValueKind == JsonValueKind.Object ? ReadInto(e, o) : o;
        }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    /// <summary>Reads file: URLs from disk; other URLs fail with a connection error (no network here).</summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        public const string kHttpVerbGET = "GET";

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; }
        public bool isDone { get; private set; }
        [Obsolete] public bool isNetworkError => result == Result.ConnectionError;
        [Obsolete] public bool isHttpError => result == Result.ProtocolError;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                var u = new Uri(url);
                if (!u.IsFile) throw new IOException("Cannot connect to destination host");
                byte[] data = File.ReadAllBytes(u.LocalPath);
                responseCode = 200;
                downloadHandler?.Receive(data, u.LocalPath);
                result = Result.Success;
            }
            catch (FileNotFoundException) { result = Result.ConnectionError; error = "Cannot connect to destination host"; }
            catch (Exception e) { result = Result.ConnectionError; error = e.Message; }
            // The request is complete before SendWebRequest returns, so isDone is already true and
            // the operation is finished. Unity instead completes the request on later frames.
            isDone = true;
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            op.Finish();
            return op;
        }
        public void Dispose() { if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose(); }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerAudioClip(uri, audioType) };
    }

    public abstract class DownloadHandler : IDisposable
    {
        byte[] m_Data;
        public byte[] data => m_Data;
        public string text => m_Data == null ? null : Encoding.UTF8.GetString(m_Data);
        public bool isDone { get; private set; }
        public string error { get; protected set; }
        internal virtual void Receive(byte[] data, string path) { m_Data = data; isDone = true; }
        public virtual void Dispose() { }
    }
    /// <summary>Gives a clip of the file's length (WAV header read; other formats give a short blank clip).</summary>
    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        AudioClip m_Clip;
        readonly AudioType m_Type;
        public DownloadHandlerAudioClip(string url, AudioType audioType) { m_Type = audioType; }
        public DownloadHandlerAudioClip(Uri uri, AudioType audioType) { m_Type = audioType; }
        public bool compressed { get; set; }
        public AudioClip audioClip => m_Clip;
        internal override void Receive(byte[] d, string path)
        {
            base.Receive(d, path);
            int channels = 1, freq = 44100, samples = 1;
            if (d.Length >= 44 && Encoding.ASCII.GetString(d, 0, 4) == "RIFF" && Encoding.ASCII.GetString(d, 8, 4) == "WAVE")
            {
                channels = Math.Max(1, (int)BitConverter.ToInt16(d, 22)); freq = Math.Max(1, BitConverter.ToInt32(d, 24));
                int bits = Math.Max(8, (int)BitConverter.ToInt16(d, 34));
                samples = Math.Max(1, (d.Length - 44) / (channels * bits / 8));
            }
            else if (m_Type == AudioType.UNKNOWN) { error = "Unknown audio type"; return; }
            // Only the length comes from the file. The clip's sample data stays all zero because
            // the audio is never decoded into it, unlike Unity, which fills the clip with the
            // decoded samples.
            m_Clip = AudioClip.Create(Path.GetFileNameWithoutExtension(path), samples, channels, freq, false);
        }
        public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
    }
}
