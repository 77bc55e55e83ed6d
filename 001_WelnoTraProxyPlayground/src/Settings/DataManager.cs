/*
 * Owns the application's settings: one lazily created shared instance holds a DataRoot that is
 * read from and written to an XML file in the user's roaming application data. Creating the
 * instance loads the file at once. Load falls back to defaults with a single localhost proxy when
 * the file is missing, empty or unreadable. Save sorts the proxy list and then writes it. Both
 * report errors with a message box instead of throwing. Root raises a change notification, so
 * views bound to it refresh when Load or New replaces it.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using Caliburn.Micro;

namespace WelnoTra.ProxyPlayground.Settings
{
    public class DataManager : PropertyChangedBase
    {
        private const string SettingsFilename = "Data.xml";
        /// <summary>
        /// Set only in the constructor, so it is fixed for the lifetime of the instance.
        /// </summary>
        public readonly string SettingsFullname;

        private static DataManager _current;

        public static DataManager Current
        {
            get
            {
                // The first read of Current builds the instance. Because the constructor calls
                // Load, that first read touches the disk and can open a message box.
                if (_current == null)
                {
                    _current = new DataManager();
                }
                return _current;
            }
        }

        private DataRoot _root;
        public DataRoot Root
        {
            get { return _root; }
            set
            {
                // DataRoot does not override Equals, so this skips the notification only when the
                // same instance is assigned again.
                if (Equals(value, _root)) return;
                _root = value;
                NotifyOfPropertyChange("Root");
            }
        }

        private DataManager()
        {
            // The file is Data.xml in the "Quaviro\WelnoTra Manager" folder under the roaming
            // application data folder.
            SettingsFullname = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                            "Quaviro",
                                            "WelnoTra Manager",
                                            SettingsFilename);
            // After this, Root has been set, either from the file or by New.
            Load();
        }

        public void New()
        {
            Root = new DataRoot();
            // A fresh configuration is never empty: it starts with one enabled localhost entry.
            Root.ProxyServers.Add(new ProxyServer { Omschrijving = "localhost", Url = "http://localhost/" });
        }

        public void Load()
        {
            try
            {
                // Cleared first so that a missing file and a file that deserializes to null both
                // fall through to New.
                Root = null;
                if (File.Exists(SettingsFullname))
                {
                    Root = DeSerializeObject<DataRoot>(SettingsFullname);
                }
                if (Root == null)
                {
                    New();
                }
            }
            catch (Exception e)
            {
                // On a parse failure the file is opened in Notepad and the error is shown, and
                // defaults are used in memory. The file on disk stays as it is until the next
                // Save.
                Process.Start("notepad.exe", SettingsFullname);
                MessageBox.Show(e.Message, "Error while reading configuration file " + SettingsFullname, MessageBoxButton.OK, MessageBoxImage.Warning);
                New();
            }
        }

        public void Save()
        {
            try
            {
                var fi = new FileInfo(SettingsFullname);
                // Creates the folder the first time settings are saved on a new machine.
                if (fi.Directory != null && !fi.Directory.Exists)
                {
                    fi.Directory.Create();
                }

                // Replaces the list with a new instance, sorted by Groep and then Omschrijving,
                // before writing. Code that still holds the old collection keeps the unsorted one.
                Root.ProxyServers = new ObservableCollection<ProxyServer>(from c in Root.ProxyServers
                                                                           orderby c.Groep, c.Omschrijving
                                                                           select c);

                SerializeObject(Root, SettingsFullname);
            }
            catch (Exception e)
            {
                // The error is only shown. The sorted list above has already replaced the old one,
                // even when writing fails.
                MessageBox.Show(e.Message, string.Format("Save of {0} failed", SettingsFilename));
            }
        }

        public void SerializeObject<T>(T serializableObject, string fileName)
        {
            // A null object writes nothing and leaves any existing file unchanged.
            if (serializableObject == null) { return; }

            try
            {
                // Serializing into memory first means the file is opened for writing only after
                // serialization has succeeded.
                var doc = new XmlDocument();
                var serializer = new XmlSerializer(serializableObject.GetType());
                using (var stream = new MemoryStream())
                {
                    serializer.Serialize(stream, serializableObject);
                    stream.Position = 0;
                    doc.Load(stream);
                    doc.Save(fileName);
                    stream.Close();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public T DeSerializeObject<T>(string fileName)
        {
            // A null or empty path returns default(T), which for DataRoot is null, so Load then
            // falls back to New.
            if (string.IsNullOrEmpty(fileName)) { return default; }

            var objectOut = default(T);

            try
            {
                // External resolution and DTDs are turned off, both in this first parse and in the
                // reader below.
                var xmlDocument = new XmlDocument { XmlResolver = null };
                xmlDocument.Load(fileName);
                var xmlString = xmlDocument.OuterXml;

                using var read = new StringReader(xmlString);
                var serializer = new XmlSerializer(typeof(T));
                using (XmlReader reader = new XmlTextReader(read) { DtdProcessing = DtdProcessing.Prohibit })
                {
                    objectOut = (T)serializer.Deserialize(reader);
                    reader.Close();
                }

                read.Close();
            }
            catch (Exception)
            {
                throw;
            }

            return objectOut;
        }
    }
}
