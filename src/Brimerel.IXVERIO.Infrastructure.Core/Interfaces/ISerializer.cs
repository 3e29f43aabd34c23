namespace Brimerel.IXVERIO.Infrastructure.Core.Interfaces
{
    /// <summary>
    /// This interface provides the interface to Serialization in the
    /// NetCore2 environment.
    /// </summary>
    /// <typeparam name="T">The type of object to serialize/deserialize.</typeparam>
    public interface ISerializer<T>
    {
        /// <summary>
        /// Deserialize is meant to turn bytes made by Serialize back into a T of the same type.
        /// </summary>
        T Deserialize(byte[] obj);
        byte[] Serialize(T obj);
    }
}
