using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SignalStudio
{
    /// <summary>
    /// Reflection facts about a model type, built once a type: its public Setting fields.
    /// </summary>
    public class TypeCache
    {
        private static readonly ConcurrentDictionary<Type, TypeCacheItem> items = new ConcurrentDictionary<Type, TypeCacheItem>();

        public static TypeCacheItem GetItem(Type type) => items.GetOrAdd(type, t => new TypeCacheItem(t));
    }

    public class TypeCacheItem
    {
        private readonly Dictionary<string, FieldAccessor> accessors = new Dictionary<string, FieldAccessor>();

        public TypeCacheItem(Type type)
        {
            SettingFields = type.GetFields(BindingFlags.Public | BindingFlags.Instance)
                .Where(f => typeof(Setting).IsAssignableFrom(f.FieldType))
                .OrderBy(f => f.MetadataToken)
                .ToArray();
        }

        /// <summary>
        /// The public fields that hold settings, in declaration order.
        /// </summary>
        public FieldInfo[] SettingFields { get; private set; }

        /// <summary>
        /// The field that holds the setting of the given name: "Frequency" is kept in the field
        /// FrequencySetting. SetValue is null when the type has no such field.
        /// </summary>
        public FieldAccessor GetFieldAccessor(string name)
        {
            lock (accessors)
            {
                FieldAccessor accessor;
                if (!accessors.TryGetValue(name, out accessor))
                {
                    var field = SettingFields.FirstOrDefault(f => f.Name == name + "Setting") ?? SettingFields.FirstOrDefault(f => f.Name == name);
                    accessor = new FieldAccessor(field);
                    accessors.Add(name, accessor);
                }

                return accessor;
            }
        }
    }

    public class FieldAccessor
    {
        public FieldAccessor(FieldInfo field)
        {
            if (field != null && !field.IsInitOnly)
            {
                SetValue = (target, value) => field.SetValue(target, value);
            }
        }

        public Action<object, object> SetValue { get; private set; }
    }
}
