/*
 * Holds settings in memory as a two-level map (path text, then key, then raw JSON), loaded once by
 * the constructor and written out whole by Persist. SetValue serializes its value before taking
 * the lock, and TryGetValue deserializes on the way out. Every access to the map and to HasChanges
 * goes through one lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using EvsaLix.Configuration;

namespace EvsaLix.Composition
{
    /// <summary>
    /// Application settings kept in a JSON file: one object per setting path, holding the values
    /// by key. The file is read when the settings are created and written by
    /// <see cref="Persist"/>; a file that cannot be read gives empty settings.
    /// </summary>
    public sealed class JsonAppSettings : IAppSettings
    {
        private static readonly JsonSerializerOptions WriteOptions = new JsonSerializerOptions { WriteIndented = true };

        private readonly string _filePath;
        private readonly object _lock = new object();
        /// <summary>
        /// Raw elements let one stored value be read back as any T its JSON fits; the outer key is
        /// path.ToString().
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, JsonElement>> _values;

        public JsonAppSettings(string filePath)
        {
            _filePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
            _values = Read(filePath);
        }

        public bool HasChanges { get; private set; }

        public bool TryGetValue<T>(SettingPath path, string key, out T value)
        {
            lock (_lock)
            {
                if (_values.TryGetValue(path.ToString(), out var values) && values.TryGetValue(key, out var element))
                {
                    // A value whose JSON does not fit T counts as missing, so the call gives
                    // default and false instead of throwing.
                    try
                    {
                        value = element.Deserialize<T>();
                        return true;
                    }
                    catch (JsonException)
                    {
                    }
                }
            }

            value = default(T);
            return false;
        }

        public void SetValue<T>(SettingPath path, string key, T value)
        {
            // Serialized before the lock, so a value that cannot be serialized throws before
            // anything is stored.
            var element = JsonSerializer.SerializeToElement(value);
            lock (_lock)
            {
                if (!_values.TryGetValue(path.ToString(), out var values))
                {
                    values = new Dictionary<string, JsonElement>();
                    _values.Add(path.ToString(), values);
                }

                // Equal raw text means no change: setting 5 over a stored 5 compares "5" with "5"
                // and returns, leaving HasChanges as it was.
                if (values.TryGetValue(key, out var old) && old.GetRawText() == element.GetRawText()) return;
                values[key] = element;
                HasChanges = true;
            }
        }

        public void Persist()
        {
            lock (_lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
                File.WriteAllText(_filePath, JsonSerializer.Serialize(_values, WriteOptions));
                // Reached only after the write succeeds, so a failed write leaves HasChanges true.
                HasChanges = false;
            }
        }

        private static Dictionary<string, Dictionary<string, JsonElement>> Read(string filePath)
        {
            if (File.Exists(filePath))
            {
                try
                {
                    // A file holding JSON null gives an empty map; only malformed JSON is caught
                    // here, so other read errors escape the constructor.
                    return JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, JsonElement>>>(File.ReadAllText(filePath))
                        ?? new Dictionary<string, Dictionary<string, JsonElement>>();
                }
                catch (JsonException)
                {
                }
            }

            return new Dictionary<string, Dictionary<string, JsonElement>>();
        }
    }
}
