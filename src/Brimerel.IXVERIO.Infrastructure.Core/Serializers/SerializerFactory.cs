/*
 * Hands out one cached serializer per SerializerTypes value for each T, creating it on first
 * request. Only Bson is built; any other value throws NotImplementedException.
 */
using System;
using Brimerel.IXVERIO.Infrastructure.Core.Interfaces;

namespace Brimerel.IXVERIO.Infrastructure.Core.Serializers
{
    public class SerializerFactory<T>
    {
        /// <summary>
        /// There is one slot per enum name, indexed by the enum's int value, so the values must run
        /// 0, 1, 2 without gaps.
        /// </summary>
        private static ISerializer<T>[] _cachedSerializers = new ISerializer<T>[Enum.GetNames(typeof(SerializerTypes)).Length];

        public static ISerializer<T> GetSerializer(SerializerTypes serializerType = SerializerTypes.Bson)
        {
            if (_cachedSerializers[(int)serializerType] == null)
            {
                switch (serializerType)
                {
                    case SerializerTypes.Bson:
                        _cachedSerializers[(int)serializerType] = new MongoDbBsonSerializer<T>();
                        break;

                    default:
                        throw new NotImplementedException();
                }
            }
            return _cachedSerializers[(int)serializerType];
        }
    }
}
