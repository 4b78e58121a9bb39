/*
 * Keeps match time across a fixed run of periods whose ends are cumulative minute marks. Each
 * period's time is an offset booked at the last pause plus, while running, the distance from a
 * start position on the time source. Elapsed, Base and Length derive every figure from those
 * fields. Start, Pause, EndPeriod, Reset and SetTime change them under one lock. GetSnapshot turns
 * them into display values, including added time past a mark, and GetState with Restore carry them
 * across a restart.
 */
using System;
using System.Diagnostics;

namespace LorriFen
{
    /// <summary>
    /// Four-period match timer (first half, second half and two extra
    /// time periods). Timing runs against the monotonic system
    /// stopwatch, which is immune to wall-clock changes such as DST,
    /// NTP sync or a manual time change. The only wall-clock use is the
    /// approximate catch-up after an app restart, where no monotonic
    /// base survives.
    /// Thread-safe: a plain lock serializes everything.
    /// </summary>
    public class MatchClock
    {
        /// <summary>
        /// Static and shared by every instance, started when the type first loads; only differences
        /// between its readings are used, so its zero point never matters.
        /// </summary>
        private static readonly Stopwatch monotonic = Stopwatch.StartNew();

        private readonly object sync = new object();
        /// <summary>
        /// Every position the clock reads comes from this one source, so an injected one fully
        /// controls the timing.
        /// </summary>
        private readonly Func<TimeSpan> now;

        // Period end marks in match minutes. 45 = first-half end, 90 =
        // second-half end, 105/120 = extra-time ends. Settable via SetMarks.
        int[] marks = new[] { 45, 90, 105, 120 };

        int period;               // index of the current period, 0..marks.Length-1
        bool periodEnded;         // current period ended early, awaiting next start
        TimeSpan offset;          // elapsed accumulated before the current run segment
        /// <summary>
        /// Elapsed adds now() minus this to offset, so any pause must book that sum into offset
        /// before clearing it.
        /// </summary>
        TimeSpan? startedAt;      // monotonic position when running, null when paused

        public MatchClock() : this(null) { }

        /// <param name="timeSource">Monotonic position of the clock;
        /// defaults to the system stopwatch.</param>
        public MatchClock(Func<TimeSpan> timeSource)
        {
            // A null source falls back to the shared stopwatch.
            now = timeSource ?? DefaultNow;
        }

        static TimeSpan DefaultNow()
        {
            return monotonic.Elapsed;
        }

        /// <summary>Sets the four period end marks in match minutes.</summary>
        public bool SetMarks(int[] newMarks)
        {
            // Accepts exactly four marks, the first positive and each strictly above the last:
            // {45, 90, 105, 120} passes, while {45, 45, 105, 120} is refused and leaves the old
            // marks.
            if (newMarks == null || newMarks.Length != 4 || newMarks[0] <= 0)
                return false;
            for (var i = 1; i < newMarks.Length; i++)
            {
                if (newMarks[i] <= newMarks[i - 1]) return false;
            }
            // The clone stops later edits to the caller's array from reaching the clock.
            lock (sync) marks = (int[])newMarks.Clone();
            return true;
        }

        /// <summary>True while the match clock is counting time.</summary>
        public bool IsRunning
        {
            get { lock (sync) return startedAt != null; }
        }

        /// <summary>
        /// Starts or resumes the match time. While running past the end
        /// of the current period, it advances the match to the next
        /// period. A period ended early always starts the next period
        /// at its base; after the last period nothing happens.
        /// </summary>
        public void Start()
        {
            lock (sync)
            {
                var lastPeriod = period == marks.Length - 1;
                // An early-ended period always opens the next one from zero at its base, whatever
                // time it had run.
                if (periodEnded)
                {
                    if (lastPeriod) return;        // nothing left to play
                    period++;
                    offset = TimeSpan.Zero;
                    periodEnded = false;
                    startedAt = now();
                    return;
                }
                // Already running: Start only acts once the current period has overrun. At 47:00
                // into the second half (length 45), it moves to the first extra period, which
                // starts at 90:00, and the two added minutes are no longer counted.
                if (startedAt != null)
                {
                    if (!lastPeriod && Elapsed() >= Length())
                    {
                        period++;
                        offset = TimeSpan.Zero;
                        startedAt = now();
                    }
                    return;
                }
                // Paused mid-period: resumes from the booked offset.
                startedAt = now();
            }
        }

        /// <summary>
        /// Pauses the timing, booking the time run so far.
        /// </summary>
        public void Pause()
        {
            lock (sync)
            {
                // Elapsed must be read while startedAt still holds the run start, or the running
                // segment would be lost.
                offset = Elapsed();
                startedAt = null;
            }
        }

        /// <summary>
        /// Marks the current period as ended early and stops the clock
        /// there; the next Start opens the next period. Cleared by Reset
        /// and SetTime. Ignored while the period is already ended or the
        /// match is pristine.
        /// </summary>
        public void EndPeriod()
        {
            lock (sync)
            {
                // A clock never started cannot end a period, and a second EndPeriod is ignored.
                if (periodEnded || IsPristine()) return;
                offset = Elapsed();
                startedAt = null;
                periodEnded = true;
            }
        }

        /// <summary>
        /// Back to first half 00:00, clearing an early-ended period.
        /// The timing stays in whatever running state it was.
        /// </summary>
        public void Reset()
        {
            lock (sync)
            {
                var wasRunning = startedAt != null;
                period = 0;
                periodEnded = false;
                offset = TimeSpan.Zero;
                // A running clock keeps running from the new zero, starting from the current
                // position.
                startedAt = wasRunning ? (TimeSpan?)now() : null;
            }
        }

