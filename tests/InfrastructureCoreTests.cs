/*
 * Tests the core infrastructure helpers one area at a time: config files read through ConfigUtil,
 * AppSettings and the .NET Core appsettings reader, JSON, XML and BSON persistence, generated
 * dummy data and its hashes, a buffer that releases items at a threshold, running external
 * processes, an interval timer, numeric and list utilities, folder helpers, and exceptions that
 * log themselves. Temporary files get unique names under the temp folder so runs do not collide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brimerel.IXVERIO.Infrastructure.Core;
using Brimerel.IXVERIO.Infrastructure.Core.BaseClasses;
using Brimerel.IXVERIO.Infrastructure.Core.Helpers;
using Brimerel.IXVERIO.Infrastructure.Core.Serializers;
using Brimerel.IXVERIO.Infrastructure.Logging.Facade;
using Microsoft.Extensions.Logging;
using Xunit;
using LoggerFactory = Brimerel.IXVERIO.Infrastructure.Logging.Facade.LoggerFactory;
using Utilities = Brimerel.IXVERIO.Infrastructure.Core.Helpers.Utilities;

namespace Brimerel.IXVERIO.Tests
{
    public class InfrastructureCoreTests
    {
        // A mapped config file: appSettings, and a client settings section under the IXVERIO root.
        internal const string IxverioConfig = @"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <configSections>
    <sectionGroup name=""IXVERIO""><sectionGroup name=""Communications"">
      <section name=""PubSub"" type=""System.Configuration.ClientSettingsSection, System.Configuration.ConfigurationManager"" />
    </sectionGroup></sectionGroup>
  </configSections>
  <appSettings><add key=""Retries"" value=""3"" /><add key=""Bad"" value=""many"" /></appSettings>
  <IXVERIO><Communications><PubSub>
    <setting name=""TransportTech"" serializeAs=""String""><value>None</value></setting>
  </PubSub></Communications></IXVERIO>
</configuration>";

        /// <summary>
        /// A plain two-property type used as the object payload in the persistence and serializer
        /// round trips below.
        /// </summary>
        public class Sample
        {
            public string Name { get; set; }

            public int Count { get; set; }
        }

        /// <summary>
        /// Passes a fixed inner exception, so the base can be checked for keeping the cause, and
        /// forwards the level and logger so the base can log as it is constructed.
        /// </summary>
        private class SampleException : DataAcquisitionExceptionBase
        {
            public SampleException(string message, FilterLevels level, ILogger log) : base(new Exception("cause"), message, level, log)
            {
            }
        }

        private static string TempFile() => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        [Fact]
        public void ConfigFilesGiveValuesOrDefaults()
        {
            var file = TempFile() + ".config";
            File.WriteAllText(file, IxverioConfig);
            // The second argument names the root section group, so client settings paths such as
            // Communications/PubSub are looked up beneath IXVERIO.
            var config = new ConfigUtil(file, "IXVERIO");

            Assert.Equal(3, config.GetAppSettingsValue("Retries", 0));
            Assert.Equal(7, config.GetAppSettingsValue("Missing", 7));
            Assert.Equal("None", config.GetClientSettingsValue("Communications/PubSub", "TransportTech", "SignalR"));
            Assert.Equal("SignalR", config.GetClientSettingsValue("Communications/PubSub", "Missing", "SignalR"));
            Assert.Equal("SignalR", config.GetClientSettingsValue("Communications/Missing", "TransportTech", "SignalR"));
            // A value that does not convert to the default's type throws with a message naming the
            // value, instead of returning the default.
            Assert.Contains("cannot convert many", Assert.Throws<Exception>(() => config.GetAppSettingsValue("Bad", 0)).Message);
            Assert.Equal(5, new ConfigUtil(TempFile()).GetAppSettingsValue("Retries", 5));

            Assert.Equal(5, AppSettings.Instance.GetAppSettingsValue("Missing", 5));
            Assert.Throws<Exception>(() => AppSettings.Instance.GetAppSettingsValue<int>("Missing"));

            var folder = Directory.CreateDirectory(TempFile()).FullName;
            // With no appsettings.json in the folder the section is null; once the file exists, a
            // missing section still comes back non-null and its keys read null.
            Assert.Null(NetCoreConfigUtils.GetConfigSection(folder, "Section"));
            File.WriteAllText(Path.Combine(folder, NetCoreConfigUtils.JsonAppSettingsFileName), "{\"Section\":{\"Key\":\"Value\"}}");
            Assert.Equal("Value", NetCoreConfigUtils.GetConfigSection(folder, "Section")["Key"]);
            Assert.Null(NetCoreConfigUtils.GetConfigSection(folder, "Missing")["Key"]);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ObjectsRoundTripThroughJsonAndXmlFiles(bool isCompressed)
        {
            var sample = new Sample { Name = "sample", Count = 2 };
            var file = TempFile();

            PersistToJsonHelper<Sample>.Save(file, sample, isCompressed);
            Assert.Equal(2, PersistToJsonHelper<Sample>.Load(file, isCompressed).Count);
            PersistToXmlHelper<Sample>.Save(file, sample, isCompressed);
            Assert.Equal("sample", PersistToXmlHelper<Sample>.Load(file, isCompressed).Name);
            // After Append, Load gives back the appended object rather than the one first saved.
            PersistToXmlHelper<Sample>.Append(file, new Sample { Name = "appended" }, isCompressed);
            Assert.Equal("appended", PersistToXmlHelper<Sample>.Load(file, isCompressed).Name);
        }

        [Fact]
        public void PersistenceFormatsAppendsAndWrapsErrors()
        {
            var sample = new Sample { Name = "sample", Count = 2 };
            var file = TempFile();

            PersistToJsonHelper<Sample>.FormattedJsonSave(file, sample);
            Assert.Contains("\n", File.ReadAllText(file));
            Assert.Equal("sample", PersistToJsonHelper<Sample>.DeserializeFromString(PersistToJsonHelper<Sample>.SerializeToString(sample)).Name);
            // The file was saved uncompressed, so loading it as compressed fails; the error is
            // wrapped in a plain Exception that keeps the cause as InnerException.
            var error = Assert.Throws<Exception>(() => PersistToJsonHelper<Sample>.Load(file, true));
            Assert.Contains("Failed to Load", error.Message);
            Assert.NotNull(error.InnerException);
            Assert.Throws<Exception>(() => PersistToJsonHelper<Sample>.DeserializeFromString("{"));

            PersistToXmlHelper<Sample>.FormattedXmlSave(file, sample);
            Assert.Equal(2, PersistToXmlHelper<Sample>.Load(file).Count);
            PersistToXmlHelper<Sample>.Append(file, new Sample { Name = "appended" });
            Assert.Equal("appended", PersistToXmlHelper<Sample>.Load(file).Name);
            // An empty XML file throws FieldAccessException, not the wrapped Exception the JSON
            // loader uses.
            File.WriteAllText(file, "");
            Assert.Throws<FieldAccessException>(() => PersistToXmlHelper<Sample>.Load(file));
        }

        [Fact]
        public void BsonSerializesValuesAndObjects()
        {
            var numbers = SerializerFactory<int>.GetSerializer();
            var samples = SerializerFactory<Sample>.GetSerializer();

            // GetSerializer returns the same cached instance for a type, and Bson is the kind used
            // when none is given.
            Assert.Same(numbers, SerializerFactory<int>.GetSerializer(SerializerTypes.Bson));
            Assert.Equal(42, numbers.Deserialize(numbers.Serialize(42)));
            Assert.Equal("text", SerializerFactory<string>.GetSerializer().Deserialize(SerializerFactory<string>.GetSerializer().Serialize("text")));
            Assert.Equal("sample", samples.Deserialize(samples.Serialize(new Sample { Name = "sample" })).Name);
            Assert.Throws<ArgumentNullException>(() => samples.Deserialize(new byte[0]));
            Assert.Throws<ArgumentNullException>(() => samples.Serialize(null));
        }

        [Fact]
        public void GeneratedDataHasTheExactSizeAndRepeatsThePattern()
        {
            // The generated data repeats one dummy pattern: any requested length is filled with
            // whole copies and then a leading slice of it.
            var pattern = DataGenerator.ConvertDummyDataToByteArray();
            var length = DataGenerator.GetDummyDataSizeInBytes();

            Assert.Equal(pattern.Take(10), DataGenerator.GenerateBytes(10));
            Assert.Equal(pattern, DataGenerator.GenerateBinaryData((long)length));
            // For twice the pattern length plus 5, the result holds two full copies followed by
            // the pattern's first 5 bytes.
            var above = DataGenerator.GenerateBinaryData(2L * length + 5);
            Assert.Equal(2 * length + 5, above.Length);
            Assert.Equal(pattern, above.Skip(length).Take(length));
            Assert.Equal(pattern.Take(5), above.Skip(2 * length));
            // The uint overload counts in units of 1024 bytes: 2 gives 2048.
            Assert.Equal(2048, DataGenerator.GenerateBinaryData(2u).Length);

            Assert.Equal(DataIntegrity.GetHash(above), DataIntegrity.GetHash(DataGenerator.GenerateBinaryData(2L * length + 5)));
            Assert.NotEqual(DataIntegrity.GetHash(above), DataIntegrity.GetHash(pattern));
            // GetHash gives an uppercase hexadecimal string that is fixed for a given input.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", DataIntegrity.GetHash(System.Text.Encoding.ASCII.GetBytes("abc")));
        }

        [Fact]
        public void BufferHandsBackItsItemsAtTheThreshold()
        {
            // With a threshold of 3, the third Add returns the three buffered items and empties
            // the buffer; the earlier Adds return null.
            var buffer = new ConstrainedBuffer<int>(3);

            Assert.Null(buffer.Add(1));
            Assert.Null(buffer.Add(2));
            Assert.Equal(new[] { 1, 2, 3 }, buffer.Add(3));
            Assert.Equal(0, buffer.RemainingBufferCount);
            // TotalCount keeps counting across releases: four items were added in all, though only
            // 4 was left for GetAndClearBuffer.
            buffer.Add(4);
            Assert.Equal(new[] { 4 }, buffer.GetAndClearBuffer());
            Assert.Equal(4, buffer.TotalCount);
        }

        [Fact]
        public async Task ProcessesReportSuccessOrTheError()
        {
            var creator = new ProcessCreator("Test");

            // The result string starts with Success and includes the process output; a command
            // that fails, such as false, gives a string starting with Error instead.
            var success = creator.CreateAndRun("/bin/echo", "hello", false);
            Assert.StartsWith(ProcessCreator.Success, success);
            Assert.Contains("hello", success);
            // A relative file name is resolved against workingDirectory: false in /bin, and
            // bin/echo from the root.
            Assert.StartsWith("Error", creator.CreateAndRun("false", "", false, workingDirectory: "/bin"));
            Assert.StartsWith(ProcessCreator.Success, creator.CreateAndRun("bin/echo", "", false, workingDirectory: "/"));
            // A hundred thousand lines of output must not stall the child: the run has to finish
            // within 30 seconds and return all of the output.
            var longOutput = Task.Run(() => new ProcessCreator("Long").CreateAndRun("/usr/bin/seq", "1 100000", false));
            Assert.Same(longOutput, await Task.WhenAny(longOutput, Task.Delay(TimeSpan.FromSeconds(30))));
            Assert.EndsWith("\n100000\n", await longOutput);
            // With isStopTest set, a failing exit still counts as success.
            Assert.StartsWith(ProcessCreator.Success, creator.CreateAndRun("/bin/false", "", false, isStopTest: true));
            Assert.Throws<FileNotFoundException>(() => creator.CreateAndRun(TempFile(), "", false));
        }

        [Fact]
        public void TimerMeasuresAnInterval()
        {
            var timer = new SerializableTimer();
            timer.Start();
            Thread.Sleep(50);
            timer.Stop();

            // The range allows for sleep granularity and slow machines: at least 45 ms, at most 5
            // s.
            Assert.InRange(timer.ElapsedTimeInMs, 45, 5000);
            timer.Reset();
            Assert.Equal(0, timer.ElapsedTimeInMs);
        }

        [Fact]
        public void UtilitiesCompareConvertAndReadSettings()
        {
            // Opposite infinities are unequal while two NaNs compare equal; the third argument is
            // a tolerance, so 1.0 and 1.05 are equal within 0.1.
            Assert.False(Utilities.AreDoublesEqual(double.PositiveInfinity, double.NegativeInfinity));
            Assert.True(Utilities.AreDoublesEqual(double.NaN, double.NaN));
            Assert.True(Utilities.AreDoublesEqual(1.0, 1.05, 0.1));
            Assert.Equal(-1, Utilities.CompareDoubles(1.0, 1.5));
            Assert.Equal(1, Utilities.CompareDoubles(1.5, 1.0));
            // The list comparison ignores order, returns false against null, and fails when any
            // element differs.
            Assert.True(Utilities.GenericListComparator(new List<int> { 1, 2 }, new List<int> { 2, 1 }));
            Assert.False(Utilities.GenericListComparator(new List<int> { 1 }, null));
            Assert.False(Utilities.GenericListComparator(new List<int> { 1, 2 }, new List<int> { 1, 3 }));
            Assert.Equal(5, Utilities.GetMaxEnumValue<FilterLevels>());
            Assert.Equal(-1, Utilities.GetMinEnumValue<FilterLevels>());
            Assert.Equal("é", Utilities.BytesToString(Utilities.StringToBytes("é")));
            Assert.Throws<ArgumentNullException>(() => Utilities.StringToBytes(null));
            var nested = new AggregateException("outer", new AggregateException("inner", new Exception("leaf")));
            Assert.Contains("leaf\n", Utilities.GetAggregateExceptionMessage(nested));
            // Both values match the defaults declared in Settings: the host name localhost and the
            // CommunicationsPayload database name.
            Assert.Equal("mongodb://localhost", Utilities.MongoDbConnectionString());
            Assert.Equal("CommunicationsPayload", Utilities.GetCommunicationsPayloadDbName());
        }

        [Fact]
        public void FoldersAreCreatedOrFallBack()
        {
            var folder = TempFile();
            var blocker = TempFile();
            File.WriteAllText(blocker, "");

            Assert.Equal(Path.Combine(folder, "Logs"), FileSystemUtilities.CreateLogFolder(folder));
            Assert.True(Directory.Exists(Path.Combine(folder, "Logs")));
            // A regular file blocks the folder from being created: by default the helper falls
            // back to the current directory, and with true it throws instead.
            Assert.Equal(Directory.GetCurrentDirectory(), FileSystemUtilities.CheckAndCreateFolder(Path.Combine(blocker, "sub")));
            Assert.Throws<Exception>(() => FileSystemUtilities.CheckAndCreateFolder(Path.Combine(blocker, "sub"), true));
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BrimerelFisher"),
                FileSystemUtilities.GetBrimerelDataFolderName());
            Assert.True(File.Exists(Path.Combine(FileSystemUtilities.AssemblyDirectory, "Brimerel.IXVERIO.Infrastructure.Core.dll")));
            Assert.Equal(AppContext.BaseDirectory.TrimEnd('/'), FileSystemUtilities.GetEntryAssemblyFolder());
        }

        [Fact]
        public void ExceptionsLogThemselvesAtTheirLevel()
        {
            var instance = "Test" + Guid.NewGuid().ToString("N");
            // A unique instance name gives a log file that only this test writes, read back below
            // through LoggingTests.ReadLog.
            var logger = LoggerFactory.Instance.CreateRollingFileLogger(LoggerFactory.DefaultLogFolderName, FilterLevels.Debug, false, instance);

            var exception = new SampleException("warned failure", FilterLevels.Warn, logger);
            // At level All the exception is not logged; at Warn it is logged with the level name,
            // a tab and the message, along with the exception type name.
            new SampleException("unlogged failure", FilterLevels.All, logger);

            Assert.Equal("cause", exception.InnerException.Message);
            var log = LoggingTests.ReadLog(instance);
            Assert.Contains("Warning\twarned failure", log);
            Assert.Contains(nameof(SampleException), log);
            Assert.DoesNotContain("unlogged failure", log);
        }
    }
}
