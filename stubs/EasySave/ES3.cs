// Stand-in for Easy Save 3 (ES3, ES3Settings): a key/value store kept as one JSON object per file
// (key -> value) under Application.persistentDataPath. Location.File reads and writes the file on disk;
// Location.Cache works on an in-memory copy of the file (taken from disk on first use) that reaches disk
// only through StoreCachedFile. Values are written with System.Text.Json: public fields (no properties),
// enums as numbers. EngineLoop.Reset forgets the cached copies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using UnityEngine;

public static class ES3
{
    /// <summary>
    /// Only File and Cache exist in this stub, while Easy Save 3 also offers other locations such
    /// as PlayerPrefs and Resources.
    /// </summary>
    public enum Location { File, Cache }

    static readonly Dictionary<string, JsonObject> s_cache = new Dictionary<string, JsonObject>();

    static readonly JsonSerializerOptions s_options = new JsonSerializerOptions
    {
        IncludeFields = true,
        WriteIndented = true,
        NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
        TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } }
    };

    static ES3() { EngineLoop.Resetting += () => s_cache.Clear(); }

    static void FieldsOnly(JsonTypeInfo info)
    {
        if (info.Kind != JsonTypeInfoKind.Object) return;
        for (int i = info.Properties.Count - 1; i >= 0; i--)
            if (!(info.Properties[i].AttributeProvider is FieldInfo)) info.Properties.RemoveAt(i);
    }

    // ---- save ----
    public static void Save<T>(string key, T value) { Save(key, value, new ES3Settings()); }

    public static void Save<T>(string key, T value, ES3Settings settings)
    {
        var file = Read(settings, true);
        file[key] = JsonSerializer.SerializeToNode(value, s_options);
        if (settings.location == Location.File) Write(FullPath(settings.path), file);
    }

    // ---- load ----
    public static T Load<T>(string key) { return Load<T>(key, new ES3Settings()); }
    public static T Load<T>(string key, string filePath) { return Load<T>(key, new ES3Settings(filePath)); }
    public static T Load<T>(string key, T defaultValue) { return Load(key, new ES3Settings(), defaultValue); }
    public static T Load<T>(string key, string filePath, T defaultValue) { return Load(key, new ES3Settings(filePath), defaultValue); }

    static T Load<T>(string key, ES3Settings settings)
    {
        var file = Read(settings, false);
        if (file == null) throw new FileNotFoundException("ES3: file " + settings.path + " does not exist", FullPath(settings.path));
        if (!file.TryGetPropertyValue(key, out var node)) throw new KeyNotFoundException("ES3: key \"" + key + "\" was not found in " + settings.path);
        return Deserialize<T>(node);
    }

    static T Load<T>(string key, ES3Settings settings, T defaultValue)
    {
        var file = Read(settings, false);
        return file != null && file.TryGetPropertyValue(key, out var node) ? Deserialize<T>(node) : defaultValue;
    }

    static T Deserialize<T>(JsonNode node) { return node == null ? default(T) : node.Deserialize<T>(s_options); }

    // ---- keys and files ----
    public static bool KeyExists(string key) { return KeyExists(key, new ES3Settings()); }
    public static bool KeyExists(string key, string filePath) { return KeyExists(key, new ES3Settings(filePath)); }

    public static bool KeyExists(string key, ES3Settings settings)
    {
        var file = Read(settings, false);
        return file != null && file.ContainsKey(key);
    }

    public static bool FileExists(string filePath) { return File.Exists(FullPath(filePath)); }

    public static void DeleteFile()
    {
        var path = FullPath(new ES3Settings().path);
        s_cache.Remove(path);
        if (File.Exists(path)) File.Delete(path);
    }

    /// <summary>Writes the cached copy of settings.path to disk.</summary>
    public static void StoreCachedFile(ES3Settings settings)
    {
        var path = FullPath(settings.path);
        if (s_cache.TryGetValue(path, out var file)) Write(path, file);
    }

    // ---- storage ----
    internal static string FullPath(string path)
    {
        return Path.IsPathRooted(path) ? path : Path.Combine(Application.persistentDataPath, path);
    }

    /// <summary>The file's object: the cached copy (Cache) or the file on disk (File). Null when there is none and create is false.</summary>
    static JsonObject Read(ES3Settings settings, bool create)
    {
        var path = FullPath(settings.path);
        if (settings.location == Location.Cache)
        {
            if (!s_cache.TryGetValue(path, out var cached)) s_cache[path] = cached = ReadDisk(path) ?? new JsonObject();
            return cached;
        }
        return ReadDisk(path) ?? (create ? new JsonObject() : null);
    }

    static JsonObject ReadDisk(string path)
    {
        if (!File.Exists(path)) return null;
        var node = JsonNode.Parse(File.ReadAllText(path));
        if (node is JsonObject obj) return obj;
        throw new FormatException("ES3: " + path + " does not hold a JSON object");
    }

    static void Write(string path, JsonObject file)
    {
        var dir = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        var temp = path + ".tmp";
        File.WriteAllText(temp, file.ToJsonString(s_options));
        File.Move(temp, path, true);
    }
}

public class ES3Settings
{
    const string DefaultPath = "SaveFile.es3";

    /// <summary>File path, relative to Application.persistentDataPath unless rooted.</summary>
    public string path { get; set; } = DefaultPath;
    /// <summary>
    /// This field is internal here, so callers can set the location only through the constructor
    /// that takes one; in Easy Save 3, location is a public field that callers can assign.
    /// </summary>
    internal ES3.Location location = ES3.Location.File;

    internal ES3Settings() { }
    internal ES3Settings(string path) { this.path = path; }
    public ES3Settings(ES3.Location location) { this.location = location; }

    public static ES3Settings defaultSettings { get { return new ES3Settings(); } }
}
