// Stand-in for the YAXLib 2.x XML serializer, which no registry serves: only the members the project's files use.
// It serializes by reflection: the class name is the root element, public properties are child elements (or
// attributes of the class element where marked YAXAttributeForClass), nested classes, lists and dictionaries
// nest as elements. Values are written in the invariant culture. A null value is an empty element (`<X />`),
// a null list or dictionary is left out. On reading, a missing element or attribute follows its
// YAXErrorIfMissed (Error when none is given) and the policy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml;
using System.Xml.Linq;

namespace YAXLib
{
    public enum YAXExceptionTypes { Ignore, Warning, Error }

    public enum YAXExceptionHandlingPolicies { ThrowWarningsAndErrors, ThrowErrorsOnly }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class YAXErrorIfMissedAttribute : Attribute
    {
        public YAXErrorIfMissedAttribute(YAXExceptionTypes errorType) { ErrorType = errorType; }
        public YAXExceptionTypes ErrorType { get; }
        public object DefaultValue { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class YAXAttributeForClassAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class YAXDontSerializeAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class YAXFormatAttribute : Attribute
    {
        public YAXFormatAttribute(string format) { Format = format; }
        public string Format { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class YAXDictionaryAttribute : Attribute
    {
        public string EachPairName { get; set; }
        public string KeyName { get; set; }
        public string ValueName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class)]
    public class YAXCustomSerializerAttribute : Attribute
    {
        public YAXCustomSerializerAttribute(Type customSerializerType) { CustomSerializerType = customSerializerType; }
        public Type CustomSerializerType { get; }
    }

    public interface ICustomSerializer<T>
    {
        void SerializeToAttribute(T objectToSerialize, XAttribute attrToFill);
        void SerializeToElement(T objectToSerialize, XElement elemToFill);
        string SerializeToValue(T objectToSerialize);
        T DeserializeFromAttribute(XAttribute attribute);
        T DeserializeFromElement(XElement element);
        T DeserializeFromValue(string value);
    }

    public class YAXException : Exception
    {
        public YAXException(string message, Exception inner = null) : base(message, inner) { }
    }

    public class YAXElementMissingException : YAXException
    {
        public YAXElementMissingException(string elementName) : base("No element with the name '" + elementName + "' is found")
        {
            ElementName = elementName;
        }
        public string ElementName { get; }
    }

    public class YAXAttributeMissingException : YAXException
    {
        public YAXAttributeMissingException(string attributeName) : base("No attribute with the name '" + attributeName + "' is found")
        {
            AttributeName = attributeName;
        }
        public string AttributeName { get; }
    }

    public class YAXBadlyFormedXML : YAXException
    {
        public YAXBadlyFormedXML(Exception inner) : base("The input xml file is not properly formatted: " + inner.Message, inner) { }
    }

    public class YAXSerializer
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private readonly Type type;
        private readonly YAXExceptionHandlingPolicies policy;

        public YAXSerializer(Type type) : this(type, YAXExceptionHandlingPolicies.ThrowErrorsOnly) { }

        public YAXSerializer(Type type, YAXExceptionHandlingPolicies exceptionPolicies)
        {
            this.type = type;
            policy = exceptionPolicies;
        }

        public string Serialize(object obj)
        {
            return WriteObject(new XElement(type.Name), obj, type).ToString();
        }

        public object Deserialize(string input)
        {
            XElement root;
            try { root = XElement.Parse(input); }
            catch (XmlException ex) { throw new YAXBadlyFormedXML(ex); }
            return ReadObject(root, type);
        }

        private static IEnumerable<PropertyInfo> Members(Type t) =>
            t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
             .Where(p => p.GetIndexParameters().Length == 0 && !p.IsDefined(typeof(YAXDontSerializeAttribute), true));

        private static bool IsSimple(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)
            || t == typeof(DateTime) || t == typeof(Guid) || t == typeof(TimeSpan);

        private static Type[] DictionaryTypes(Type t)
        {
            Type i = t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IDictionary<,>) ? t
                : t.GetInterfaces().FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IDictionary<,>));
            return i?.GetGenericArguments();
        }

        private static Type ItemType(Type t) => t.IsArray ? t.GetElementType()
            : t != typeof(string) && t.IsGenericType && typeof(IEnumerable).IsAssignableFrom(t) ? t.GetGenericArguments()[0] : null;

