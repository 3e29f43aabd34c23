using System;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Xml.Serialization;

namespace Brimerel.IXVERIO.Infrastructure.Core.Helpers
{
    /// <summary>
    /// Save and load .NET objects as/from an xml file
    /// </summary>
    /// <typeparam name="T">The type of .NET object to save or load</typeparam>
    public class PersistToXmlHelper<T>
    {
        /// <summary>
        /// Append a .NET object to an xml file
        /// </summary>
        /// <param name="fullPath">The full path of the xml file to append to</param>
        /// <param name="obj">The .NET object to append</param>
        /// <param name="isCompressed">Should the resulting xml file be compressed</param>
        public static void Append(string fullPath, T obj, bool isCompressed = false)
        {
            // Unlike Save, obj is not checked here.
            if (string.IsNullOrWhiteSpace(fullPath))
            {
                throw new ArgumentNullException("fullPath", "Parameter passed in for full path is empty or null!");
            }

            // The serializer is built outside the try, so a type XmlSerializer cannot handle
            // throws its own exception rather than FieldAccessException.
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            XmlWriterSettings settings = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true, Encoding = new System.Text.UTF8Encoding(false) };
            try
            {
                // Each call appends one root element with no XML declaration or byte order mark,
                // so Load can read the file as a sequence of elements.
                using (FileStream stream = new FileStream(fullPath, FileMode.Append))
                {
                    if (!isCompressed)
                    {
                        using (XmlWriter writer = XmlWriter.Create(stream, settings))
                        {
                            serializer.Serialize(writer, obj);
                        }
                    }
                    else
                    {
                        // Each compressed append adds its own gzip member to the end of the file.
                        using (GZipStream zipStream = new GZipStream(stream, CompressionMode.Compress))
                        using (XmlWriter writer = XmlWriter.Create(zipStream, settings))
                        {
                            serializer.Serialize(writer, obj);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The original exception is not kept as inner; only its message survives.
                throw new FieldAccessException($"PersistToXMLHelper::Append() - Failed to Save {typeof(T).FullName} object to {fullPath}. Reason: {exc.Message}.");
            }
        }

        /// <summary>
        /// Always uncompressed, with indentation and each attribute on its own line.
        /// </summary>
        public static void FormattedXmlSave(string fullPath, T obj)
        {
            if (string.IsNullOrWhiteSpace(fullPath))
            {
                throw new ArgumentNullException("fullPath", "Parameter passed in for full path is empty or null!");
            }

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));

                XmlWriterSettings settings = new XmlWriterSettings { NewLineOnAttributes = true, Indent = true };

                // Overwrites any existing file.
                using (FileStream stream = new FileStream(fullPath, FileMode.Create))
                {
                    using (XmlWriter writer = XmlWriter.Create(stream, settings))
                    {
                        serializer.Serialize(writer, obj);
                    }
                }
            }
            catch (Exception exc)
            {
                throw new FieldAccessException($"PersistToXMLHelper::FormattedXmlSave() - Failed to Save {typeof(T).FullName} object to {fullPath}. Reason: {exc.Message}.");
            }

        }

        /// <summary>
        /// Load a .NET object from an xml file
        /// </summary>
        /// <param name="fullPath">The full path of the xml file to load the .NET object from</param>
        /// <param name="isCompressed">Is the xml file compressed</param>
        /// <returns>Return the .NET object loaded from the specified .NET file</returns>
        public static T Load(string fullPath, bool isCompressed = false)
        {
            if (string.IsNullOrWhiteSpace(fullPath))
            {
                throw new ArgumentNullException("fullPath", "Parameter passed in for full path is empty or null!");
            }

            // Built outside the try, so a type XmlSerializer cannot handle does not become
            // FieldAccessException.
            var serializer = new XmlSerializer(typeof(T));

            try
            {
                using (FileStream stream = new FileStream(fullPath, FileMode.Open, FileAccess.Read))
                {
                    if (!isCompressed)
                    {
                        return Deserialize(serializer, stream);
                    }

                    using (GZipStream zipStream = new GZipStream(stream, CompressionMode.Decompress))
                    {
                        return Deserialize(serializer, zipStream);
                    }
                }
            }
            catch (Exception exc)
            {
                throw new FieldAccessException($"PersistToXMLHelper::Load() - Failed to Load {typeof(T).FullName} object from {fullPath}. Reason: {exc.Message}.");
            }
        }

        /// <summary>
        /// Save a .NET object to an xml file
        /// </summary>
        /// <param name="fullPath">The full path of the xml file to save the .NET object to</param>
        /// <param name="obj">The .NET object</param>
        /// <param name="isCompressed">Should the resulting xml file be compressed</param>
        public static void Save(string fullPath, T obj, bool isCompressed = false)
        {
            if (string.IsNullOrWhiteSpace(fullPath))
            {
                throw new ArgumentNullException("fullPath", "Parameter passed in for full path is empty or null!");
            }

            var serializer = new XmlSerializer(typeof(T));
            try
            {
                // Overwrites any existing file; isCompressed must later be passed the same way to
                // Load.
                using (FileStream stream = new FileStream(fullPath, FileMode.Create))
                {
                    if (!isCompressed)
                    {
                        serializer.Serialize(stream, obj);
                    }
                    else
                    {
                        using (GZipStream zipStream = new GZipStream(stream, CompressionMode.Compress))
                        {
                            serializer.Serialize(zipStream, obj);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                throw new FieldAccessException($"PersistToXMLHelper::Save() - Failed to Save {typeof(T).FullName} object to {fullPath}. Reason: {exc.Message}.");
            }
        }

        /// <summary>
        /// Reads the root elements in turn, so a file built with Append gives the object appended
        /// last; a file that starts with no element fails as before.
        /// </summary>
        private static T Deserialize(XmlSerializer serializer, Stream stream)
        {
            using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment }))
            {
                if (reader.MoveToContent() != XmlNodeType.Element)
                {
                    throw new XmlException("Root element is missing.");
                }

                var obj = default(T);
                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    obj = (T)serializer.Deserialize(reader);
                }

                return obj;
            }
        }
    }
}
