/*
 * Writes the live match to one XML file per Windows user and reads it back. Save serializes to a
 * temporary file and then swaps it over the previous file, so a stored match is only ever replaced
 * by a complete one. Load and Save both swallow every failure; Load reports it as null, the same
 * as no saved match.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace LorriFen
{
    /// <summary>
    /// Everything that defines the live match: scores, names, goal
    /// minutes and every clock detail, so a restart resumes exactly
    /// where the match stood. Stored in
    /// %APPDATA%\Scoreboard\CurrentMatch.xml, per Windows user.
    /// </summary>
    public class SavedMatch
    {
        public DateTime SavedAtUtc { get; set; }
        public int Score1 { get; set; }
        public int Score2 { get; set; }
        public string Team1Name { get; set; }
        public string Team2Name { get; set; }
        public string Goals1 { get; set; }
        public string Goals2 { get; set; }
        public string Team1Id { get; set; }
        public string Team2Id { get; set; }
        public string Logo1Path { get; set; }
        public string Logo2Path { get; set; }
        public string LeagueLogoPath { get; set; }
        public bool LeagueLogoRemoved { get; set; }
        public string Background { get; set; }
        /// <summary>
        /// Period, PeriodEnded, ElapsedTicks and ClockRunning carry the clock's saved state, with
        /// the elapsed time held as a tick count.
        /// </summary>
        public int Period { get; set; }
        public bool PeriodEnded { get; set; }
        public long ElapsedTicks { get; set; }
        public bool ClockRunning { get; set; }
        public bool PenaltiesActive { get; set; }
        public string Penalties1 { get; set; }
        public string Penalties2 { get; set; }
    }

    /// <summary>
    /// Atomic read/write of the one-match store: write to a temp file,
    /// then move over the old one, so a crash mid-write can never
    /// corrupt or truncate the saved match.
    /// </summary>
    public static class MatchStore
    {
        private static string FilePath
        {
            get
            {
                // Built on each access from the roaming application-data folder.
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                    + @"\Scoreboard\CurrentMatch.xml";
            }
        }

        /// <summary>Best-effort; silently keeps the old file on failure.</summary>
        public static void Save(SavedMatch match)
        {
            // Any failure, during serializing or the file swap, is swallowed, leaving whatever
            // file was there before.
            try
            {
                // The temporary file sits beside the target, so the final step only swaps names
                // within one folder.
                var tmp = FilePath + ".tmp";
                var serializer = new XmlSerializer(typeof(SavedMatch));
                // The using block closes the writer before the swap, so the temporary file is
                // complete and no longer open.
                using (var writer = new StreamWriter(tmp))
                {
                    serializer.Serialize(writer, match);
                }
                // File.Replace needs an existing destination, so the very first save moves the
                // file into place instead; the null argument keeps no backup copy.
                if (File.Exists(FilePath))
                    File.Replace(tmp, FilePath, null);
                else
                    File.Move(tmp, FilePath);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>Null if there is no saved match or it is unreadable.</summary>
        public static SavedMatch Load()
        {
            try
            {
                // A missing file gives null without reaching the serializer.
                if (!File.Exists(FilePath)) return null;
                var serializer = new XmlSerializer(typeof(SavedMatch));
                using (var reader = new StreamReader(FilePath))
                {
                    // The as cast gives null for any result that is not a SavedMatch.
                    return serializer.Deserialize(reader) as SavedMatch;
                }
            }
            catch (Exception)
            {
                // Unreadable or malformed files also give null, so callers treat them as no saved
                // match.
                return null;
            }
        }
    }
}
