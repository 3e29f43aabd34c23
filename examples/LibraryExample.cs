// The libraries as a caller writes them: run with `dotnet run examples/LibraryExample.cs`.
#:project ../src/Brimerel.IXVERIO.Communications.Helpers/Brimerel.IXVERIO.Communications.Helpers.csproj
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Brimerel.IXVERIO.Communications.Helpers;
using Brimerel.IXVERIO.Infrastructure.Core;
using Brimerel.IXVERIO.Infrastructure.Core.Helpers;
using Microsoft.Extensions.Logging;
using LoggerFactory = Brimerel.IXVERIO.Infrastructure.Logging.Facade.LoggerFactory;
using Utilities = Brimerel.IXVERIO.Communications.Helpers.Utilities;

// Creates a rolling file logger in the default log folder at Information level; every later log
// call in the example goes to it.
var logger = LoggerFactory.Instance.CreateRollingFileLogger(LoggerFactory.DefaultLogFolderName, FilterLevels.Information, true, "Example");

var file = Path.Combine(Path.GetTempPath(), "example.json");
// Saves a two-item list compressed; Load must be given the same isCompressed flag, as the next
// line does, to read it back.
PersistToJsonHelper<List<string>>.Save(file, new List<string> { "first", "second" }, isCompressed: true);
logger.LogInformation("Loaded {Items} from {File}", string.Join(", ", PersistToJsonHelper<List<string>>.Load(file, isCompressed: true)), file);

logger.LogInformation("Stream id 'plant.line-A1' valid: {Valid}", Utilities.VerifyStreamId("plant.line-A1"));

// The timer measures from Start to Stop, so ElapsedTimeInMs afterwards reports at least about the
// 50 ms slept.
var timer = new SerializableTimer();
timer.Start();
Thread.Sleep(50);
timer.Stop();
logger.LogInformation("Slept for {Elapsed:F1} ms", timer.ElapsedTimeInMs);
