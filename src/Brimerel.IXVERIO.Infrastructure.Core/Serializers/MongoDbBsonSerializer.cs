/*
 * Turns values of type T into BSON bytes and back with the MongoDB driver's BsonSerializer. A BSON
 * top-level value must be a document, so strings and value types are stored inside a ValueWrapper
 * document with one Value field. Other types are written directly. Null input to either method, or
 * an empty array to Deserialize, throws ArgumentNullException.
 */
using System;
using System.IO;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;
using Brimerel.IXVERIO.Infrastructure.Core.Interfaces;

namespace Brimerel.IXVERIO.Infrastructure.Core.Serializers
{
    internal class MongoDbBsonSerializer<T> : ISerializer<T>
    {
        private readonly bool isValueType;

        public MongoDbBsonSerializer()
        {
            // Nullable value types such as int? are value types too, so they are also wrapped.
            if (typeof(T) == typeof(string) || (typeof(T).IsValueType))
            {
                isValueType = true;
            }
        }

        public T Deserialize(byte[] obj)
        {
            if (obj == null || obj.Length == 0)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            // Bytes written through the wrapper read back only through the wrapper, so data must
            // be read with a serializer of the same T that wrote it.
            if (isValueType)
            {
                var vw = BsonSerializer.Deserialize<ValueWrapper<T>>(obj);

                return vw.Value;
            }

            return BsonSerializer.Deserialize<T>(obj);
        }

        public byte[] Serialize(T obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            byte[] result;

            if (isValueType)
            {
                var vw = new ValueWrapper<T>(obj);

                using (var ms = new MemoryStream())
                {
                    using (var writer = new BsonBinaryWriter(ms))
                    {
                        BsonSerializer.Serialize(writer, vw);
                    }
                    result = ms.ToArray();
                }
            }
            else
            {
                using (var ms = new MemoryStream())
                {
                    using (var writer = new BsonBinaryWriter(ms))
                    {
                        BsonSerializer.Serialize(writer, obj);
                    }
                    result = ms.ToArray();
                }
            }

            return result;
        }
    }
}
