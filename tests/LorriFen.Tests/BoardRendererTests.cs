/*
 * Paints the scoreboard from the shared static match state and checks the frames pixel by pixel.
 * MatchState is static and xUnit builds a new instance for each test, so the constructor puts the
 * clock, scores, names, goals and shoot-out fields back to a known start every time. Frame paints
 * one frame onto a new bitmap. The helpers then compare whole buffers, count exact colour matches
 * or count colour runs per row. A colour only counts where a pixel carries it exactly.
 */
using System;
using System.Threading;
using SkiaSharp;
using Xunit;

namespace LorriFen.Tests
{
    /// <summary>
    /// The board as MainWindow joins it: MatchState holds the match, and the host hands its
    /// canvas to BoardRenderer.Paint.
    /// </summary>
    public class BoardRendererTests
    {
        const int Width = 768, Height = 512; // four times the 192 x 128 design
        static readonly SKColor KickScored = new SKColor(0x3D, 0xDC, 0x84);
        static readonly SKColor KickMissed = new SKColor(0xFF, 0x4D, 0x3D);
        static readonly SKColor AddedColor = new SKColor(0xE2, 0xEB, 0x20);

        /// <summary>
        /// Each test gets its own renderer, and its redraw flag and goal animation carry over from
        /// call to call within a test.
        /// </summary>
        readonly BoardRenderer board = new BoardRenderer();

        public BoardRendererTests()
        {
            // Pause comes before Reset because MatchClockTests shows Reset keeps a running clock
            // running. Doing both leaves the shared clock stopped at zero, so repeated frames
            // match.
            MatchState.Clock.Pause();
            MatchState.Clock.Reset();
            MatchState.Score1 = 0;
            MatchState.Score2 = 0;
            MatchState.Team1Name = "Home";
            MatchState.Team2Name = "Away";
            MatchState.Goals1 = "";
            MatchState.Goals2 = "";
            MatchState.PenaltiesActive = false;
            MatchState.Penalties1 = "";
            MatchState.Penalties2 = "";
        }

        /// <summary>
        /// The background is cleared before painting so the overlay test can tell whether white
        /// survives.
        /// </summary>
        SKBitmap Frame(SKColor background)
        {
            var bitmap = new SKBitmap(Width, Height);
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(background);
                board.Paint(canvas, Width, Height);
            }
            return bitmap;
        }

        static bool Same(SKBitmap a, SKBitmap b)
        {
            // Raw byte equality, so a single changed pixel makes two frames differ.
            return a.Bytes.AsSpan().SequenceEqual(b.Bytes);
        }

        static int Count(SKBitmap bitmap, SKColor color)
        {
            int n = 0;
            foreach (var pixel in bitmap.Pixels) if (pixel == color) n++;
            return n;
        }

        /// <summary>The most separate runs of one colour along any single row.</summary>
        static int MostRunsInARow(SKBitmap bitmap, SKColor color)
        {
            int most = 0;
            for (int y = 0; y < bitmap.Height; y++)
            {
                int runs = 0;
                bool inRun = false;
                // A run starts at a matching pixel whose left neighbour, or the row edge, does not
                // match. A row reading hit, hit, miss, hit counts 2. Taking the maximum over rows
                // makes each drawn mark count once, whatever its height.
                for (int x = 0; x < bitmap.Width; x++)
                {
                    bool hit = bitmap.GetPixel(x, y) == color;
                    if (hit && !inRun) runs++;
                    inRun = hit;
                }
                most = Math.Max(most, runs);
            }
            return most;
        }

        [Fact]
        public void PaintDrawsTheBoardAndFollowsScoreAndNames()
        {
            var first = Frame(SKColors.Transparent);
            // On a transparent background any pixel with alpha shows that something was drawn.
            Assert.Contains(first.Pixels, p => p.Alpha != 0);
            // Two paints with no state change must be byte-identical, which the later differences
            // depend on.
            Assert.True(Same(first, Frame(SKColors.Transparent)));

            MatchState.Score2 = 1;
            var scored = Frame(SKColors.Transparent);
            Assert.False(Same(first, scored));

            MatchState.Team1Name = "Hometown United";
            Assert.False(Same(scored, Frame(SKColors.Transparent)));
        }

        [Fact]
        public void AddedTimeShowsInItsOwnColour()
        {
            // At 44 minutes no mark has passed yet, so no pixel may take the added-time colour.
            MatchState.Clock.SetTime(TimeSpan.FromMinutes(44));
            Assert.Equal(0, Count(Frame(SKColors.Transparent), AddedColor));

            MatchState.Clock.Restore(new ClockState { Period = 1, Elapsed = TimeSpan.FromMinutes(47) }, TimeSpan.Zero);
            // The restored period and time must put the board into added time, as this assertion
            // requires.
            Assert.NotEqual(0, Count(Frame(SKColors.Transparent), AddedColor));
        }

        [Fact]
        public void ShootoutRowsShowOnlyWhilePenaltiesAreActive()
        {
            MatchState.Penalties1 = "1101";
            // With the shoot-out switched off, the kick string alone must draw nothing.
            Assert.Equal(0, MostRunsInARow(Frame(SKColors.Transparent), KickScored));

            MatchState.PenaltiesActive = true;
            var frame = Frame(SKColors.Transparent);
            // Each scored kick must be a separate mark along one row, so the run count equals
            // CountScored for the same string.
            Assert.Equal(MatchState.CountScored(MatchState.Penalties1), MostRunsInARow(frame, KickScored));
            Assert.Equal(1, MostRunsInARow(frame, KickMissed));
        }

        [Fact]
        public void GoalOverlayDarkensTheFrameOnlyWhenAsked()
        {
            board.TriggerGoal(1, false);
            // The wait lets the overlay take effect before the frame is painted.
            Thread.Sleep(500);
            // Passing false leaves the bottom-right pixel of a white frame untouched.
            Assert.Equal(SKColors.White, Frame(SKColors.White).GetPixel(Width - 2, Height - 2));

            board.TriggerGoal(2, true);
            Thread.Sleep(500);
            var corner = Frame(SKColors.White).GetPixel(Width - 2, Height - 2);
            // All three channels under 80 count as dark. The pixel itself is the failure message.
            Assert.True(corner.Red < 80 && corner.Green < 80 && corner.Blue < 80, corner.ToString());
        }

        [Fact]
        public void NeedsRedrawOnlyAfterAChangeOrWhileAnimating()
        {
            Assert.True(board.NeedsRedraw());
            // The call both reports and clears the flag, so a second call with no change returns
            // false.
            Assert.False(board.NeedsRedraw());

            MatchState.Score1 = 1;
            Assert.True(board.NeedsRedraw());
            Assert.False(board.NeedsRedraw());

            board.TriggerGoal(1, true);
            Assert.True(board.NeedsRedraw());
            // While a goal animation runs, every call reports true.
            Assert.True(board.NeedsRedraw());
        }
    }
}
