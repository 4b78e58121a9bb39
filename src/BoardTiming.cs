/*
 * Plain data holders for the match clock: ClockState holds the period, elapsed time and run flags,
 * and ClockSnapshot holds the per-frame values a reader of the clock uses.
 */
using System;

namespace LorriFen
{
    public class ClockState
    {
        public int Period;
        public bool PeriodEnded;
        public TimeSpan Elapsed;
        public bool Running;
    }

    public class ClockSnapshot
    {
        public TimeSpan Main;
        public TimeSpan Added;
        public TimeSpan Total;
        public bool InAddedTime;
        public bool IsRunning;
        public bool PeriodEnded;
        public bool HasNextPeriod;
        public bool Pristine;
        public int Period;
        public string GoalMinute;
    }
}
