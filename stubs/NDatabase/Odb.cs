// Stand-in for the NDatabase object database (not served by the NuGet registry here): each object
// is an element of an XML file holding its type's name and its public read-write properties.
// Changes reach the file when an open that made them is disposed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NDatabase.Api;

namespace NDatabase
{
    internal class Odb : IOdb
    {
        private readonly string path;
        private readonly XDocument document;
        private readonly List<KeyValuePair<object, XElement>> tracked = new List<KeyValuePair<object, XElement>>();
        private bool changed;

        public Odb(string fileName)
        {
            // The full path, because Mono's path mapping misses File.Exists of a relative path.
            path = Path.GetFullPath(fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            document = File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("odb"));
        }

        public IEnumerable<T> QueryAndExecute<T>() where T : class
        {
            var result = new List<T>();
            foreach (var element in document.Root.Elements("object").Where(e => (string)e.Attribute("type") == typeof(T).FullName))
            {
                var item = (T)Activator.CreateInstance(typeof(T), true);
                foreach (var property in Properties(typeof(T)))
                {
                    var value = element.Elements("property").FirstOrDefault(e => (string)e.Attribute("name") == property.Name);
                    if (value != null)
                        property.SetValue(item, Convert.ChangeType(value.Value, property.PropertyType, CultureInfo.InvariantCulture));
                }
                tracked.Add(new KeyValuePair<object, XElement>(item, element));
                result.Add(item);
            }
            return result;
        }

        public IQueryable<T> AsQueryable<T>() where T : class
        {
            return QueryAndExecute<T>().AsQueryable();
        }

        public void Store<T>(T plainObject) where T : class
        {
            changed = true;
            var element = Find(plainObject);
            if (element == null)
            {
                element = new XElement("object", new XAttribute("type", plainObject.GetType().FullName));
                document.Root.Add(element);
                tracked.Add(new KeyValuePair<object, XElement>(plainObject, element));
            }
            element.RemoveNodes();
            foreach (var property in Properties(plainObject.GetType()))
            {
                var value = property.GetValue(plainObject);
                if (value != null)
                    element.Add(new XElement("property", new XAttribute("name", property.Name), Convert.ToString(value, CultureInfo.InvariantCulture)));
            }
        }

        public void Delete<T>(T plainObject) where T : class
        {
            var element = Find(plainObject);
            if (element == null)
                throw new InvalidOperationException("The object was not read in this open.");
            element.Remove();
            changed = true;
            tracked.RemoveAll(p => p.Value == element);
        }

        public void Dispose()
        {
            if (changed)
                document.Save(path);
        }

        private XElement Find(object plainObject)
        {
            return tracked.Where(p => ReferenceEquals(p.Key, plainObject)).Select(p => p.Value).FirstOrDefault();
        }

        private static IEnumerable<System.Reflection.PropertyInfo> Properties(Type type)
        {
            return type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0);
        }
    }
}
