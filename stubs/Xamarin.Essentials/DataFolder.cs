// Stand-in for Xamarin.Essentials (storage of Preferences, SecureStorage and VersionTracking): the phone
// keeps each key in the app's data folder, named by the RENNEDEX_DATA_DIR setting (default: a RenneDex
// folder under the user's local app data), one JSON file a store, read and written on every call.
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Xamarin.Essentials
{
    static class DataFolder
    {
        public const string Setting = "RENNEDEX_DATA_DIR";

        public static string Path
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable(Setting);
                if (string.IsNullOrEmpty(dir))
                    dir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RenneDex");
                return dir;
            }
        }
    }

    /// <summary>
    /// Each call reads or rewrites the whole JSON file under one lock that every store shares
    /// within the process. On Android, Essentials keeps Preferences in the platform's
    /// SharedPreferences instead.
    /// </summary>
    sealed class KeyValueFile
    {
        static readonly object Gate = new object();
        readonly string _fileName;

        public KeyValueFile(string fileName) => _fileName = fileName;

        public T Get<T>(string key, T defaultValue)
        {
            lock (Gate)
            {
                if (Load()[key] is not JsonValue value)
                    return defaultValue;
                try { return value.GetValue<T>(); }
                catch (Exception e) when (e is InvalidOperationException or FormatException) { return defaultValue; }
            }
        }

        public void Set<T>(string key, T value)
        {
            lock (Gate)
            {
                var all = Load();
                if (value == null)
                    all.Remove(key);
                else
                    all[key] = JsonValue.Create(value);
                Save(all);
            }
        }

        public void Remove(string key)
        {
            lock (Gate)
            {
                var all = Load();
                if (all.Remove(key))
                    Save(all);
            }
        }

        public void Clear()
        {
            lock (Gate)
                Save(new JsonObject());
        }

        string FilePath => System.IO.Path.Combine(DataFolder.Path, _fileName);

        JsonObject Load()
        {
            var path = FilePath;
            return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) as JsonObject ?? new JsonObject() : new JsonObject();
        }

        void Save(JsonObject all)
        {
            var path = FilePath;
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            var temp = path + ".tmp";
            File.WriteAllText(temp, all.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            File.Move(temp, path, true);
        }
    }
}
