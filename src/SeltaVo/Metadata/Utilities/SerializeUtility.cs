/*
 * Converts objects and strings to and from compact text forms. MetaSerialize and MetaSerializeJson
 * turn an object into XML or JSON, gzip it and Base64-encode the bytes; MetaDeserialize and
 * MetaDeserializeJson undo those steps. CompassedDataAndToBase64String and
 * DecompressBase64StringThatHasCompressedData do the same for a plain string.
 * ToBase64String/FromBase64String and DataContractSerialize/DataContractDeserialize use
 * DataContractSerializer without compression. Decoding must use the partner of the encoder, since
 * the XML, JSON and data-contract payloads differ. SingleStringToArrayConverter lets a JSON value
 * be either one string or an array.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using SeltaVo.Metadata;
using SeltaVo.Metadata.Utilities;

namespace SeltaVo.Metadata.Utilities
{
    public static class SerializeUtility
    {
        /// <summary>
        /// Serializes into an inner stream first, rewinds it, then copies it through the
        /// GZipStream. Any exception, including one from the serializer, is swallowed, and null is
        /// returned.
        /// </summary>
        public static string MetaSerialize<T>(T MetaObj)
        {
            string base64String = null;

            byte[] bytes = null;
            try
            {
                var serializer = new XmlSerializer(typeof(T));

                using (MemoryStream readFrom = new MemoryStream())
                {

                    using (GZipStream writeOn = new GZipStream(readFrom, CompressionMode.Compress))
                    {
                        using (MemoryStream readFromXML = new MemoryStream())
                        {

                            serializer.Serialize(readFromXML, MetaObj);
                            readFromXML.Position = 0;
                            readFromXML.CopyTo(writeOn);
                        }
                    }
                    // ToArray must come after the GZipStream is disposed, because disposal writes
                    // the last compressed block and the gzip footer; MemoryStream.ToArray still
                    // works after the gzip stream has closed it.
                    bytes = readFrom.ToArray();
                }

                // Base64 yields 4 characters per started group of 3 bytes, padding included, so
                // the array is filled exactly. Example: 10 bytes make ceil(10/3) = 4 groups, which
                // is 16 characters.
                var base64char = new char[(int)(Math.Ceiling(bytes.Length / 3.0) * 4)];
                Convert.ToBase64CharArray(bytes, 0, bytes.Length, base64char, 0);
                base64String = new string(base64char);
            }
            catch
            {
            }
            return base64String;
        }

        /// <summary>
        /// Same gzip and Base64 steps as MetaSerialize, but the payload is Newtonsoft JSON text
        /// encoded as UTF-8; returns null if anything throws.
        /// </summary>
        public static string MetaSerializeJson<T>(T MetaObj)
        {
            string base64String = null;

            byte[] bytes = null;
            try
            {
                var obj = JsonConvert.SerializeObject(MetaObj);

                using (MemoryStream readFrom = new MemoryStream())
                {

                    using (GZipStream writeOn = new GZipStream(readFrom, CompressionMode.Compress))
                    {
                        using (MemoryStream readFromXML = new MemoryStream(Encoding.UTF8.GetBytes(obj)))
                        {
                            readFromXML.Position = 0;

                            readFromXML.CopyTo(writeOn);
                        }
                    }
                    bytes = readFrom.ToArray();
                }

                var base64char = new char[(int)(Math.Ceiling(bytes.Length / 3.0) * 4)];
                Convert.ToBase64CharArray(bytes, 0, bytes.Length, base64char, 0);
                base64String = new string(base64char);
            }
            catch
            {
            }
            return base64String;
        }

        public static T MetaDeserialize<T>(string input)
        {
            // Decoding happens before the try. So null or malformed Base64 throws to the caller,
            // whereas a bad gzip stream or XML that does not match T returns default(T).
            byte[] bytes = Convert.FromBase64String(input);

            try
            {
                using (var readFrom = new MemoryStream(bytes))
                {
                    using (var readFromGZip = new GZipStream(readFrom, CompressionMode.Decompress))
                    {
                        using (var saveTo = new MemoryStream())
                        {
                            readFromGZip.CopyTo(saveTo);
                            saveTo.Position = 0;
                            var serializer = new XmlSerializer(typeof(T));
                            return (T)serializer.Deserialize(saveTo);
                        }
                    }
                }
            }
            catch
            {
            }

            return default(T);
        }

        public static T MetaDeserializeJson<T>(string input)
        {
            // Same split as MetaDeserialize: Base64 errors throw, while decompression or JSON
            // errors give default(T), which is null for reference types.
            byte[] bytes = Convert.FromBase64String(input);

            try
            {
                using (var readFrom = new MemoryStream(bytes))
                {
                    using (var readFromGZip = new GZipStream(readFrom, CompressionMode.Decompress))
                    {
                        using (var saveTo = new MemoryStream())
                        {
                            readFromGZip.CopyTo(saveTo);
                            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(saveTo.ToArray()));
                        }
                    }
                }
            }
            catch
            {
            }

            return default(T);
        }

        /// <summary>
        /// Writes T with DataContractSerializer, copies the whole buffer into an array and
        /// Base64-encodes it without compression; FromBase64String is the reverse. Exceptions are
        /// not caught here.
        /// </summary>
        public static string ToBase64String<T>(T objectSync)
        {
            var dataContractSerializer = new DataContractSerializer(typeof(T));

            using (var buffer = new MemoryStream())
            {
                dataContractSerializer.WriteObject(buffer, objectSync);

                var length = (int)buffer.Length;

                var bytes = new byte[length];

                buffer.Position = 0;

                buffer.Read(bytes, 0, length);

                var charLength = (int)(Math.Ceiling(bytes.Length / 3.0) * 4);

                var base64char = new char[charLength];

                Convert.ToBase64CharArray(bytes, 0, bytes.Length, base64char, 0);

                return new string(base64char);
            }
        }

        /// <summary>
        /// Expects Base64 of DataContractSerializer output for T; a type mismatch or bad input
        /// throws.
        /// </summary>
        public static T FromBase64String<T>(string data)
        {
            using (var buffer = new MemoryStream(Convert.FromBase64String(data)))
            {
                buffer.Position = 0;
                return (T)new DataContractSerializer(typeof(T)).ReadObject(buffer);
            }
        }

        /// <summary>
        /// Serializes using the runtime type of obj, rewinds, and reads the bytes back as text
        /// through the StreamReader, returning the XML itself rather than Base64. A null obj throws
        /// at obj.GetType().
        /// </summary>
        public static string DataContractSerialize(object obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    new DataContractSerializer(obj.GetType()).WriteObject(stream, obj);
                    stream.Position = 0;
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Reverse of DataContractSerialize: the XML text is written as UTF-8 into a stream,
        /// rewound and read as toType; the caller has to cast the returned object.
        /// </summary>
        public static object DataContractDeserialize(string xml, Type toType)
        {
            using (Stream stream = new MemoryStream())
            {
                byte[] data = System.Text.Encoding.UTF8.GetBytes(xml);
                stream.Write(data, 0, data.Length);
                stream.Position = 0;
                DataContractSerializer deserializer = new DataContractSerializer(toType);
                return deserializer.ReadObject(stream);
            }
        }

        /// <summary>
        /// Compresses the input and returns it as a base 64 string
        /// </summary>
        /// <returns>The compressed data as a base 64 string</returns>
        public static string CompassedDataAndToBase64String(string input)
        {
            // A null input fails in Encoding.GetBytes and, like any other error here, gives
            // string.Empty rather than null.
            try
            {
                byte[] bytes = null;

                using (MemoryStream readFrom = new MemoryStream())
                {
                    using (GZipStream writeOn = new GZipStream(readFrom, CompressionMode.Compress))
                    {
                        using (MemoryStream readFromXML = new MemoryStream(Encoding.UTF8.GetBytes(input)))
                        {
                            readFromXML.Position = 0;
                            readFromXML.CopyTo(writeOn);
                        }
                    }
                    bytes = readFrom.ToArray();
                }

                var base64char = new char[(int)(Math.Ceiling(bytes.Length / 3.0) * 4)];
                Convert.ToBase64CharArray(bytes, 0, bytes.Length, base64char, 0);
                return new string(base64char);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Takes a base 64 string that has been compressed and decompresses it
        /// </summary>
        /// <returns>The decompressed data as a string</returns>
        public static string DecompressBase64StringThatHasCompressedData(this string base64String)
        {
            if (string.IsNullOrEmpty(base64String))
            {
                return string.Empty;
            }

            // Null or empty input has already returned string.Empty. Non-Base64 text still throws
            // here, outside the try, while a broken gzip payload returns string.Empty. Besides its
            // own partner's output, this also recovers the JSON text written by MetaSerializeJson.
            byte[] bytes = Convert.FromBase64String(base64String);

            try
            {
                using (var readFrom = new MemoryStream(bytes))
                {
                    using (var readFromGZip = new GZipStream(readFrom, CompressionMode.Decompress))
                    {
                        using (var saveTo = new MemoryStream())
                        {
                            readFromGZip.CopyTo(saveTo);
                            saveTo.Position = 0;
                            return Encoding.UTF8.GetString(saveTo.ToArray());
                        }
                    }
                }
            }
            catch
            {
                return string.Empty;
            }
        }
    }

    public class SingleStringToArrayConverter : JsonConverter
    {
        /// <summary>
        /// Writing is passed straight to the serializer, so a single string that was read into an
        /// array is written back as an array.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }

        /// <summary>
        /// Accepts either one JSON string or an array. "red" becomes the one-element string[] {
        /// "red" }, an array is deserialized as objectType, and any other token, such as null or a
        /// number, yields null.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.String)
            {
                var single = (string)serializer.Deserialize(reader, typeof(string));
                return new string[] { single };
            }

            if (reader.TokenType == JsonToken.StartArray)
            {
                return serializer.Deserialize(reader, objectType);
            }

            return null;
        }

        /// <summary>
        /// Returns true for every type, so the converter takes on whatever property or type it is
        /// attached to.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return true;
        }
    }
}
