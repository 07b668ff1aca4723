// Stand-in for the Parse SDK and its server: objects, users, queries and Facebook login against an
// in-memory backend that ParseClient.Initialize seeds from parse.json. Saving a Score runs the
// server's one rule, standing in for its cloud code: its user's Leaderboard row of that type is
// created or raised to the best total.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Parse
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ParseClassNameAttribute : Attribute
    {
        public ParseClassNameAttribute(string className)
        {
            ClassName = className;
        }

        public string ClassName { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ParseFieldNameAttribute : Attribute
    {
        public ParseFieldNameAttribute(string fieldName)
        {
            FieldName = fieldName;
        }

        public string FieldName { get; }
    }

    public class ParseException : Exception
    {
        public ParseException(int code, string message) : base(message)
        {
            Code = code;
        }

        public int Code { get; }
    }

    /// <summary>
    /// Initialize ignores the application id and the .NET key, which the SDK uses to reach the
    /// server.
    /// </summary>
    public static class ParseClient
    {
        /// <summary>
        /// Starts the backend afresh from parse.json, with no user signed in.
        /// </summary>
        public static void Initialize(string applicationId, string dotnetKey) => Backend.Seed();
    }

    public class ParseObject
    {
        private static readonly Dictionary<string, Type> _subclasses = new Dictionary<string, Type> { ["_User"] = typeof(ParseUser) };
        internal readonly Dictionary<string, object> _data = new Dictionary<string, object>();

        internal ParseObject(string className)
        {
            ClassName = className;
        }

        protected ParseObject()
        {
            ClassName = GetType().GetCustomAttribute<ParseClassNameAttribute>().ClassName;
        }

        internal string ClassName { get; }

        internal string ObjectId { get; set; }

        public object this[string key]
        {
            get
            {
                lock (_data)
                {
                    return _data[key];
                }
            }
            set
            {
                lock (_data)
                {
                    _data[key] = value;
                }
            }
        }

        public bool ContainsKey(string key)
        {
            lock (_data)
            {
                return _data.ContainsKey(key);
            }
        }

        public T Get<T>(string key) => Cast<T>(this[key]);

        /// <summary>
        /// Results of a registered class come back as that class.
        /// </summary>
        public static void RegisterSubclass<T>() where T : ParseObject, new()
        {
            lock (_subclasses)
            {
                _subclasses[new T().ClassName] = typeof(T);
            }
        }

        /// <summary>
        /// The property's [ParseFieldName] names the stored field.
        /// </summary>
        protected T GetProperty<T>(string propertyName) => Value(FieldName(propertyName)) is object value ? Cast<T>(value) : default;

        protected void SetProperty<T>(T value, string propertyName) => this[FieldName(propertyName)] = value;

        public Task SaveAsync()
        {
            // Saves synchronously on the calling thread and returns an already completed task,
            // whereas the SDK saves over the network asynchronously.
            Backend.Save(this);
            return Task.CompletedTask;
        }

        internal static ParseObject Create(string className)
        {
            Type type;
            lock (_subclasses)
            {
                _subclasses.TryGetValue(className, out type);
            }
            return type == null ? new ParseObject(className) : (ParseObject)Activator.CreateInstance(type);
        }

        internal object Value(string key)
        {
            lock (_data)
            {
                return _data.TryGetValue(key, out var value) ? value : null;
            }
        }

        internal KeyValuePair<string, object>[] Fields()
        {
            lock (_data)
            {
                return _data.ToArray();
            }
        }

        private static T Cast<T>(object value) => value is T typed ? typed : (T)Convert.ChangeType(value, typeof(T));

        private string FieldName(string propertyName) =>
            GetType().GetProperty(propertyName).GetCustomAttribute<ParseFieldNameAttribute>().FieldName;
    }

    [ParseClassName("_User")]
    public class ParseUser : ParseObject
    {
        /// <summary>
        /// The signed-in user is held only in memory and ParseClient.Initialize clears it, while
        /// the SDK keeps it on disk across launches.
        /// </summary>
        private static volatile ParseUser _currentUser;

        [ParseFieldName("username")]
        public string Username
        {
            get { return GetProperty<string>("Username"); }
            set { SetProperty<string>(value, "Username"); }
        }

        public static ParseUser CurrentUser
        {
            get => _currentUser;
            internal set => _currentUser = value;
        }

        public static ParseQuery<ParseUser> Query => new ParseQuery<ParseUser>();
    }

    public static class ParseFacebookUtils
    {
        /// <summary>
        /// Signs in the user linked to the Facebook id, or a new one, on a worker thread.
        /// </summary>
        public static Task<ParseUser> LogInAsync(string userId, string accessToken, DateTime expiration) => Task.Run(() =>
        {
            // The token is only checked for being non-empty and the expiration is ignored, whereas
            // the Parse server validates the session with Facebook.
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(accessToken))
            {
                throw new ParseException(251, "The Facebook session is not valid");
            }
            return ParseUser.CurrentUser = Backend.LogIn(userId);
        });
    }

    /// <summary>
    /// Each method adds to this query and returns it.
    /// </summary>
    public class ParseQuery<T> where T : ParseObject
    {
        private readonly string _className = typeof(T).GetCustomAttribute<ParseClassNameAttribute>().ClassName;
        private readonly List<Func<ParseObject, bool>> _conditions = new List<Func<ParseObject, bool>>();
        private readonly List<string> _includes = new List<string>();
        private string _orderBy;
        private int _limit = 100;

        public ParseQuery<T> WhereEqualTo(string key, object value) => Where(row => Equals(row.Value(key), value));

        public ParseQuery<T> WhereContainedIn<TIn>(string key, IEnumerable<TIn> values) =>
            Where(row => values.Any(value => Equals(row.Value(key), value)));

        /// <summary>
        /// The pointer in key must point at an object that the other query matches.
        /// </summary>
        public ParseQuery<T> WhereMatchesQuery<TOther>(string key, ParseQuery<TOther> query) where TOther : ParseObject =>
            Where(row => row.Value(key) is ParseObject target && query.Matches(target));

        /// <summary>
        /// Unlike the SDK, where a query is immutable and each method returns a new one, these
        /// methods change this object. So two queries built from one shared base query would each
        /// get the other's conditions, ordering and limit.
        /// </summary>
        public ParseQuery<T> OrderByDescending(string key)
        {
            _orderBy = key;
            return this;
        }

        public ParseQuery<T> Limit(int count)
        {
            _limit = count;
            return this;
        }

        public ParseQuery<T> Include(string key)
        {
            _includes.Add(key);
            return this;
        }

        public Task<IEnumerable<T>> FindAsync() =>
            Task.Run(() => (IEnumerable<T>)Backend.Find(Matches, _orderBy, _limit, _includes).Cast<T>().ToList());

        internal bool Matches(ParseObject row) => row.ClassName == _className && _conditions.All(condition => condition(row));

        private ParseQuery<T> Where(Func<ParseObject, bool> condition)
        {
            _conditions.Add(condition);
            return this;
        }
    }

    /// <summary>
    /// The server's rows. A pointer field holds the row it points at; clients get copies.
    /// </summary>
    internal static class Backend
    {
        private static readonly object _lock = new object();
        private static readonly List<ParseObject> _rows = new List<ParseObject>();
        private static readonly Dictionary<string, ParseObject> _facebookLinks = new Dictionary<string, ParseObject>();
        private static int _lastId;

        internal static void Seed()
        {
            var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "parse.json")));
            lock (_lock)
            {
                _rows.Clear();
                _facebookLinks.Clear();
                ParseUser.CurrentUser = null;
                var users = new Dictionary<string, ParseObject>();
                foreach (var user in seed["users"].AsArray())
                {
                    var row = users[(string)user["username"]] = _facebookLinks[(string)user["fbId"]] = NewRow("_User");
                    row._data["username"] = (string)user["username"];
                    row._data["fbId"] = (string)user["fbId"];
                }
                foreach (var entry in seed["leaderboard"].AsArray())
                {
                    var row = NewRow("Leaderboard");
                    row._data["user"] = users[(string)entry["user"]];
                    row._data["type"] = (int)entry["type"];
                    row._data["score"] = (int)entry["score"];
                }
            }
        }

        internal static ParseUser LogIn(string facebookId)
        {
            lock (_lock)
            {
                if (!_facebookLinks.TryGetValue(facebookId, out var row))
                {
                    row = _facebookLinks[facebookId] = NewRow("_User");
                    row._data["username"] = "user" + row.ObjectId;
                }
                return (ParseUser)Copy(row, new string[0]);
            }
        }

        /// <summary>
        /// Stores the object's fields, saving new objects it points at first.
        /// </summary>
        internal static void Save(ParseObject obj)
        {
            lock (_lock)
            {
                var row = _rows.FirstOrDefault(r => obj.ObjectId != null && r.ObjectId == obj.ObjectId) ?? NewRow(obj.ClassName);
                obj.ObjectId = row.ObjectId;
                foreach (var field in obj.Fields())
                {
                    if (field.Value is ParseObject target)
                    {
                        if (target.ObjectId == null)
                        {
                            Save(target);
                        }
                        row._data[field.Key] = _rows.First(r => r.ObjectId == target.ObjectId);
                    }
                    else
                    {
                        row._data[field.Key] = field.Value;
                    }
                }
                if (row.ClassName == "Score")
                {
                    RaiseLeaderboard(row);
                }
            }
        }

        internal static List<ParseObject> Find(Func<ParseObject, bool> matches, string orderBy, int limit, List<string> includes)
        {
            lock (_lock)
            {
                var found = _rows.Where(matches);
                if (orderBy != null)
                {
                    found = found.OrderByDescending(row => row.Value(orderBy));
                }
                return found.Take(limit).Select(row => Copy(row, includes)).ToList();
            }
        }

        private static void RaiseLeaderboard(ParseObject score)
        {
            var user = score.Value("user");
            var type = score.Value("type");
            var total = (int)score.Value("score");
            var row = _rows.FirstOrDefault(r => r.ClassName == "Leaderboard" && r.Value("user") == user && Equals(r.Value("type"), type));
            if (row == null)
            {
                row = NewRow("Leaderboard");
                row._data["user"] = user;
                row._data["type"] = type;
            }
            if (!(row.Value("score") is int best) || total > best)
            {
                row._data["score"] = total;
                row._data["highestScore"] = score;
            }
        }

        private static ParseObject NewRow(string className)
        {
            // Ids come from an 8-digit hex counter, so the third row made gets 00000003, unlike
            // the random 10-character object ids that Parse assigns.
            var row = new ParseObject(className) { ObjectId = (++_lastId).ToString("x8") };
            _rows.Add(row);
            return row;
        }

        /// <summary>
        /// The object as a client gets it; a pointer that includes does not name comes back with
        /// no fields (includes null).
        /// </summary>
        private static ParseObject Copy(ParseObject row, ICollection<string> includes)
        {
            var copy = ParseObject.Create(row.ClassName);
            copy.ObjectId = row.ObjectId;
            foreach (var field in includes == null ? new KeyValuePair<string, object>[0] : row.Fields())
            {
                // Only top-level keys in includes are honoured: a pointer inside an included
                // object comes back empty, and a dotted key such as a.b matches no field. Parse
                // follows dotted include paths.
                copy._data[field.Key] = field.Value is ParseObject target
                    ? Copy(target, includes.Contains(field.Key) ? new string[0] : null)
                    : field.Value;
            }
            return copy;
        }
    }
}