        /// <summary>
        /// Only the property's own YAXCustomSerializer is looked up, and only the element methods
        /// are ever invoked. A serializer placed on a class is therefore not applied, and a
        /// property marked YAXAttributeForClass is written and read as plain text even if it
        /// carries a custom serializer. YAXLib itself also honours class-level serializers and
        /// calls the attribute methods for members stored as attributes.
        /// </summary>
        private static object CallCustom(PropertyInfo p, string method, params object[] args)
        {
            var attr = p?.GetCustomAttribute<YAXCustomSerializerAttribute>(true);
            if (attr == null) return null;
            object serializer = Activator.CreateInstance(attr.CustomSerializerType);
            try { return serializer.GetType().GetMethod(method).Invoke(serializer, args); }
            catch (TargetInvocationException ex) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); throw; }
        }

        private static string ToText(object value, PropertyInfo p)
        {
            string format = p?.GetCustomAttribute<YAXFormatAttribute>(true)?.Format;
            if (value is DateTime dt) return dt.ToString(format ?? "O", Inv);
            if (value is IFormattable f && !(value is Enum)) return f.ToString(format ?? (value is double || value is float ? "R" : null), Inv);
            return value.ToString();
        }

        private static object FromText(string s, Type t)
        {
            try
            {
                if (t == typeof(string)) return s;
                if (t.IsEnum) return Enum.Parse(t, s.Trim());
                if (t == typeof(Guid)) return Guid.Parse(s);
                if (t == typeof(DateTime)) return DateTime.Parse(s, Inv, DateTimeStyles.RoundtripKind);
                if (t == typeof(TimeSpan)) return TimeSpan.Parse(s, Inv);
                return Convert.ChangeType(s.Trim(), t, Inv);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentException || ex is InvalidCastException)
            {
                throw new YAXException("The value '" + s + "' is not a valid " + t.Name, ex);
            }
        }

        private static object ChangeTo(object value, Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            if (t.IsInstanceOfType(value)) return value;
            return t.IsEnum ? Enum.ToObject(t, value) : Convert.ChangeType(value, t, Inv);
        }

        private XElement WriteObject(XElement elem, object obj, Type t)
        {
            foreach (var p in Members(t))
            {
                if (p.GetGetMethod() == null) continue; // write-only: only filled when reading
                object value = p.GetValue(obj);
                if (p.IsDefined(typeof(YAXAttributeForClassAttribute), true))
                {
                    if (value != null) elem.SetAttributeValue(p.Name, ToText(value, p));
                }
                else
                {
                    elem.Add(WriteValue(new XElement(p.Name), value, p.PropertyType, p));
                }
            }
            return elem;
        }

        private XElement WriteValue(XElement e, object value, Type t, PropertyInfo p)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            if (p?.IsDefined(typeof(YAXCustomSerializerAttribute), true) == true)
            {
                CallCustom(p, "SerializeToElement", value, e);
                return e;
            }
            if (value == null) return IsSimple(t) || (DictionaryTypes(t) == null && ItemType(t) == null) ? e : null;
            if (IsSimple(t))
            {
                e.Value = ToText(value, p);
                return e;
            }
            Type[] kv = DictionaryTypes(t);
            Type itemType = ItemType(t);
            if (kv != null)
            {
                var names = p?.GetCustomAttribute<YAXDictionaryAttribute>(true);
                foreach (DictionaryEntry en in (IDictionary)value)
                    e.Add(new XElement(names?.EachPairName ?? "KeyValuePair",
                        WriteValue(new XElement(names?.KeyName ?? "Key"), en.Key, kv[0], null),
                        WriteValue(new XElement(names?.ValueName ?? "Value"), en.Value, kv[1], null)));
            }
            else if (itemType != null)
            {
                foreach (object item in (IEnumerable)value)
                    e.Add(WriteValue(new XElement(itemType.Name), item, itemType, null));
            }
            else
            {
                return WriteObject(e, value, t);
            }
            if (!e.HasElements) e.Value = string.Empty;
            return e;
        }

        private object ReadObject(XElement e, Type t)
        {
            object obj = Activator.CreateInstance(t, true);
            foreach (var p in Members(t))
            {
                if (p.GetSetMethod(true) == null) continue;
                bool asAttribute = p.IsDefined(typeof(YAXAttributeForClassAttribute), true);
                XAttribute attr = asAttribute ? e.Attribute(p.Name) : null;
                XElement child = asAttribute ? null : e.Element(p.Name);
                if (attr == null && child == null)
                {
                    var missed = p.GetCustomAttribute<YAXErrorIfMissedAttribute>(true);
                    var kind = missed?.ErrorType ?? YAXExceptionTypes.Error;
                    if (kind == YAXExceptionTypes.Error || (kind == YAXExceptionTypes.Warning && policy == YAXExceptionHandlingPolicies.ThrowWarningsAndErrors))
                    {
                        if (asAttribute) throw new YAXAttributeMissingException(p.Name);
                        throw new YAXElementMissingException(p.Name);
                    }
                    if (missed?.DefaultValue != null) p.SetValue(obj, ChangeTo(missed.DefaultValue, p.PropertyType));
                    continue;
                }
                Type pt = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                p.SetValue(obj, attr != null ? FromText(attr.Value, pt) : ReadValue(child, p.PropertyType, p));
            }
            return obj;
        }

        private object ReadValue(XElement e, Type t, PropertyInfo p)
        {
            if (p?.IsDefined(typeof(YAXCustomSerializerAttribute), true) == true)
                return CallCustom(p, "DeserializeFromElement", e);
            t = Nullable.GetUnderlyingType(t) ?? t;
            Type[] kv = DictionaryTypes(t);
            Type itemType = ItemType(t);
            if (kv != null)
            {
                var names = p?.GetCustomAttribute<YAXDictionaryAttribute>(true);
                var dict = (IDictionary)Activator.CreateInstance(t.IsInterface ? typeof(Dictionary<,>).MakeGenericType(kv) : t);
                foreach (var pair in e.Elements(names?.EachPairName ?? "KeyValuePair"))
                    dict[ReadValue(Required(pair, names?.KeyName ?? "Key"), kv[0], null)] = ReadValue(Required(pair, names?.ValueName ?? "Value"), kv[1], null);
                return dict;
            }
            if (itemType != null)
            {
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
                foreach (var x in e.Elements()) list.Add(ReadValue(x, itemType, null));
                if (t.IsArray)
                {
                    Array array = Array.CreateInstance(itemType, list.Count);
                    list.CopyTo(array, 0);
                    return array;
                }
                if (t.IsInstanceOfType(list)) return list;
                var other = (IList)Activator.CreateInstance(t);
                foreach (object x in list) other.Add(x);
                return other;
            }
            if (e.IsEmpty && !e.HasAttributes) return null; // written from a null value
            return IsSimple(t) ? FromText(e.Value, t) : ReadObject(e, t);
        }

        private static XElement Required(XElement parent, string name) =>
            parent.Element(name) ?? throw new YAXElementMissingException(name);
    }
}
