// Stand-in for Slash.Unity.DataBind's path lookup: walks a dotted path such as "RocketHUD.Level" or
// "Items.0.Name" over C# properties, fields and list indexes, and finds the Property<T> field
// (e.g. "levelProperty" behind "Level") that tells when a step's value changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Slash.Unity.DataBind.Core.Data;

namespace Slash.Unity.DataBind.Core.Utils
{
    public static class ContextPath
    {
        private const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<Type, Dictionary<string, MemberInfo>> members = new Dictionary<Type, Dictionary<string, MemberInfo>>();

        private static readonly Dictionary<Type, Dictionary<string, FieldInfo>> propertyFields = new Dictionary<Type, Dictionary<string, FieldInfo>>();

        public static string[] Split(string path)
        {
            return string.IsNullOrEmpty(path) ? new string[0] : path.Split('.');
        }

        /// <summary>
        /// The value at the end of the path, or null when a step on the way is null or unknown.
        /// </summary>
        public static object Resolve(object root, string path)
        {
            var current = root;
            foreach (var segment in Split(path))
            {
                if (current == null)
                {
                    return null;
                }
                current = GetMember(current, segment);
            }
            return current;
        }

        /// <summary>
        /// One step: a list index, a public C# property, a field, or the value of the backing
        /// Property&lt;T&gt; field. Unknown names give null.
        /// </summary>
        public static object GetMember(object obj, string segment)
        {
            int index;
            var list = obj as IList;
            if (list != null && int.TryParse(segment, NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
            {
                return index >= 0 && index < list.Count ? list[index] : null;
            }

            var member = findMember(obj.GetType(), segment);
            var property = member as PropertyInfo;
            if (property != null)
            {
                return property.GetValue(obj, null);
            }
            var field = member as FieldInfo;
            if (field != null)
            {
                return field.GetValue(obj);
            }

            var backing = GetProperty(obj, segment);
            return backing != null ? backing.GetValue() : null;
        }

        /// <summary>
        /// The public readable C# property of that name (the most derived one; the exact name
        /// first, then in any case), else the public field of that name, else null.
        /// </summary>
        private static MemberInfo findMember(Type type, string segment)
        {
            Dictionary<string, MemberInfo> byName;
            if (!members.TryGetValue(type, out byName))
            {
                byName = new Dictionary<string, MemberInfo>();
                members[type] = byName;
            }

            MemberInfo result;
            if (byName.TryGetValue(segment, out result))
            {
                return result;
            }

            foreach (var flags in new[] { BindingFlags.Default, BindingFlags.IgnoreCase })
            {
                for (var t = type; t != null && result == null; t = t.BaseType)
                {
                    var property = t.GetProperty(segment, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly | flags);
                    if (property != null && property.CanRead && property.GetIndexParameters().Length == 0)
                    {
                        result = property;
                    }
                }
            }
            if (result == null)
            {
                result = type.GetField(segment, BindingFlags.Instance | BindingFlags.Public);
            }

            byName[segment] = result;
            return result;
        }

        /// <summary>
        /// The Property field named "&lt;segment&gt;Property" (first letter in either case) on the object
        /// or its base classes, or null when there is none.
        /// </summary>
        public static Property GetProperty(object obj, string segment)
        {
            var field = findPropertyField(obj.GetType(), segment);
            return field != null ? field.GetValue(obj) as Property : null;
        }

        private static FieldInfo findPropertyField(Type type, string segment)
        {
            Dictionary<string, FieldInfo> byName;
            if (!propertyFields.TryGetValue(type, out byName))
            {
                byName = new Dictionary<string, FieldInfo>();
                propertyFields[type] = byName;
            }

            FieldInfo result;
            if (byName.TryGetValue(segment, out result))
            {
                return result;
            }

            if (segment.Length > 0)
            {
                var lower = char.ToLowerInvariant(segment[0]) + segment.Substring(1) + "Property";
                var upper = char.ToUpperInvariant(segment[0]) + segment.Substring(1) + "Property";
                for (var t = type; t != null && result == null; t = t.BaseType)
                {
                    foreach (var name in new[] { lower, upper })
                    {
                        var field = t.GetField(name, InstanceMembers);
                        if (field != null && typeof(Property).IsAssignableFrom(field.FieldType))
                        {
                            result = field;
                            break;
                        }
                    }
                }
            }

            byName[segment] = result;
            return result;
        }
    }
}
