// Stand-in for the Unity engine: preferences kept in an XML file (path from PLAYERPREFS, default PlayerPrefs.xml).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> s_prefs;

        private static string FilePath
        {
            get { return Environment.GetEnvironmentVariable("PLAYERPREFS") ?? "PlayerPrefs.xml"; }
        }

        private static Dictionary<string, object> Prefs
        {
            get
            {
                if (s_prefs == null)
                {
                    s_prefs = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                    {
                        foreach (XElement e in XDocument.Load(FilePath).Root.Elements())
                        {
                            s_prefs[(string)e.Attribute("key")] = e.Name.LocalName == "int" ? int.Parse(e.Value, CultureInfo.InvariantCulture)
                                : e.Name.LocalName == "float" ? float.Parse(e.Value, CultureInfo.InvariantCulture)
                                : (object)e.Value;
                        }
                    }
                }
                return s_prefs;
            }
        }

        public static bool HasKey(string key)
        {
            return Prefs.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Prefs.Remove(key);
        }

        public static int GetInt(string key)
        {
            object value;
            return Prefs.TryGetValue(key, out value) && value is int ? (int)value : 0;
        }

        public static float GetFloat(string key)
        {
            object value;
            return Prefs.TryGetValue(key, out value) && value is float ? (float)value : 0f;
        }

        public static string GetString(string key)
        {
            object value;
            return Prefs.TryGetValue(key, out value) && value is string ? (string)value : "";
        }

        public static void SetInt(string key, int value)
        {
            Prefs[key] = value;
        }

        public static void SetString(string key, string value)
        {
            Prefs[key] = value;
        }

        /// <summary>
        /// Changes made by the setters and DeleteKey stay in memory until Save is called, while
        /// Unity also writes them when the application quits.
        /// </summary>
        public static void Save()
        {
            XElement root = new XElement("PlayerPrefs", Prefs.Select(p => new XElement(
                p.Value is int ? "int" : p.Value is float ? "float" : "string",
                new XAttribute("key", p.Key),
                Convert.ToString(p.Value, CultureInfo.InvariantCulture))));
            new XDocument(root).Save(FilePath);
        }
    }
}