        /// <summary>
        /// Moves the match clock to the given time and sets the period
        /// to whichever one that time belongs to. Negative times clamp
        /// to zero; times beyond the last mark stay in the last period.
        /// A time sitting exactly on a mark lands in the period that
        /// mark opens. Like Reset, it also clears an early-ended period.
        /// </summary>
        public void SetTime(TimeSpan time)
        {
            if (time < TimeSpan.Zero) time = TimeSpan.Zero;
            lock (sync)
            {
                var wasRunning = startedAt != null;
                // A time at or past the last mark stays in the last period.
                var target = marks.Length - 1;
                for (var i = 0; i < marks.Length; i++)
                {
                    // The strict comparison puts a time exactly on a mark into the next period:
                    // 45:00 gives the second half, because 45:00 is not below the 45 mark but is
                    // below 90.
                    if (time < TimeSpan.FromMinutes(marks[i]))
                    {
                        target = i;
                        break;
                    }
                }
                period = target;
                periodEnded = false;
                // The offset is stored relative to the period base. For example, 130:00 lands in
                // the last period with offset 130 − 105 = 25 minutes, which is already past its
                // 15-minute length and so shows as added time.
                offset = time - Base();
                startedAt = wasRunning ? (TimeSpan?)now() : null;
            }
        }

        /// <summary>
        /// Plain snapshot of the raw timing state, without booking any
        /// past time as run.
        /// </summary>
        public ClockState GetState()
        {
            lock (sync)
            {
                // Elapsed here includes the running segment, but offset and startedAt are left
                // untouched.
                return new ClockState
                {
                    Period = period,
                    PeriodEnded = periodEnded,
                    Elapsed = Elapsed(),
                    Running = startedAt != null
                };
            }
        }

        /// <summary>
        /// Overwrites the timing state with a saved one. A running clock
        /// counts on from its saved position by the time since the save;
        /// an early-ended period restores ended, exactly where the save
        /// left it.
        /// </summary>
        public void Restore(ClockState state, TimeSpan sinceSaved)
        {
            if (state == null) return;
            if (sinceSaved < TimeSpan.Zero) sinceSaved = TimeSpan.Zero;
            lock (sync)
            {
                // A saved period outside the current marks is clamped into range.
                period = Math.Max(0, Math.Min(marks.Length - 1, state.Period));
                periodEnded = state.PeriodEnded;
                offset = state.Elapsed < TimeSpan.Zero ? TimeSpan.Zero : state.Elapsed;
                startedAt = null;
                // Only a clock saved running, and not stopped at an early end, gains the time
                // since the save. For example, 30:00 saved running ten minutes ago resumes at
                // 40:00 and keeps running.
                if (state.Running && !periodEnded)
                {
                    offset += sinceSaved;
                    startedAt = now();
                }
            }
        }

        /// <summary>
        /// Current display state, computed atomically so a reader never
        /// sees a tearing between main and added time.
        /// </summary>
        public ClockSnapshot GetSnapshot()
        {
            lock (sync)
            {
                var total = Elapsed();
                var len = Length();
                // At exactly the period length this is already true, with Main on the mark and
                // Added zero. Example: second half with 47:30 elapsed gives Main 90:00, Added
                // 2:30, Total 92:30 and GoalMinute "93".
                var added = total >= len;
                return new ClockSnapshot
                {
                    Main = added ? TimeSpan.FromMinutes(marks[period]) : Base() + total,
                    Added = added ? total - len : TimeSpan.Zero,
                    Total = Base() + total,
                    InAddedTime = added,
                    IsRunning = startedAt != null,
                    PeriodEnded = periodEnded,
                    HasNextPeriod = period < marks.Length - 1,
                    Pristine = IsPristine(),
                    Period = period,
                    GoalMinute = ((int)(Base() + total).TotalMinutes + 1).ToString()
                };
            }
        }

        /// <summary>
        /// Match time as MM:SS with the minutes uncapped — 90:05 in the
        /// second half, 121:30 in extra time.
        /// </summary>
        public static string Format(TimeSpan ts)
        {
            // TotalMinutes is truncated, so 121.5 minutes shows as 121:30; "00" pads only to two
            // digits, so three-digit minutes pass through.
            return ((int)ts.TotalMinutes).ToString("00") + ":" + ts.Seconds.ToString("00");
        }

        /// <summary>Base of the current period in match minutes.</summary>
        TimeSpan Base()
        {
            // For example, period 2 (the first extra period) starts at the 90 mark.
            return period == 0 ? TimeSpan.Zero : TimeSpan.FromMinutes(marks[period - 1]);
        }

        /// <summary>Length of the current period in minutes.</summary>
        TimeSpan Length()
        {
            // For example, period 2 lasts 105 − 90 = 15 minutes.
            return TimeSpan.FromMinutes(marks[period]) - Base();
        }

        /// <summary>Elapsed since the start of the current period.</summary>
        TimeSpan Elapsed()
        {
            return startedAt == null ? offset : offset + (now() - startedAt.Value);
        }

        /// <summary>
        /// True when the clock stands stopped at match zero in the first
        /// period with nothing booked.
        /// </summary>
        bool IsPristine()
        {
            // All four conditions must hold, so a paused clock with any booked time is not
            // pristine.
            return period == 0 && !periodEnded && startedAt == null && offset == TimeSpan.Zero;
        }
    }
}
