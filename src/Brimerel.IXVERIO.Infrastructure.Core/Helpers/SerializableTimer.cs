using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Brimerel.IXVERIO.Infrastructure.Core.Helpers
{
    /// <summary>
    /// Replacement for system.diagnostics.stopwatch. Doesn`t work when the timer object is passed across a service boundary.
    /// </summary>
    public sealed class SerializableTimer
    {
        #region Private Variables

         /// <summary>
         /// Raw counter values are kept instead of a running stopwatch, so the timer state is just
         /// plain numbers that can be copied between services.
         /// </summary>
         long endTicks;

         readonly long frequency;

         long startTicks;

        #endregion Private Variables

        #region Constructors

        /// <exception cref="Win32Exception">Thrown if the high-performance counter is not supported</exception>
        public SerializableTimer()
        {
            StartTicks = 0;
            EndTicks = 0;

            // The frequency is read once here and reused by every elapsed-time calculation, so the
            // timer can only be built where the Kernel32 performance counter is available.
            if (QueryPerformanceFrequency(out frequency) == false)
            {
                throw new Win32Exception("High-performance counter not supported!");
            }
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Ticks are divided by the counter frequency to get seconds, then scaled to milliseconds;
        /// with a frequency of 10,000,000, a span of 25,000 ticks gives 2.5 ms.
        /// </summary>
        public double ElapsedTimeInMs => (EndTicks - StartTicks) / (double)frequency * 1000;

        public long EndTicks
        {
            get => endTicks;
            set => endTicks = value;
        }

        public long StartTicks
        {
            get => startTicks;
            set => startTicks = value;
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Start the timer
        /// </summary>
        public void Start() => QueryPerformanceCounter(ref startTicks);

        /// <summary>
        /// Stop the timer
        /// </summary>
        public void Stop() => QueryPerformanceCounter(ref endTicks);

        /// <summary>
        /// Reset the start and end counts to zero
        /// </summary>
        public void Reset()
        {
            startTicks = 0;
            endTicks = 0;
        }

        #endregion Public Methods

        /// <summary>
        /// Both imports bind to Kernel32.dll, so this class only works on Windows.
        /// </summary>
        [DllImport("Kernel32.dll")]
        private static extern void QueryPerformanceCounter(ref long ticks);

        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceFrequency(out long frequency);
    }
}
