// Stand-in for the maker's altaTec.Json library: hands on to the framework's DataContractJsonSerializer.
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace altaTec.Json
{
    public static class Serialization
    {
        public static string Serialize<T>(T obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(stream, obj);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static object Deserialize(string json, Type type)
        {
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return new DataContractJsonSerializer(type).ReadObject(stream);
            }
        }
    }
}
