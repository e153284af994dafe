// Stand-in helper: the in-memory metadata repository that stands for the product's metadata
// database (entities, attributes, facts, forms, themes, live-process objects...). Any stand-in may
// put objects here; IMetadataManager (Prirenor.Metadata.Interfaces) and the forms metadata manager
// read them back by id, by parent id, by type or by tag. Each object is kept with an id and an
// optional parent id: taken from its Id / ParentId (or ProcessId) properties unless given.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Stubs
{
    public static partial class MetadataStore
    {
        private class Entry
        {
            public Guid Id;
            public Guid? Parent;
            public object Item;
        }

        private static readonly object _lock = new object();
        private static readonly List<Entry> _entries = new List<Entry>();
        private static bool _seeded;
        private static readonly List<Action> _seeders = new List<Action>();

        /// <summary>Adds a seeding step, run once before the first read or write.</summary>
        public static void AddSeeder(Action seeder)
        {
            lock (_lock)
            {
                if (_seeded)
                {
                    seeder();
                }
                else
                {
                    _seeders.Add(seeder);
                }
            }
        }

        private static void EnsureSeeded()
        {
            if (_seeded) return;
            lock (_lock)
            {
                if (_seeded) return;
                _seeded = true;
                SeedDefaults();
                foreach (var seeder in _seeders) seeder();
                _seeders.Clear();
            }
        }

        /// <summary>
        /// Runs every static, parameterless method named SeedMetadataStore that a stand-in type
        /// declares: each puts its part of the seed data (stubs/seed.json) in the repository.
        /// </summary>
        private static void SeedDefaults()
        {
            Type[] types;
            try { types = typeof(MetadataStore).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (var type in types.OrderBy(t => t.FullName, StringComparer.Ordinal))
            {
                var method = type.GetMethod("SeedMetadataStore", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
                    null, Type.EmptyTypes, null);
                method?.Invoke(null, null);
            }
        }

        public static Guid? ReadGuid(object item, string property)
        {
            var info = item.GetType().GetProperty(property, BindingFlags.Public | BindingFlags.Instance);
            if (info == null) return null;
            var value = info.GetValue(item);
            if (value is Guid g) return g;
            if (value is string s && Guid.TryParse(s, out var parsed)) return parsed;
            return null;
        }

        /// <summary>Adds or replaces an object (same id replaces). Returns its id.</summary>
        public static Guid Put(object item, Guid? id = null, Guid? parent = null)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            EnsureSeeded();
            var key = id ?? ReadGuid(item, "Id");
            var owner = parent ?? ReadGuid(item, "ParentId") ?? ReadGuid(item, "ProcessId");
            lock (_lock)
            {
                Entry existing = key.HasValue
                    ? _entries.FirstOrDefault(e => e.Id == key.Value && e.Item.GetType() == item.GetType())
                    : _entries.FirstOrDefault(e => ReferenceEquals(e.Item, item));
                if (existing == null && !key.HasValue && owner.HasValue)
                {
                    // Objects without an id of their own (a data schema) stand once per parent.
                    existing = _entries.FirstOrDefault(e => e.Parent == owner && e.Item.GetType() == item.GetType()
                                                            && ReadGuid(e.Item, "Id") == null);
                }
                if (existing != null)
                {
                    existing.Item = item;
                    existing.Parent = owner ?? existing.Parent;
                    return existing.Id;
                }
                var entry = new Entry { Id = key ?? Guid.NewGuid(), Parent = owner, Item = item };
                _entries.Add(entry);
                return entry.Id;
            }
        }

        public static T Get<T>(Guid id)
        {
            EnsureSeeded();
            lock (_lock)
            {
                return _entries.Where(e => e.Id == id).Select(e => e.Item).OfType<T>().FirstOrDefault();
            }
        }

        public static List<T> Children<T>(Guid parent)
        {
            EnsureSeeded();
            lock (_lock)
            {
                return _entries.Where(e => e.Parent == parent).Select(e => e.Item).OfType<T>().ToList();
            }
        }

        public static List<T> All<T>()
        {
            EnsureSeeded();
            lock (_lock)
            {
                return _entries.Select(e => e.Item).OfType<T>().ToList();
            }
        }

        public static Guid? IdOf(object item)
        {
            EnsureSeeded();
            lock (_lock)
            {
                return _entries.FirstOrDefault(e => ReferenceEquals(e.Item, item))?.Id;
            }
        }

        public static bool Remove(Guid id)
        {
            EnsureSeeded();
            lock (_lock)
            {
                return _entries.RemoveAll(e => e.Id == id) > 0;
            }
        }

        public static int RemoveWhere<T>(Func<T, bool> predicate)
        {
            EnsureSeeded();
            lock (_lock)
            {
                return _entries.RemoveAll(e => e.Item is T t && predicate(t));
            }
        }
    }
}
