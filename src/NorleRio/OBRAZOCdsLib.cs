/*
 * Generic dictionaries that store two or three values per key, each entry wrapped in a small
 * DualValues or TripleValues holder with settable properties. DualValueDictionary can flatten its
 * entries into a delimited string. It can also round-trip through XML by copying each entry into a
 * list of TripleValues, with the key as Value1, because XmlSerializer cannot serialize
 * dictionaries directly. A comparer orders pairs of doubles, and an extension method checks
 * whether one dictionary matches another on a chosen set of keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace NorleRio
{
    public class TripleValueDictionary<Tkey, V1, V2, V3> : Dictionary<Tkey, TripleValues<V1, V2, V3>>
    {
        /// <summary>
        /// Wraps the three values in one TripleValues, so a duplicate key throws just as
        /// Dictionary.Add does.
        /// </summary>
        public void Add(Tkey key, V1 value1, V2 value2, V3 value3)
        {
            base.Add(key, new TripleValues<V1, V2, V3>(value1, value2, value3));
        }
    }
    public class TripleList<Tkey, V1, V2, V3> : TripleValueDictionary<Tkey, V1, V2, V3> { }

    public class DualValueDictionary<Tkey, V1, V2> : Dictionary<Tkey, DualValues<V1, V2>>
    {
        public void Add(Tkey key, V1 value1, V2 value2)
        {
            base.Add(key, new DualValues<V1, V2>(value1, value2));
        }
        public override string ToString()
        {
            string result = string.Empty;
            foreach (Tkey key in this.Keys)
            {
                // Entries 1→(a,b) and 2→(c,d) build "1|a|b^2|c|d^" before trimming; a null key
                // value or stored value would throw here.
                result += key.ToString() + "|" + this[key].Value1.ToString() + "|" + this[key].Value2.ToString() + "^";
            }
            // Trim drops the trailing '^' and would also strip a leading '^' from the first key's
            // text; an empty dictionary yields an empty string.
            return result.Trim(new char[] { '^' });
        }
        public string SerializeObject()
        {
            // Each entry becomes a TripleValues (key, Value1, Value2) in a plain list that
            // XmlSerializer can handle and that DeserializeObject reads back.
            List<TripleValues<Tkey, V1, V2>> xmlList = new List<TripleValues<Tkey, V1, V2>>();
            foreach (Tkey key in this.Keys)
                xmlList.Add(new TripleValues<Tkey, V1, V2>(key, this[key].Value1, this[key].Value2));

            return SerializeObject(xmlList, typeof(List<TripleValues<Tkey, V1, V2>>));
        }
        private string SerializeObject(object obj, Type objType)
        {
            string xmlString = string.Empty;
            StringWriter sw = new StringWriter();
            try
            {
                XmlSerializer ser = new XmlSerializer(objType);
                XmlSerializerNamespaces Namespaces = new XmlSerializerNamespaces();
                // The empty prefix/namespace pair keeps the serializer from writing its default
                // xsi and xsd declarations on the root element.
                Namespaces.Add("", "");
                ser.Serialize(sw, obj, Namespaces);
                xmlString = sw.ToString();
            }
            catch
            {

            }
            finally
            {
                sw.Close();
            }
            // Any serialization failure is swallowed, so callers get an empty string rather than
            // an exception.
            return xmlString;
        }
        /// <summary>
        /// Builds and returns a new DualList and leaves this instance unchanged; unparsable XML
        /// gives an empty list.
        /// </summary>
        public DualList<Tkey, V1, V2> DeserializeObject(string xmlString)
        {
            DualList<Tkey, V1, V2> obj = new DualList<Tkey, V1, V2>();
            List<TripleValues<Tkey, V1, V2>> xmlList = (List<TripleValues<Tkey, V1, V2>>)DeserializeObject(xmlString, typeof(List<TripleValues<Tkey, V1, V2>>));
            if (xmlList == null)
                return obj;
            foreach (TripleValues<Tkey, V1, V2> tv in xmlList)
            {
                // When the XML repeats a key, the first occurrence wins and later ones are skipped
                // instead of throwing.
                if (!obj.ContainsKey(tv.Value1))
                    obj.Add(tv.Value1, tv.Value2, tv.Value3);
            }
            return obj;
        }
        private object DeserializeObject(string xmlString, Type objType)
        {
            object objectInstance = null;
            StringReader sr = new StringReader(xmlString);
            try
            {
                XmlSerializer ser = new XmlSerializer(objType);
                XmlReaderSettings settings = new XmlReaderSettings();
                // With DTDs prohibited, input containing a DTD throws inside the reader, lands in
                // the catch and returns null.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                using (XmlReader reader = XmlReader.Create(sr, settings))
                {
                    objectInstance = ser.Deserialize(reader);
                }
            }
            catch
            {
                objectInstance = null;
            }
            finally
            {
                sr.Close();
            }
            return objectInstance;
        }
    }
    /// <summary>
    /// Orders pairs by Value1 and falls back to Value2 only on a tie: (1,5) against (1,3) compares
    /// 5 with 3 and returns a positive number.
    /// </summary>
    class DualListComparer : IComparer<DualValues<double, double>>
    {
        public int Compare(DualValues<double, double> x, DualValues<double, double> y)
        {
            double result = x.Value1;
            double compare = y.Value1;
            
            if (result == compare)
            {
                result = x.Value2;
                compare = y.Value2;
            }            
            return result.CompareTo(compare);
        }
    }
    public class DualList<Tkey, V1, V2> : DualValueDictionary<Tkey, V1, V2>
    {
    }
    public class DualValues<V1, V2>
    {
        private V1 value1;
        private V2 value2;
        public DualValues(V1 v1, V2 v2)
        {
            this.value1 = v1;
            this.value2 = v2;
        }
        public V1 Value1
        {
            get { return value1; }
            set { value1 = value; }
        }
        public V2 Value2
        {
            get { return value2; }
            set { value2 = value; }
        }
    }
    public class TripleValues<V1, V2, V3>
    {
        private V1 value1;
        private V2 value2;
        private V3 value3;
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances while
        /// deserializing.
        /// </summary>
        public TripleValues() { }
        public TripleValues(V1 v1, V2 v2, V3 v3)
        {
            this.value1 = v1;
            this.value2 = v2;
            this.value3 = v3;
        }
        public V1 Value1
        {
            get { return value1; }
            set { value1 = value; }
        }
        public V2 Value2
        {
            get { return value2; }
            set { value2 = value; }
        }
        public V3 Value3
        {
            get { return value3; }
            set { value3 = value; }
        }
    }
    public static class myExt
    {
        /// <summary>
        /// True when every key in Keys that exists in second also exists in first with an equal
        /// value under the default comparer; keys missing from second are ignored. For example,
        /// first {a:1,b:2} and second {a:1} with Keys [a,b] gives true.
        /// </summary>
        public static bool DictionaryContains<TKey, TValue>(this IDictionary<TKey, TValue> first,
                                                            IDictionary<TKey, TValue> second, List<TKey> Keys)
        {
            if (first == second) return true;
            if ((first == null) || (second == null)) return false;
            // This size check can return false even when all listed keys would match.
            if (first.Count < second.Count) return false;

            TValue firstValue, secondValue;
            var comparer = EqualityComparer<TValue>.Default;
            foreach (TKey key in Keys)
            {
                // try to get values for a key from both dictionaries
                // return false if key not found in 'first'    
                if (second.TryGetValue(key, out secondValue))
                {
                    if (!first.TryGetValue(key, out firstValue)) return false;
                    // return false if values are not equal
                    if (!comparer.Equals(secondValue, firstValue)) return false;
                }
            }
            return true;
        }
    }

}
