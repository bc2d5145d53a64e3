/*
 * Gives Parse rows typed fields and a save path over the REST API. Typed properties read and write
 * through the indexer, which keeps unsaved values in Changes over the server's values in
 * ServerData. SaveAsync sends those changes through ParseClient and folds the reply back in with
 * MergeFromServer. ParseEncoder converts values to and from the REST API's JSON. Create, and so
 * every decoded pointer, builds a subclass registered with RegisterSubclass; an unregistered
 * "_User" gives a ParseUser, and any other unregistered name gives a plain ParseObject.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Parse
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ParseClassNameAttribute : Attribute
    {
        public ParseClassNameAttribute(string className)
        {
            ClassName = className;
        }

        public string ClassName { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ParseFieldNameAttribute : Attribute
    {
        public ParseFieldNameAttribute(string fieldName)
        {
            FieldName = fieldName;
        }

        public string FieldName { get; }
    }

    /// <summary>
    /// A row of a Parse class: the server's fields and the changes not saved yet.
    /// </summary>
    public class ParseObject : INotifyPropertyChanged
    {
        static readonly ConcurrentDictionary<string, Type> Subclasses = new ConcurrentDictionary<string, Type>();
        static readonly ConcurrentDictionary<(Type, string), string> FieldNames = new ConcurrentDictionary<(Type, string), string>();

        internal readonly Dictionary<string, object> ServerData = new Dictionary<string, object>();
        internal readonly Dictionary<string, object> Changes = new Dictionary<string, object>();

        public ParseObject()
        {
            ClassName = ClassNameOf(GetType());
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string ClassName { get; }

        public string ObjectId { get; set; }

        public DateTime? CreatedAt { get; internal set; }

        public DateTime? UpdatedAt { get; internal set; }

        public bool IsDirty
        {
            get { return Changes.Count > 0; }
        }

        public static void RegisterSubclass<T>() where T : ParseObject, new()
        {
            Subclasses[ClassNameOf(typeof(T))] = typeof(T);
        }

        public static T CreateWithoutData<T>(string objectId) where T : ParseObject
        {
            var instance = (T)Create(ClassNameOf(typeof(T)));
            instance.ObjectId = objectId;
            return instance;
        }

        public static async Task SaveAllAsync<T>(IEnumerable<T> objects) where T : ParseObject
        {
            // This sends one request per object, in order, where the Parse SDK batches them. A
            // failure stops the loop, so earlier objects stay saved and later ones are never sent.
            foreach (var item in objects.ToList())
                await item.SaveAsync();
        }

        internal static string ClassNameOf(Type type)
        {
            if (typeof(ParseUser).IsAssignableFrom(type))
                return "_User";
            if (typeof(ParseInstallation).IsAssignableFrom(type))
                return "_Installation";
            var attribute = type.GetCustomAttribute<ParseClassNameAttribute>();
            return attribute?.ClassName ?? type.Name;
        }

        internal static ParseObject Create(string className)
        {
            return Subclasses.TryGetValue(className, out var type)
                ? (ParseObject)Activator.CreateInstance(type)
                : className == "_User" ? new ParseUser() : new ParseObject(className);
        }

        /// <summary>
        /// This constructor is private here, unlike the Parse SDK's public ParseObject(string)
        /// constructor, so a plain object of a named class comes only from Create.
        /// </summary>
        ParseObject(string className)
        {
            ClassName = className;
        }

        /// <summary>
        /// The field a property is stored in: its ParseFieldName, else its own name.
        /// </summary>
        internal static string FieldNameOf(Type type, string propertyName)
        {
            return FieldNames.GetOrAdd((type, propertyName), key =>
            {
                var property = key.Item1.GetProperty(key.Item2, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                var attribute = property?.GetCustomAttribute<ParseFieldNameAttribute>();
                if (attribute != null)
                    return attribute.FieldName;
                switch (key.Item2)
                {
                    case "ObjectId":
                        return "objectId";
                    case "CreatedAt":
                        return "createdAt";
                    case "UpdatedAt":
                        return "updatedAt";
                    default:
                        return key.Item2;
                }
            });
        }

        protected T GetProperty<T>([CallerMemberName] string propertyName = null)
        {
            var value = this[FieldNameOf(GetType(), propertyName)];
            return value == null ? default(T) : ConvertTo<T>(value);
        }

        protected void SetProperty<T>(T value, [CallerMemberName] string propertyName = null)
        {
            this[FieldNameOf(GetType(), propertyName)] = value;
            OnPropertyChanged(propertyName);
        }

        public object this[string key]
        {
            get
            {
                if (Changes.TryGetValue(key, out var changed))
                    return changed is IncrementOperation increment ? increment.Apply(ServerData.TryGetValue(key, out var old) ? old : null) : changed;
                // A key that was never set gives null here, whereas the Parse SDK's indexer throws
                // KeyNotFoundException.
                return ServerData.TryGetValue(key, out var value) ? value : null;
            }
            set
            {
                Changes[key] = value;
            }
        }

        public void Increment(string key)
        {
            Changes[key] = Changes.TryGetValue(key, out var changed) && changed is IncrementOperation increment
                ? new IncrementOperation(increment.Amount + 1)
                : new IncrementOperation(1);
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        internal virtual string Path
        {
            get { return "classes/" + ClassName; }
        }

        /// <summary>
        /// Saves what changed: a new row, or an update of the row with this ObjectId.
        /// </summary>
        public virtual async Task SaveAsync()
        {
            var body = new JObject();
            foreach (var change in Changes)
                body[change.Key] = ParseEncoder.Encode(change.Value);

            var response = ObjectId == null
                ? await ParseClient.RequestAsync(HttpMethod.Post, Path, body)
                : await ParseClient.RequestAsync(HttpMethod.Put, Path + "/" + ObjectId, body);

            foreach (var change in Changes.ToList())
                ServerData[change.Key] = this[change.Key];
            Changes.Clear();
            MergeFromServer(response);
        }

        internal void MergeFromServer(JObject json)
        {
            foreach (var property in json.Properties())
            {
                switch (property.Name)
                {
                    case "objectId":
                        ObjectId = (string)property.Value;
                        break;
                    case "createdAt":
                        CreatedAt = property.Value.ToObject<DateTime>().ToUniversalTime();
                        UpdatedAt = UpdatedAt ?? CreatedAt;
                        break;
                    case "updatedAt":
                        UpdatedAt = property.Value.ToObject<DateTime>().ToUniversalTime();
                        break;
                    case "className":
                    case "__type":
                    case "ACL":
                        break;
                    default:
                        if (!(property.Value is JObject op && op["__op"] != null))
                            ServerData[property.Name] = ParseEncoder.Decode(property.Value);
                        break;
                }
            }
        }

        internal static T ConvertTo<T>(object value)
        {
            if (value is T typed)
                return typed;
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (target.IsEnum)
                return (T)Enum.ToObject(target, Convert.ToInt64(value));
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                return (T)Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
            if (value is IList list && typeof(IEnumerable).IsAssignableFrom(target) && target.IsGenericType)
            {
                var elementType = target.GetGenericArguments()[0];
                var result = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                foreach (var item in list)
                    result.Add(item);
                return (T)result;
            }
            return (T)value;
        }
    }

    class IncrementOperation
    {
        public IncrementOperation(long amount)
        {
            Amount = amount;
        }

        public long Amount { get; }

        public object Apply(object old)
        {
            return (old == null ? 0 : Convert.ToInt64(old)) + Amount;
        }
    }

    /// <summary>
    /// Between the app's values and the REST API's JSON: pointers, files, geo points and dates
    /// carry their __type.
    /// </summary>
    static class ParseEncoder
    {
        public static JToken Encode(object value)
        {
            switch (value)
            {
                case null:
                    return JValue.CreateNull();
                case IncrementOperation increment:
                    return new JObject { ["__op"] = "Increment", ["amount"] = increment.Amount };
                case ParseObject parseObject:
                    // The Parse SDK saves unsaved child objects before the parent; here a pointer
                    // to an unsaved object throws instead.
                    if (parseObject.ObjectId == null)
                        throw new InvalidOperationException("A pointer to an unsaved " + parseObject.ClassName + ".");
                    return new JObject { ["__type"] = "Pointer", ["className"] = parseObject.ClassName, ["objectId"] = parseObject.ObjectId };
                case ParseFile file:
                    return new JObject { ["__type"] = "File", ["name"] = file.Name, ["url"] = file.Url?.ToString() };
                case ParseGeoPoint point:
                    return new JObject { ["__type"] = "GeoPoint", ["latitude"] = point.Latitude, ["longitude"] = point.Longitude };
                case DateTime date:
                    return new JObject { ["__type"] = "Date", ["iso"] = date.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ") };
                case string text:
                    return text;
                case IDictionary dictionary:
                    var json = new JObject();
                    foreach (DictionaryEntry entry in dictionary)
                        json[(string)entry.Key] = Encode(entry.Value);
                    return json;
                case IEnumerable list:
                    return new JArray(list.Cast<object>().Select(Encode));
                default:
                    return JToken.FromObject(value);
            }
        }

        public static object Decode(JToken token)
        {
            switch (token)
            {
                case JArray array:
                    return array.Select(Decode).ToList();
                case JObject json:
                    switch ((string)json["__type"])
                    {
                        case "Pointer":
                            var pointer = ParseObject.Create((string)json["className"]);
                            pointer.ObjectId = (string)json["objectId"];
                            return pointer;
                        case "Object":
                            var included = ParseObject.Create((string)json["className"]);
                            included.MergeFromServer(json);
                            return included;
                        case "File":
                            return new ParseFile((string)json["name"], new Uri((string)json["url"]));
                        case "GeoPoint":
                            return new ParseGeoPoint((double)json["latitude"], (double)json["longitude"]);
                        case "Date":
                            return json["iso"].ToObject<DateTime>().ToUniversalTime();
                        default:
                            return json.Properties().ToDictionary(p => p.Name, p => Decode(p.Value));
                    }
                case JValue value:
                    return value.Value;
                default:
                    return null;
            }
        }
    }
}
