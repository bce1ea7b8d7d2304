/*
 * Turns objects into indented XML text with XmlSerializer and back, and parses enum names; the
 * one-argument Serialize forwards to the two-argument form.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace Belletro.IMUSensorAPI.Infrastructure
{
    public static class Extensions
    {
        public static string Serialize<T>(this T obj, bool omitXmlDeclaration)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            System.Xml.XmlWriter xw = System.Xml.XmlWriter.Create(sb, new System.Xml.XmlWriterSettings { OmitXmlDeclaration = omitXmlDeclaration, Indent = true });
            System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(T));
            System.Xml.Serialization.XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops the serializer adding xsi and
            // xsd namespace declarations to the root.
            ns.Add("", "");

            xs.Serialize(xw, obj, ns);

            return sb.ToString();
        }

        public static string Serialize<T>(this T obj)
        {
            return obj.Serialize(false);
        }

        public static T DeSerialize<T>(this string xml) where T : new()
        {
            // Null or empty text yields a new T rather than a parse error, hence the new()
            // constraint.
            if (String.IsNullOrEmpty(xml))
                return new T();

            System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(T));
            using (System.IO.StringReader sr = new System.IO.StringReader(xml))
            {
                return (T)xs.Deserialize(sr);
            }
        }

        public static T ParseEnum<T>(this string value)
        {
            // Matching ignores case; a name that matches no member throws.
            return (T)Enum.Parse(typeof(T), value, true);
        }
    }
}
