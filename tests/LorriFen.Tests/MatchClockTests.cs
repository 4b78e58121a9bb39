/*
 * Checks the match clock against a fake time source, so time is stepped in minutes with no real
 * waiting. Each test gets a new clock reading a zero start. Calls then follow the order a match
 * would: Start, Pause, EndPeriod, SetTime, Reset, Restore and SetMarks. Every result is read back
 * through GetSnapshot or Format. Going by the assertions, period 1 opens at 45 minutes, and past
 * the last mark main time holds at 120 while the rest shows as added.
 */
using System;
using Xunit;

// MatchState and the application-data folder are process-wide, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LorriFen.Tests
{
    public class MatchClockTests
    {
        /// <summary>
        /// Only Advance changes this, so every snapshot is exact.
        /// </summary>
        TimeSpan now;
        readonly MatchClock clock;

        public MatchClockTests()
        {
            // The lambda captures the field rather than its value, so each later Advance is seen
            // by the clock.
            clock = new MatchClock(() => now);
        }

        void Advance(double minutes)
        {
            now += TimeSpan.FromMinutes(minutes);
        }

        [Fact]
        public void StartRunsPauseHoldsAndStartResumes()
        {
            Assert.True(clock.GetSnapshot().Pristine);
            clock.Start();
            Advance(10);
            Assert.Equal("10:00", MatchClock.Format(clock.GetSnapshot().Main));

            clock.Pause();
            Advance(5);
            var paused = clock.GetSnapshot();
            Assert.Equal("10:00", MatchClock.Format(paused.Main));
            // After a pause the clock is stopped, yet no longer pristine.
            Assert.False(paused.IsRunning);
            Assert.False(paused.Pristine);

            clock.Start();
            Advance(1.5);
            // 10 + 1.5 gives 11:30. The 5 paused minutes are not counted.
            Assert.Equal("11:30", MatchClock.Format(clock.GetSnapshot().Main));
        }

        [Fact]
        public void PastAMarkTheTimeIsAddedAndStartMovesToTheNextPeriod()
        {
            clock.Start();
            Advance(47.5);
            var snap = clock.GetSnapshot();
            Assert.True(snap.InAddedTime);
            // At 47.5 minutes in period 0 the 45 mark has passed. Main holds at 45 and the 2.5
            // beyond it is Added.
            Assert.Equal(TimeSpan.FromMinutes(45), snap.Main);
            Assert.Equal(TimeSpan.FromMinutes(2.5), snap.Added);
            // The goal minute follows total time (48), not the 45 held in Main.
            Assert.Equal("48", snap.GoalMinute);

            // Start during added time opens period 1 at its 45-minute base, so one more minute
            // reads 46, not 48.5.
            clock.Start();
            Advance(1);
            snap = clock.GetSnapshot();
            Assert.Equal(1, snap.Period);
            Assert.False(snap.InAddedTime);
            Assert.Equal(TimeSpan.FromMinutes(46), snap.Main);
        }

        [Fact]
        public void StartWhileRunningBeforeTheMarkChangesNothing()
        {
            clock.Start();
            Advance(30);
            // Before a mark, a second Start neither changes period nor resets time.
            clock.Start();
            var snap = clock.GetSnapshot();
            Assert.Equal(0, snap.Period);
            Assert.Equal(TimeSpan.FromMinutes(30), snap.Main);
        }

        [Fact]
        public void EndPeriodStopsAndTheNextStartOpensTheNextPeriodAtItsBase()
        {
            clock.EndPeriod();
            Assert.False(clock.GetSnapshot().PeriodEnded); // a pristine clock has nothing to end

            clock.Start();
            Advance(20);
            clock.EndPeriod();
            var ended = clock.GetSnapshot();
            Assert.True(ended.PeriodEnded);
            Assert.False(ended.IsRunning);
            Assert.Equal(TimeSpan.FromMinutes(20), ended.Main);

            // These 10 minutes are not carried over. The next period opens at 45, not at 30.
            Advance(10);
            clock.Start();
            var next = clock.GetSnapshot();
            Assert.Equal(1, next.Period);
            Assert.False(next.PeriodEnded);
            Assert.True(next.IsRunning);
            Assert.Equal(TimeSpan.FromMinutes(45), next.Main);
        }

        [Fact]
        public void AfterTheLastPeriodEndsStartDoesNothing()
        {
            // 110 minutes lands in period 3, the last. Once it has ended there is no next period,
            // so Start leaves the clock stopped.
            clock.SetTime(TimeSpan.FromMinutes(110));
            clock.Start();
            clock.EndPeriod();
            clock.Start();
            var snap = clock.GetSnapshot();
            Assert.Equal(3, snap.Period);
            Assert.True(snap.PeriodEnded);
            Assert.False(snap.IsRunning);
            Assert.False(snap.HasNextPeriod);
        }

        [Fact]
        public void SetTimeOnAMarkLandsInThePeriodThatMarkOpens()
        {
            // Exactly 45 opens period 1 rather than being added time of period 0.
            clock.SetTime(TimeSpan.FromMinutes(45));
            var snap = clock.GetSnapshot();
            Assert.Equal(1, snap.Period);
            Assert.False(snap.InAddedTime);
            Assert.Equal(TimeSpan.FromMinutes(45), snap.Main);
        }

        [Fact]
        public void SetTimePastTheLastMarkStaysInTheLastPeriodAsAddedTime()
        {
            // 130 minutes is past the last mark: period 3, main capped at 120, and 10 added.
            clock.SetTime(TimeSpan.FromMinutes(130));
            var snap = clock.GetSnapshot();
            Assert.Equal(3, snap.Period);
            Assert.Equal(TimeSpan.FromMinutes(120), snap.Main);
            Assert.Equal(TimeSpan.FromMinutes(10), snap.Added);
        }

        [Fact]
        public void ResetGoesBackToZeroAndKeepsRunning()
        {
            clock.Start();
            Advance(50);
            // Reset after 50 running minutes zeroes time and period without stopping. Two more
            // minutes then read 2.
            clock.Reset();
            Advance(2);
            var snap = clock.GetSnapshot();
            Assert.Equal(0, snap.Period);
            Assert.True(snap.IsRunning);
            Assert.Equal(TimeSpan.FromMinutes(2), snap.Main);
        }

        [Fact]
        public void RestoreOfARunningClockCountsOnByTheTimeSinceTheSave()
        {
            var saved = new MatchClock(() => now);
            saved.SetTime(TimeSpan.FromMinutes(60));
            saved.Start();
            Advance(5);

            // The saved clock ran 60 to 65. Adding the 10 minutes since the save gives 75, and the
            // clock keeps counting to 76 in period 1.
            clock.Restore(saved.GetState(), TimeSpan.FromMinutes(10));
            Assert.Equal(TimeSpan.FromMinutes(75), clock.GetSnapshot().Main);
            Advance(1);
            var snap = clock.GetSnapshot();
            Assert.True(snap.IsRunning);
            Assert.Equal(1, snap.Period);
            Assert.Equal(TimeSpan.FromMinutes(76), snap.Main);
        }

        [Fact]
        public void RestoreOfAnEndedPeriodGainsNoTime()
        {
            // An ended period restores stopped at its saved 40 minutes, despite Running being true
            // and 10 minutes having passed.
            clock.Restore(new ClockState { Period = 0, PeriodEnded = true, Elapsed = TimeSpan.FromMinutes(40), Running = true },
                          TimeSpan.FromMinutes(10));
            var snap = clock.GetSnapshot();
            Assert.True(snap.PeriodEnded);
            Assert.False(snap.IsRunning);
            Assert.Equal(TimeSpan.FromMinutes(40), snap.Main);
        }

        [Fact]
        public void SetMarksRefusesALayoutThatDoesNotRise()
        {
            // 45 then 45 does not rise, so the layout is refused and the old marks stay. 50
            // minutes therefore still lands in period 1.
            Assert.False(clock.SetMarks(new[] { 45, 45, 105, 120 }));
            clock.SetTime(TimeSpan.FromMinutes(50));
            Assert.Equal(1, clock.GetSnapshot().Period);

            // With marks 40, 80, 90 and 100, 85 falls between 80 and 90, so period 2.
            Assert.True(clock.SetMarks(new[] { 40, 80, 90, 100 }));
            clock.SetTime(TimeSpan.FromMinutes(85));
            Assert.Equal(2, clock.GetSnapshot().Period);
        }

        [Fact]
        public void FormatKeepsMinutesUncapped()
        {
            // Minutes are not capped at two digits. Below 10, minutes and seconds are padded to
            // two digits.
            Assert.Equal("121:30", MatchClock.Format(TimeSpan.FromMinutes(121.5)));
            Assert.Equal("05:07", MatchClock.Format(new TimeSpan(0, 5, 7)));
        }
    }
}
