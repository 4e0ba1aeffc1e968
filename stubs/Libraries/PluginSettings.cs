/*
 * Stand-in for Plugin.Settings and Plugin.Settings.Abstractions, which no registry serves: only
 * CrossSettings.Current with GetValueOrDefault and AddOrUpdateValue. The values are kept as JSON
 * in a file under the user's local application data, read on every get and written on every
 * change, so that they last from one start of the program to the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Json;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue);
        bool AddOrUpdateValue<T>(string key, T value);
    }
}

namespace Plugin.Settings
{
    using Plugin.Settings.Abstractions;

    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    internal class FileSettings : ISettings
    {
        private readonly object _lock = new object();
        private static readonly DataContractJsonSerializer Serializer = new DataContractJsonSerializer(typeof(Dictionary<string, string>), new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true });

        private static string FilePath
        {
            get
            {
                var name = (Assembly.GetEntryAssembly() ?? typeof(CrossSettings).Assembly).GetName().Name;
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), name, "Settings.json");
            }
        }

        private static Dictionary<string, string> Read()
        {
            if (!File.Exists(FilePath))
                return new Dictionary<string, string>();
            using (var stream = File.OpenRead(FilePath))
                return (Dictionary<string, string>)Serializer.ReadObject(stream);
        }

        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            lock (_lock)
            {
                // A value that no longer fits the asked type counts as absent.
                if (!Read().TryGetValue(key, out var text))
                    return defaultValue;
                try
                {
                    return (T)Convert.ChangeType(text, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    return defaultValue;
                }
            }
        }

        public bool AddOrUpdateValue<T>(string key, T value)
        {
            lock (_lock)
            {
                var values = Read();
                values[key] = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                using (var stream = File.Create(FilePath))
                    Serializer.WriteObject(stream, values);
                return true;
            }
        }
    }
}
