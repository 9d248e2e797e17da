// Stand-in for the phone's IsolatedStorageSettings and its imaging types. The settings are kept
// in a file of the real isolated storage, so Save outlives the process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings _applicationSettings;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        private IsolatedStorageSettings()
        {
        }

        public static IsolatedStorageSettings ApplicationSettings => _applicationSettings ?? (_applicationSettings = Load());

        public object this[string key]
        {
            get => _values[key];
            set => _values[key] = value;
        }

        public bool Contains(string key) => _values.ContainsKey(key);

        public void Add(string key, object value) => _values.Add(key, value);

        public bool Remove(string key) => _values.Remove(key);

        public void Clear() => _values.Clear();

        /// <summary>Writes every value with its type, so that the next process reads the same values back.</summary>
        public void Save()
        {
            // Values reach the file only when Save is called. The phone also writes these settings
            // itself when the app closes, which this stub does not do, so changes that are not
            // saved explicitly are lost when the process ends.
            var root = new XElement("Settings");
            foreach (var pair in _values)
            {
                var type = pair.Value.GetType();
                var document = new XDocument();
                using (var writer = document.CreateWriter())
                {
                    new DataContractSerializer(type).WriteObject(writer, pair.Value);
                }
                root.Add(new XElement("Setting", new XAttribute("Key", pair.Key), new XAttribute("Type", type.AssemblyQualifiedName), document.Root));
            }
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.CreateFile(FileName))
            {
                root.Save(stream);
            }
        }

        private static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName)) return settings;
                using (var stream = store.OpenFile(FileName, FileMode.Open))
                {
                    foreach (var setting in XElement.Load(stream).Elements("Setting"))
                    {
                        var serializer = new DataContractSerializer(Type.GetType((string)setting.Attribute("Type"), true));
                        settings._values[(string)setting.Attribute("Key")] = serializer.ReadObject(setting.Elements().First().CreateReader());
                    }
                }
            }
            return settings;
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage
    {
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }
    }

    /// <summary>The phone draws bitmaps; this stand-in only holds their size and has no JPEG encoder.</summary>
    public class WriteableBitmap
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
        }

        public int PixelWidth { get; }
        public int PixelHeight { get; }
    }

    public static class Extensions
    {
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality) =>
            throw new NotSupportedException("The phone stand-in has no JPEG encoder.");
    }
}
