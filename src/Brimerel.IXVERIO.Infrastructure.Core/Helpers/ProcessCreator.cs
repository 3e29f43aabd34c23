/*
 * Starts one external program per CreateAndRun call, waits for it to exit and reports the result
 * as a string; failures after launch are returned as text, not thrown. The program is found at
 * processPath or, when a working directory is given, at that directory joined with processPath.
 * The running Process is kept in a field so StopProcess can kill it from another thread.
 * StopProcess and the cleanup in CreateAndRun both take processLock, and the field is reset to
 * null after each run.
 */
using System;
using System.Diagnostics;
using System.IO;
using Brimerel.IXVERIO.Infrastructure.Core.Properties;

namespace Brimerel.IXVERIO.Infrastructure.Core.Helpers
{
    public class ProcessCreator
    {
        public const string Success = "Success";

        private readonly string processId;

        private Process process;

        private readonly object processLock = new object();

        public ProcessCreator(string processId)
        {
            this.processId = processId;
            process = null;
        }

        public string CreateAndRun(string processPath, string args, bool isDisplayProcessWindow, bool isRedirectOutput = true, string workingDirectory = null, bool isStopTest = false)
        {
            if (string.IsNullOrWhiteSpace(workingDirectory))
            {
                if (!File.Exists(processPath))
                {
                    // A missing file throws before any process starts, unlike later failures,
                    // which become a returned error string.
                    throw new FileNotFoundException($"{processPath} does not exist!");
                }

                process = new Process
                {
                    StartInfo =
                    {
                        Arguments = args,
                        FileName = processPath
                    }
                };
            }
            else
            {
                var fullpath = Path.Combine(workingDirectory, processPath);
                if (!File.Exists(fullpath))
                {
                    throw new FileNotFoundException($"{fullpath} does not exist!");
                }

                process = new Process
                {
                    StartInfo =
                    {
                        Arguments = args,
                        FileName = fullpath,
                        WorkingDirectory = workingDirectory
                    }
                };
            }

            // CreateNoWindow and output redirection only take effect with UseShellExecute false,
            // so both are set only in the hidden case; a visible window never has its output
            // redirected.
            if (!isDisplayProcessWindow)
            {
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = isRedirectOutput;
            }
            else
            {
                process.StartInfo.RedirectStandardOutput = false;
            }
                        
            try
            {
                string output = null;

                Console.WriteLine(string.Format(Resources.ProcessCreatorStartMsg, processId));

                process.Start();

                if (process.StartInfo.RedirectStandardOutput)
                {
                    // Output is read to its end before the wait, so a child that fills the pipe
                    // buffer is never left blocked.
                    output = process.StandardOutput.ReadToEnd();
                }

                process.WaitForExit();

                // For a stop run, the exit code is ignored and success is reported whenever the
                // process exits.
                if (isStopTest)
                {
                    var successMsg = $"{Success} - {processId} was stopped successfully!";
                    Console.WriteLine(successMsg);
                    return successMsg;
                }

                Console.WriteLine(string.Format(Resources.ProcessCreatorExitMsg, processId, process?.ExitCode));

                if (process?.ExitCode == 0)
                {
                    var msg = $"{Success} - {processId} ran to completion with {args}";
                    // For example, exit code 0 with args "-x" gives "Success - <id> ran to
                    // completion with -x", followed by a newline and the captured output when
                    // output was redirected.
                    return process.StartInfo.RedirectStandardOutput ? msg + "\n" + output : msg;
                }
                else
                {
                    // A nonzero exit code is thrown only to reach the catch below, which turns it
                    // into the returned error text.
                    throw new Exception(string.Format("{0} exited with {1}", processPath, process?.ExitCode));
                }
            }
            catch (Exception ex)
            {
                var errorMsg = $"Error running {processId} with {args}: {ex.Message}";
                Console.WriteLine(errorMsg);

                return errorMsg;
            }
            finally
            {
                lock (processLock)
                {
                    // Disposing under the lock keeps StopProcess from calling Kill on a disposed
                    // Process.
                    process.Dispose();

                    process = null;
                }
            }
        }

        public void StopProcess()
        {
            lock (processLock)
            {
                // HasExited also covers a process that ended on its own before Kill was reached.
                if (process == null || process.HasExited)
                {
                    return;
                }

                process.Kill();
            }
        }
    }
}
