// Replacement for the NExtensions library (not available): view models whose values live in a state
// dictionary (the page state or the application settings), and settings kept in isolated storage.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;
using NExtensions.ViewModel;

namespace NExtensions.Phone
{
    public class PhoneViewModel : NotifyingObject
    {
        /// <summary>
        /// Null until a page or the application hands its state over; saving creates it.
        /// </summary>
        public IDictionary<string, object> State { get; set; }

        public T LoadState<T>(string key)
        {
            return LoadState(key, default(T));
        }

        public T LoadState<T>(string key, T defaultValue)
        {
            object value;
            if (State != null && State.TryGetValue(key, out value) && value is T)
                return (T)value;
            return defaultValue;
        }

        public T LoadState<T>(Expression<Func<T>> property)
        {
            return LoadState<T>(NotifyingObjectExtensions.GetMemberName(property.Body));
        }

        public void SaveState<T>(string key, T value)
        {
            if (State == null)
                State = new Dictionary<string, object>();
            State[key] = value;
        }

        public void SaveState<T>(Expression<Func<T>> property, T value)
        {
            SaveState(NotifyingObjectExtensions.GetMemberName(property.Body), value);
        }
    }

    /// <summary>
    /// Settings whose state is written to and read from a file of the application's isolated
    /// storage; each value is kept with its type and its invariant text.
    /// </summary>
    public class ApplicationSettings : PhoneViewModel
    {
        public ApplicationSettings()
        {
            State = new Dictionary<string, object>();
        }

        public static T CreateFromStorage<T>(string key) where T : ApplicationSettings, new()
        {
            var settings = new T();
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!storage.FileExists(key))
                    return settings;
                using (var stream = storage.OpenFile(key, FileMode.Open, FileAccess.Read))
                {
                    foreach (var entry in XDocument.Load(stream).Root.Elements("entry"))
                    {
                        var type = Type.GetType((string)entry.Attribute("type"));
                        if (type != null)
                            settings.State[(string)entry.Attribute("key")] = TypeDescriptor.GetConverter(type).ConvertFromInvariantString(entry.Value);
                    }
                }
            }
            return settings;
        }

        public void SaveToStorage(string key)
        {
            var document = new XDocument(new XElement("settings",
                State.Where(a => a.Value != null).Select(a => new XElement("entry",
                    new XAttribute("key", a.Key),
                    new XAttribute("type", a.Value.GetType().AssemblyQualifiedName),
                    TypeDescriptor.GetConverter(a.Value.GetType()).ConvertToInvariantString(a.Value)))));
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = storage.OpenFile(key, FileMode.Create, FileAccess.Write))
            {
                document.Save(stream);
            }
        }
    }
}
