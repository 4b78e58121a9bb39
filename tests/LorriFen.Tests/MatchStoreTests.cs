/*
 * Saves a SavedMatch through MatchStore and loads it back. On Unix, .NET resolves ApplicationData
 * from XDG_CONFIG_HOME. Each test points that variable at its own new temporary folder, and
 * Dispose restores the old value and deletes the folder. Saves therefore never reach a real
 * profile, and each test starts with no saved match.
 */
using System;
using System.IO;
using Xunit;

namespace LorriFen.Tests
{
    /// <summary>
    /// The application-data folder points at a temporary folder for each test, so no run leaves
    /// a saved match behind.
    /// </summary>
    public class MatchStoreTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "lorrifen-" + Guid.NewGuid());
        /// <summary>
        /// Dispose sets this back. A null value removes the variable again.
        /// </summary>
        readonly string previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public MatchStoreTests()
        {
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
            Directory.Delete(folder, true);
        }

        static string SavedFile()
        {
            // This is the file the tests treat as the store's. They use it to seed a bad file and
            // to look for a leftover temporary file.
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                + @"\Scoreboard\CurrentMatch.xml";
        }

        [Fact]
        public void SaveThenLoadGivesTheMatchBack()
        {
            // A clock frozen at zero time and set to 63 minutes supplies the period and elapsed
            // pair to save.
            var clock = new MatchClock(() => TimeSpan.Zero);
            clock.SetTime(TimeSpan.FromMinutes(63));
            var state = clock.GetState();
            MatchStore.Save(new SavedMatch
            {
                SavedAtUtc = new DateTime(2026, 5, 1, 18, 0, 0, DateTimeKind.Utc),
                Score1 = 2,
                Team1Name = "Home",
                Goals1 = "12' A\r\n40' B",
                Period = state.Period,
                ElapsedTicks = state.Elapsed.Ticks,
                ClockRunning = true,
                PenaltiesActive = true,
                Penalties2 = "10"
            });

            var loaded = MatchStore.Load();
            Assert.Equal(new DateTime(2026, 5, 1, 18, 0, 0, DateTimeKind.Utc), loaded.SavedAtUtc);
            Assert.Equal(2, loaded.Score1);
            Assert.Equal("Home", loaded.Team1Name);
            // Carriage returns are dropped before comparing, since an XML round trip can turn CRLF
            // into LF.
            Assert.Equal("12' A\n40' B", loaded.Goals1.Replace("\r", ""));
            Assert.True(loaded.ClockRunning);
            Assert.True(loaded.PenaltiesActive);
            Assert.Equal("10", loaded.Penalties2);

            var restored = new MatchClock(() => TimeSpan.Zero);
            // A clock rebuilt from the loaded period and ticks must read 63 minutes again.
            restored.Restore(new ClockState { Period = loaded.Period, Elapsed = TimeSpan.FromTicks(loaded.ElapsedTicks) },
                             TimeSpan.Zero);
            Assert.Equal(TimeSpan.FromMinutes(63), restored.GetSnapshot().Main);
        }

        [Fact]
        public void ASecondSaveReplacesTheFirst()
        {
            MatchStore.Save(new SavedMatch { Score1 = 1, Team2Name = "Old" });
            MatchStore.Save(new SavedMatch { Score1 = 3, Team2Name = "New" });

            var loaded = MatchStore.Load();
            Assert.Equal(3, loaded.Score1);
            Assert.Equal("New", loaded.Team2Name);
            // No temporary file may be left beside the saved one after a save.
            Assert.False(File.Exists(SavedFile() + ".tmp"));
        }

        [Fact]
        public void NoFileOrAMalformedFileGivesNull()
        {
            // In a fresh folder nothing is saved yet, so Load returns null.
            Assert.Null(MatchStore.Load());
            // Truncated XML with a non-numeric score must also give null rather than throw.
            File.WriteAllText(SavedFile(), "<SavedMatch><Score1>two</Score1>");
            Assert.Null(MatchStore.Load());
        }
    }
}
