/*
 * Holds the one shared match clock and the scoreboard values as process-wide static fields that
 * other parts of the controller read and write directly, plus a helper that counts scored penalty
 * kicks.
 */
namespace LorriFen
{
    /// <summary>
    /// The single match clock and the scoreboard state the rest of the
    /// controller reads and writes.
    /// </summary>
    public static class MatchState
    {
        public static readonly MatchClock Clock = new MatchClock();
        /// <summary>
        /// Every field is volatile, so each read sees the latest write to that single field from
        /// any thread.
        /// </summary>
        public static volatile int Score1 = 0;
        public static volatile int Score2 = 0;
        public static volatile string Team1Name = "";
        public static volatile string Team2Name = "";
        public static volatile string Goals1 = "";
        public static volatile string Goals2 = "";
        public static volatile bool PenaltiesActive = false;
        public static volatile string Penalties1 = "";
        public static volatile string Penalties2 = "";

        /// <summary>
        /// Counts the scored kicks in a kick string such as "0100101",
        /// where 1 is a goal and 0 a miss.
        /// </summary>
        public static int CountScored(string kicks)
        {
            var n = 0;
            // Only '1' counts, and every other character is skipped, so "0100101" gives 3.
            foreach (var c in kicks) if (c == '1') n++;
            return n;
        }
    }
}
