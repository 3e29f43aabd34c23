/*
 * A document with a single Value property, used to wrap strings and value types for BSON
 * serialization.
 */
namespace Brimerel.IXVERIO.Infrastructure.Core.Serializers
{
    internal sealed class ValueWrapper<T>
    {
        public ValueWrapper()
        {
            // ctor required by MongoDb.
        }

        public ValueWrapper(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }
}
