// Stand-in for the Tamarin Firebase plug-in (Tamarin.FirebaseX and Tamarin.Common): the realtime
// database is one JSON tree in a local file, its path from the FLIPCHART_DATABASE setting (default
// flipchart.db.json in the working folder), read and written under an exclusive lock so that separate
// processes share it.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Tamarin.Common
{
    public static class Singleton<T> where T : new()
    {
        static T instance;

        public static T Instance => instance == null ? (instance = new T()) : instance;
    }

    public static class Waiter
    {
        /// <summary>
        /// Completes on the engine loop once the condition holds.
        /// </summary>
        public static Task Until(Func<bool> condition)
        {
            TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
            if (condition())
            {
                done.SetResult(true);
            }
            else
            {
                EngineLoop.StartCoroutine(Poll(condition), null, () => done.SetResult(true));
            }
            return done.Task;
        }

        static IEnumerator Poll(Func<bool> condition)
        {
            while (!condition())
            {
                yield return null;
            }
        }
    }
}

namespace Tamarin.FirebaseX
{
    public class FirebaseAPI
    {
        public bool ready = true;
        public readonly FirebaseDatabase database = new FirebaseDatabase();
    }

    public class FirebaseDatabase
    {
        /// <summary>
        /// The database file: the FLIPCHART_DATABASE setting, or flipchart.db.json here.
        /// </summary>
        public static string FilePath => Environment.GetEnvironmentVariable("FLIPCHART_DATABASE") ?? Path.GetFullPath("flipchart.db.json");

        /// <summary>
        /// Stores value, as Newtonsoft.Json writes it, at path (slash-separated keys).
        /// </summary>
        public Task SetRawAsync(string path, object value)
        {
            string[] keys = Keys(path);
            JToken token = value == null ? JValue.CreateNull() : JToken.Parse(JsonConvert.SerializeObject(value));
            WithFile(root =>
            {
                if (keys.Length == 0)
                {
                    return token as JObject ?? new JObject();
                }
                JObject node = root;
                foreach (string key in keys.Take(keys.Length - 1))
                {
                    if (!(node[key] is JObject child))
                    {
                        node[key] = child = new JObject();
                    }
                    node = child;
                }
                node[keys[keys.Length - 1]] = token;
                return root;
            });
            return Task.CompletedTask;
        }

        /// <summary>
        /// The JSON text stored at path, or null when nothing is there.
        /// </summary>
        public Task<string> QueryAsync(string path)
        {
            JToken found = null;
            WithFile(root =>
            {
                found = root;
                foreach (string key in Keys(path))
                {
                    found = (found as JObject)?[key];
                }
                return null;
            });
            bool missing = found == null || found.Type == JTokenType.Null;
            return Task.FromResult(missing ? null : found.ToString(Formatting.None));
        }

        static string[] Keys(string path)
        {
            return path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Reads the tree under an exclusive lock on the file and writes back what change returns
        /// (nothing when it returns null).
        /// </summary>
        static void WithFile(Func<JObject, JObject> change)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using FileStream file = new FileStream(FilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                    string text = new StreamReader(file, Encoding.UTF8, false, 4096, true).ReadToEnd();
                    JObject root = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
                    JObject changed = change(root);
                    if (changed != null)
                    {
                        file.SetLength(0);
                        using StreamWriter writer = new StreamWriter(file, new UTF8Encoding(false));
                        writer.Write(changed.ToString(Formatting.Indented));
                    }
                    return;
                }
                catch (IOException) when (attempt < 200)
                {
                    Thread.Sleep(10);
                }
            }
        }
    }
}
