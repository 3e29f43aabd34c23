/*
 * Lists the serializer kinds; Bson, with value zero, is the only member.
 */
namespace Brimerel.IXVERIO.Infrastructure.Core
{
    public enum SerializerTypes
    {
        Bson = 0
    }
}
