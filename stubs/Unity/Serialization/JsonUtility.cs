// Plain stand-in for the Unity engine (not Unity): only the members the game calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>Called by JsonUtility before writing and after reading an object.</summary>
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    /// <summary>
    /// JSON with Unity's rules, on Newtonsoft.Json: public fields and [SerializeField] private fields (not static,
    /// readonly, const or [NonSerialized]; no properties) of serializable types: primitives, strings, enums (as
    /// numbers), [Serializable] classes and structs, arrays and List&lt;T&gt; of those. Null strings (also in string lists and arrays) are written as "",
    /// null lists/arrays as [], null [Serializable] objects as an object of default values. Old names from
    /// [FormerlySerializedAs] are read too. ISerializationCallbackReceiver is called around writing and reading.
    /// Values of the wrong type are skipped when reading; malformed JSON throws ArgumentException.
    /// </summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            FloatParseHandling = FloatParseHandling.Double,
            Error = OnError
        };

        private static void OnError(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs args)
        {
            if (args.ErrorContext.Error is JsonSerializationException
                || (args.ErrorContext.Error is JsonReaderException && args.ErrorContext.Error.Message.StartsWith("Could not convert", StringComparison.Ordinal)))
            {
                args.ErrorContext.Handled = true;
            }
        }

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            Type t = obj.GetType();
            if (t.IsPrimitive || obj is string || t.IsEnum) return "{}";
            JsonSerializer s = JsonSerializer.Create(settings);
            s.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
            using (System.IO.StringWriter sw = new System.IO.StringWriter(System.Globalization.CultureInfo.InvariantCulture))
            using (JsonTextWriter w = new JsonTextWriter(sw))
            {
                w.Indentation = 4;
                s.Serialize(w, obj);
                return sw.ToString();
            }
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            string trimmed = json.TrimStart();
            if (trimmed[0] != '{') throw new ArgumentException("JSON must represent an object type.");
            try
            {
                // Unity throws ArgumentException here when the type derives from MonoBehaviour or
                // ScriptableObject, because those need FromJsonOverwrite. This stub has no such
                // check and hands every type to Newtonsoft.Json to build.
                return JsonConvert.DeserializeObject(json, type, settings);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        /// <summary>Which fields Unity serializes, and the defaults it writes for nulls.</summary>
        private sealed class UnityContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                List<MemberInfo> list = new List<MemberInfo>();
                List<Type> chain = new List<Type>();
                for (Type t = objectType; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                {
                    chain.Insert(0, t);
                }
                foreach (Type t in chain)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (IsSerializedField(f)) list.Add(f);
                    }
                }
                return list;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                FieldInfo f = (FieldInfo)member;
                p.PropertyName = f.Name;
                p.Readable = true;
                p.Writable = true;
                p.Ignored = false;
                p.ValueProvider = new UnityValueProvider(f);
                return p;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                IList<JsonProperty> props = base.CreateProperties(type, MemberSerialization.Fields);
                List<JsonProperty> extra = new List<JsonProperty>();
                foreach (JsonProperty p in props)
                {
                    FieldInfo f = type.GetField(p.UnderlyingName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (f == null) continue;
                    foreach (Serialization.FormerlySerializedAsAttribute a in f.GetCustomAttributes<Serialization.FormerlySerializedAsAttribute>())
                    {
                        JsonProperty old = base.CreateProperty(f, MemberSerialization.Fields);
                        old.PropertyName = a.oldName;
                        old.Readable = false;
                        old.Writable = true;
                        old.Ignored = false;
                        old.ValueProvider = new UnityValueProvider(f);
                        extra.Add(old);
                    }
                }
                foreach (JsonProperty p in extra)
                {
                    props.Add(p);
                }
                return props;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract c = base.CreateObjectContract(objectType);
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    c.OnSerializingCallbacks.Add((o, ctx) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    c.OnDeserializedCallbacks.Add((o, ctx) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return c;
            }
        }

        private static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral) return false;
#pragma warning disable SYSLIB0050
            if ((f.Attributes & FieldAttributes.NotSerialized) != 0) return false;
#pragma warning restore SYSLIB0050
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            return IsSerializableType(f.FieldType, true);
        }

        private static bool IsSerializableType(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || t == typeof(decimal)) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return allowCollection && IsSerializableType(t.GetGenericArguments()[0], false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>)) return false;
            if (t.IsInterface || t.IsAbstract) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        /// <summary>Reads and writes a field; writing replaces nulls by Unity's defaults.</summary>
        private sealed class UnityValueProvider : IValueProvider
        {
            private readonly FieldInfo field;

            public UnityValueProvider(FieldInfo field)
            {
                this.field = field;
            }

            public object GetValue(object target)
            {
                object v = field.GetValue(target);
                if (v == null) return DefaultFor(field.FieldType);
                string[] arr = v as string[];
                if (arr != null && Array.IndexOf(arr, null) >= 0) return Array.ConvertAll(arr, e => e ?? "");
                List<string> list = v as List<string>;
                if (list != null && list.Contains(null)) return list.ConvertAll(e => e ?? "");
                return v;
            }

            public void SetValue(object target, object value)
            {
                field.SetValue(target, value);
            }
        }

        private static object DefaultFor(Type t)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            }
        }
    }
}
