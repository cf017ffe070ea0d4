// Working replacement of Couchbase Lite (local document databases): each database keeps its
// documents in one file under the user's local data folder ("couchbase/<name>.json"), a log of
// saved and deleted documents that is read back, and compacted, when the database is opened.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Couchbase.Lite
{
    /// <summary>
    /// Imitates Couchbase Lite with one Store per file name, shared by every Database of that name.
    /// Each Save and Delete appends one JSON line. Opening replays those lines, keeping the last
    /// entry for each document ID, and rewrites the file when older lines have been superseded.
    /// </summary>
    public sealed class Database
    {
        internal readonly string Name;
        internal readonly Store Store;

        public Database(string name)
        {
            Name = name;
            Store = Store.Open(name);
        }

        public void Save(MutableDocument document)
        {
            document.Id ??= Guid.NewGuid().ToString("N");
            Store.Put(document.Id, new Dictionary<string, object>(document.Data));
        }

        public void Delete(Document document) => Store.Put(document.Id, null);

        public Document GetDocument(string id)
        {
            var data = Store.Get(id);
            return data == null ? null : new Document(id, data);
        }

        /// <summary>
        /// Does nothing here, unlike Couchbase Lite, which closes the database.
        /// </summary>
        public void Close() { }
    }

    public class Document
    {
        internal string Id;
        internal readonly Dictionary<string, object> Data;

        internal Document(string id, Dictionary<string, object> data)
        {
            Id = id;
            Data = data;
        }
    }

    public sealed class MutableDocument : Document
    {
        /// <summary>
        /// The ID stays null until the first Save, unlike Couchbase Lite, whose MutableDocument()
        /// gets a random ID when it is constructed.
        /// </summary>
        public MutableDocument() : base(null, new Dictionary<string, object>()) { }

        public MutableDocument SetString(string key, string value) => Set(key, value);
        public MutableDocument SetLong(string key, long value) => Set(key, value);
        public MutableDocument SetInt(string key, int value) => Set(key, (long)value);
        public MutableDocument SetDouble(string key, double value) => Set(key, value);
        public MutableDocument SetBoolean(string key, bool value) => Set(key, value);

        MutableDocument Set(string key, object value)
        {
            Data[key] = value;
            return this;
        }
    }

    // Values are string, long, double, bool or null. Numbers and booleans read as one another
    // (a boolean as 0/1); any other kind gives the getter's default. It serializes as its content.
    [JsonConverter(typeof(DictionaryObjectJson))]
    public sealed class DictionaryObject
    {
        internal readonly Dictionary<string, object> data;

        internal DictionaryObject(Dictionary<string, object> data) { this.data = data; }

        object Get(string key) => key != null && data.TryGetValue(key, out var v) ? v : null;

        public string GetString(string key) => Get(key) as string;
        public long GetLong(string key) => Get(key) switch { long l => l, double d => (long)d, bool b => b ? 1 : 0, _ => 0 };
        public int GetInt(string key) => (int)GetLong(key);
        public double GetDouble(string key) => Get(key) switch { long l => l, double d => d, bool b => b ? 1 : 0, _ => 0 };
        public bool GetBoolean(string key) => Get(key) switch { bool b => b, long l => l != 0, double d => d != 0, _ => false };
    }

    internal sealed class DictionaryObjectJson : JsonConverter<DictionaryObject>
    {
        public override bool CanRead => false;
        public override void WriteJson(JsonWriter writer, DictionaryObject value, JsonSerializer serializer) => serializer.Serialize(writer, value.data);
        public override DictionaryObject ReadJson(JsonReader reader, Type objectType, DictionaryObject existingValue, bool hasExistingValue, JsonSerializer serializer) => throw new NotSupportedException();
    }

    public sealed class ListenerToken { }

    // One store per file, shared by every Database opened with that name; its lock guards the
    // documents and the file.
    internal sealed class Store
    {
        static readonly Dictionary<string, Store> opened = new Dictionary<string, Store>();
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { FloatFormatHandling = FloatFormatHandling.Symbol };

        readonly object gate = new object();
        readonly OrderedDictionary<string, Dictionary<string, object>> docs = new OrderedDictionary<string, Dictionary<string, object>>();
        readonly string path;

        internal static Store Open(string name)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "couchbase");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name + ".json");
            lock (opened)
            {
                if (!opened.TryGetValue(path, out var store))
                    opened[path] = store = new Store(path);
                return store;
            }
        }

        Store(string path)
        {
            this.path = path;
            if (!File.Exists(path))
                return;
            int lines = 0;
            foreach (var line in File.ReadLines(path))
            {
                JArray entry;
                try
                {
                    using var reader = new JsonTextReader(new StringReader(line)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double };
                    entry = JArray.Load(reader);
                }
                catch (JsonException)
                {
                    continue; // a line cut short by a crash
                }
                lines++;
                var id = (string)entry[0];
                docs.Remove(id);
                if (entry[1] is JObject doc)
                    docs.Add(id, doc.Properties().ToDictionary(p => p.Name, p => FromToken(p.Value)));
            }
            if (lines > docs.Count)
            {
                var temp = path + ".tmp";
                File.WriteAllLines(temp, docs.Select(d => Line(d.Key, d.Value)));
                File.Move(temp, path, true);
            }
        }

        static object FromToken(JToken token) => token.Type switch
        {
            JTokenType.Integer => (long)token,
            JTokenType.Float => (double)token,
            JTokenType.Boolean => (bool)token,
            JTokenType.String => (string)token,
            _ => null
        };

        static string Line(string id, Dictionary<string, object> doc) => JsonConvert.SerializeObject(new object[] { id, doc }, settings);

        internal void Put(string id, Dictionary<string, object> doc)
        {
            lock (gate)
            {
                bool existed = docs.Remove(id);
                if (doc != null)
                    docs.Add(id, doc);
                else if (!existed)
                    return;
                File.AppendAllText(path, Line(id, doc) + "\n");
            }
        }

        internal Dictionary<string, object> Get(string id)
        {
            lock (gate)
                return id != null && docs.TryGetValue(id, out var doc) ? doc : null;
        }

        internal KeyValuePair<string, Dictionary<string, object>>[] Snapshot()
        {
            lock (gate)
                return docs.ToArray();
        }
    }
}
