/*
 * Converts objects of type T to and from JSON with Newtonsoft.Json, either as strings or as files
 * that may be GZip-compressed. File writes open with FileMode.Create, so an existing file is
 * replaced, and go through SerializeToStream. File reads go through DeserializeStream. Failures
 * inside each public method's try are rethrown as a plain Exception naming the method or type,
 * with the original kept as the inner exception. Blank paths and null objects throw
 * ArgumentNullException before any file is opened.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using Brimerel.IXVERIO.Infrastructure.Core.Properties;

namespace Brimerel.IXVERIO.Infrastructure.Core.Helpers
{
    /// <summary>
    /// Save and load .NET objects as/from a json file
    /// </summary>
    /// <typeparam name="T">The type of .NET object to save or load</typeparam>
    public class PersistToJsonHelper<T>
    {
        public static T DeserializeFromString(string obj)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(obj);
            }
            catch(Exception e)
            {
                // MethodBase.GetCurrentMethod().Name evaluated here gives this method's own name,
                // "DeserializeFromString".
                throw new Exception($"{MethodBase.GetCurrentMethod().Name} - Failed to de-serialize {typeof(T).FullName} object. Reason: {e.Message}.", e);
            }
        }

        public static void FormattedJsonSave(string fullPath, T obj)
        {
            if (string.IsNullOrWhiteSpace(fullPath))
            {
                throw new ArgumentNullException(nameof(fullPath), Resources.NullParameter);
            }

            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj), Resources.NullParameter);
            }

            try
            {
                using (FileStream stream = new FileStream(fullPath, FileMode.Create, FileAccess.ReadWrite))
                {
                    // Passing true selects indented output; this is the only caller that does.
                    SerializeToStream(stream, obj, true);
                }
            }
            catch (Exception e)
            {
                throw new Exception($"{MethodBase.GetCurrentMethod().Name} - {e.Message}", e);
            }
        }

        public static T Load(string fullPath, bool isCompressed = false)
        {
            if (string.IsNullOrWhiteSpace(fullPath))
            {
                throw new ArgumentNullException(nameof(fullPath), Resources.NullParameter);
            }

            try
            {
                using (FileStream stream = new FileStream(fullPath, FileMode.Open, FileAccess.Read))
                {
                    if (!isCompressed)
                    {
                        return DeserializeStream(stream);
                    }

                    // Only files written by Save with isCompressed true read back here; a plain
                    // file fails in GZip decoding and is reported through the wrapped exception.
                    using (GZipStream zipStream = new GZipStream(stream, CompressionMode.Decompress))
                    {
                        return DeserializeStream(zipStream);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception($"{MethodBase.GetCurrentMethod().Name} - Failed to Load {typeof(T).FullName} object from {fullPath}, Compressed={isCompressed}. Reason: {e.Message}.", e);
            }
        }

        public static void Save(string fullPath, T obj, bool isCompressed = false)
        {
            if (string.IsNullOrWhiteSpace(fullPath))
            {
                throw new ArgumentNullException(nameof(fullPath), Resources.NullParameter);
            }

            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj), Resources.NullParameter);
            }

            try
            {
                using (FileStream stream = new FileStream(fullPath, FileMode.Create, FileAccess.ReadWrite))
                {
                    if (!isCompressed)
                    {
                        SerializeToStream(stream, obj);
                    }
                    else
                    {
                        // SerializeToStream's StreamWriter disposes the stream it writes to, which
                        // here closes the GZip stream and writes its final block while the file is
                        // still open.
                        using (GZipStream zipStream = new GZipStream(stream, CompressionMode.Compress))
                        {
                            SerializeToStream(zipStream, obj);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception($"{MethodBase.GetCurrentMethod().Name} - Failed to Save {typeof(T).FullName} object to {fullPath}, Compressed={isCompressed}. Reason: {e.Message}.", e);
            }
        }

        public static string SerializeToString(T obj)
        {
            try
            {
                // A null obj is not rejected here and serializes to the text null.
                return JsonConvert.SerializeObject(obj);
            }
            catch (Exception e)
            {
                throw new Exception($"{MethodBase.GetCurrentMethod().Name} - Failed to serialize {typeof(T).FullName} object. Reason: {e.Message}.", e);
            }
        }

        /// <summary>
        /// Disposing the StreamReader also closes the stream passed in, so it cannot be read
        /// further after this returns.
        /// </summary>
        static T DeserializeStream(Stream stream)
        {
            var serializer = new JsonSerializer();

            using (var sr = new StreamReader(stream))
            using (var json = new JsonTextReader(sr))
            {
                return serializer.Deserialize<T>(json);
            }
        }

        private static void SerializeToStream(Stream stream, T obj, bool isFormatted = false)
        {
            using (var sw = new StreamWriter(stream))
            using (var json = new JsonTextWriter(sw))
            {
                // Save always writes compact JSON on one line; only the isFormatted flag switches
                // to indented output.
                json.Formatting = isFormatted ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None;

                var serializer = new JsonSerializer();

                serializer.Serialize(json, obj);
            }
        }
    }
}
