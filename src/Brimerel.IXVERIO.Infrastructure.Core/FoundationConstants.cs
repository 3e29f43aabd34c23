/*
 * Holds fixed names shared across the program: a config file name, a service name, a database name
 * and an install folder path.
 */
namespace Brimerel.IXVERIO.Infrastructure.Core
{
    public class FoundationConstants
    {
        public const string FoundationConfigFileName = "Foundation.config";

        public const string MongoDbServiceName = "MongoDB";

        public const string StressTestDatabaseName = "StressTestResults";

        public const string BrimerelInstallFolder = @"C:\Program Files\Brimerel\Foundation";
    }
}
