/*
 * String conversions in both directions: JSON through Newtonsoft.Json and XML through
 * XmlSerializer. ToJson pairs with FromJson, and ToXml with FromXml.
 */
using Newtonsoft.Json;
using System.IO;
using System.Xml.Serialization;

namespace SailPlayPlugin.App.Extensions
{
    public static class ObjectExtensions
    {
        public static string ToJson(this object source, Formatting formatting = Formatting.Indented)
        {
            // Reference loops are skipped instead of raising an error, and null members are still
            // written out as null.
            JsonSerializerSettings jsonSerializeOptions = new()
            {
                Formatting = formatting,
                NullValueHandling = NullValueHandling.Include,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                PreserveReferencesHandling = PreserveReferencesHandling.None,
                ObjectCreationHandling = ObjectCreationHandling.Replace
            };

            if (source is not null)
            {
                return JsonConvert.SerializeObject(source, jsonSerializeOptions);
            }

            // A null source gives an empty string, not the JSON literal null.
            return string.Empty;
        }
        public static T FromJson<T>(this string source)
        {
            // Replace makes deserialization create new collections and objects instead of adding
            // to ones a constructor already filled.
            JsonSerializerSettings jsonDeserializeOptions = new()
            {
                NullValueHandling = NullValueHandling.Include,
                ObjectCreationHandling = ObjectCreationHandling.Replace
            };

            return JsonConvert.DeserializeObject<T>(source, jsonDeserializeOptions);
        }
        public static string ToXml<T>(this T source) where T : class
        {
            // The serializer is built for the compile-time type T on every call.
            XmlSerializer xmlSerializer = new(typeof(T));
            using StringWriter stringWriter = new();
            xmlSerializer.Serialize(stringWriter, source);
            return stringWriter.ToString();
        }
        public static T FromXml<T>(this string source) where T : class
        {
            XmlSerializer xmlSerializer = new(typeof(T));
            using StringReader stringReader = new(source);
            // Deserialize returns object, so the cast to T is needed; an invalid cast here throws.
            return (T)xmlSerializer.Deserialize(stringReader);
        }
    }
}
