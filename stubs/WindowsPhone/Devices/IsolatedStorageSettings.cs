// Stand-in for Silverlight's IsolatedStorageSettings: the app's settings, kept in a file of .NET's isolated store.
using System;
using System.Collections.Generic;
using System.IO;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";

        private static IsolatedStorageSettings applicationSettings;

        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (applicationSettings == null)
                {
                    applicationSettings = new IsolatedStorageSettings();
                    applicationSettings.Load();
                }
                return applicationSettings;
            }
        }

        public object this[string key]
        {
            get { return _values[key]; }
            set { _values[key] = value; }
        }

        public bool Contains(string key)
        {
            return _values.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            _values.Add(key, value);
        }

        // Each value is written as key, type tag (0 int, 1 bool, 2 double, 3 string) and value.
        public void Save()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (BinaryWriter writer = new BinaryWriter(store.CreateFile(FileName)))
            {
                foreach (KeyValuePair<string, object> pair in _values)
                {
                    writer.Write(pair.Key);
                    if (pair.Value is int)
                    {
                        writer.Write((byte)0);
                        writer.Write((int)pair.Value);
                    }
                    else if (pair.Value is bool)
                    {
                        writer.Write((byte)1);
                        writer.Write((bool)pair.Value);
                    }
                    else if (pair.Value is double)
                    {
                        writer.Write((byte)2);
                        writer.Write((double)pair.Value);
                    }
                    else
                    {
                        // Here any value that is not an int, bool or double is cast to string, so
                        // other types throw InvalidCastException. Silverlight's Save instead
                        // serializes any type its data contract serializer accepts.
                        writer.Write((byte)3);
                        writer.Write((string)pair.Value);
                    }
                }
            }
        }

        // Empties the settings and deletes the saved file.
        public void Clear()
        {
            _values.Clear();
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(FileName))
                {
                    store.DeleteFile(FileName);
                }
            }
        }

        private void Load()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName))
                {
                    return;
                }
                using (BinaryReader reader = new BinaryReader(store.OpenFile(FileName, FileMode.Open)))
                {
                    while (reader.BaseStream.Position < reader.BaseStream.Length)
                    {
                        string key = reader.ReadString();
                        switch (reader.ReadByte())
                        {
                            case 0:
                                _values[key] = reader.ReadInt32();
                                break;
                            case 1:
                                _values[key] = reader.ReadBoolean();
                                break;
                            case 2:
                                _values[key] = reader.ReadDouble();
                                break;
                            default:
                                _values[key] = reader.ReadString();
                                break;
                        }
                    }
                }
            }
        }
    }
}
