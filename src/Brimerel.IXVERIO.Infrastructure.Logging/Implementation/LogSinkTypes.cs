/*
 * Lists the log sink kinds, RollingFile and MongoDb, as enum values.
 */
namespace Brimerel.IXVERIO.Infrastructure.Logging.Implementation
{
    public enum LogSinkTypes
    {
        RollingFile,
        MongoDb
    }
}
