// Run-time stand-in for Xamarin.Essentials 1.8.1 (its netstandard build throws off a phone): preferences in a JSON file, mail, app and device info.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    // Kept in the JSON file named by PHONE_PREFERENCES (else ~/.belvaLio/preferences.json), read on first use, written on each change.
    public static class Preferences
    {
        static readonly object gate = new object();
        static Dictionary<string, string> values;

        public static string Get(string key, string defaultValue)
        {
            lock (gate)
            {
                return Load().TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public static void Set(string key, string value)
        {
            lock (gate)
            {
                if (value == null)
                    Load().Remove(key);
                else
                    Load()[key] = value;
                Save();
            }
        }

        public static void Remove(string key)
        {
            lock (gate)
            {
                if (Load().Remove(key))
                    Save();
            }
        }

        public static void Clear()
        {
            lock (gate)
            {
                Load().Clear();
                Save();
            }
        }

        static string FilePath()
        {
            var path = Environment.GetEnvironmentVariable("PHONE_PREFERENCES");
            if (!string.IsNullOrEmpty(path))
                return path;
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            return Path.Combine(home, ".belvaLio", "preferences.json");
        }

        static Dictionary<string, string> Load()
        {
            if (values == null)
            {
                var path = FilePath();
                values = File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();
            }
            return values;
        }

        static void Save()
        {
            var path = FilePath();
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, JsonConvert.SerializeObject(values, Formatting.Indented));
        }
    }

    public enum EmailBodyFormat { PlainText, Html }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; } = new List<string>();
        public EmailBodyFormat BodyFormat { get; set; }
    }

    public static class Email
    {
        // The phone's mail app takes the message and prints it.
        public static Task ComposeAsync(EmailMessage message)
        {
            var to = string.Join(", ", message.To);
            Console.WriteLine($"[email] to: {to} | subject: {message.Subject} | body: {message.Body}");
            return Task.CompletedTask;
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public static class AppInfo
    {
        // The build number of the app's assembly (the running Application's, else the entry program's).
        public static string BuildString =>
            ((Xamarin.Forms.Application.Current?.GetType().Assembly ?? Assembly.GetEntryAssembly())?.GetName().Version?.Build ?? 0).ToString();
    }

    public readonly struct DevicePlatform
    {
        readonly string name;

        DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Android => new DevicePlatform("Android");

        public override string ToString() => name ?? "";
    }

    public readonly struct DeviceIdiom
    {
        readonly string name;

        DeviceIdiom(string name)
        {
            this.name = name;
        }

        public static DeviceIdiom Phone => new DeviceIdiom("Phone");

        public override string ToString() => name ?? "";
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Fixed text here, where Xamarin.Essentials reports the device's maker. Model gives the
        /// host machine's name and VersionString the host OS version, not the phone's.
        /// </summary>
        public static string Manufacturer => "Phone stand-in";
        public static string Model => Environment.MachineName;
        /// <summary>
        /// Always Android and Phone here, whatever the host, while Xamarin.Essentials reports the
        /// platform and idiom of the running device.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static string VersionString => Environment.OSVersion.VersionString;
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
    }
}
