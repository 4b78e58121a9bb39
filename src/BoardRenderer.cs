/*
 * Draws a scoreboard with SkiaSharp into a fixed 192 x 128 design space and scales it to the
 * target surface. It reads team names, scores, goal lists, penalty kicks and the match clock from
 * MatchState. NeedsRedraw reports whether a repaint is due, and it also records transitions such
 * as added time starting or a new penalty kick. The added-time fade and the kick pop therefore
 * only play if NeedsRedraw runs as the state changes. TriggerGoal and NeedsRedraw stamp start
 * times on one shared stopwatch, and Paint turns the seconds elapsed since each stamp into
 * animation progress. Appearance setters bump a version counter so that changing them also forces
 * a redraw.
 */
using System;
using System.Diagnostics;
using System.Windows;
using SkiaSharp;

namespace LorriFen
{
    /// <summary>
    /// All board drawing, done with Skia on the CPU.
    /// </summary>
    public class BoardRenderer
    {
        /// <summary>
        /// Every coordinate and size in this class is in these design units, and Paint maps them to
        /// the real surface.
        /// </summary>
        const float DesignWidth = 192f;
        const float DesignHeight = 128f;

        /// <summary>
        /// Durations are in seconds and are compared against the stopwatch's elapsed seconds.
        /// </summary>
        const double PopDuration = 0.9;
        const double GoalDuration = 4.0;
        const double AddedFadeDuration = 0.4;
        /// <summary>
        /// GoalText falls back to this when it is given null, an empty string or only whitespace.
        /// </summary>
        const string DefaultGoalText = "GOAL!";

        static readonly SKTypeface Verdana = SKTypeface.FromFamilyName("Verdana");
        static readonly SKTypeface VerdanaBold = SKTypeface.FromFamilyName(
            "Verdana", SKFontStyle.Bold);
        static readonly SKTypeface Narrow = SKTypeface.FromFamilyName("Arial Narrow");
        static readonly SKTypeface NarrowBold = SKTypeface.FromFamilyName(
            "Arial Narrow", SKFontStyle.Bold);
        static readonly SKColor TextColor = new SKColor(0xEC, 0xE2, 0xE2);
        static readonly SKColor GoalsColor = new SKColor(0xF3, 0xEE, 0x1F);
        static readonly SKColor AddedColor = new SKColor(0xE2, 0xEB, 0x20);
        static readonly SKColor FlashColor = new SKColor(0xFF, 0xE9, 0x00);

        const double PenaltyPopDuration = 0.5;

        /// <summary>
        /// Set in NeedsRedraw to the team whose kick string grew most recently, so Paint pops only
        /// that team's latest kick.
        /// </summary>
        int penaltyPopTeam; // 1 or 2
        /// <summary>
        /// Kick string lengths seen at the previous NeedsRedraw call; a longer string means a kick
        /// was added.
        /// </summary>
        int lastKicks1;
        int lastKicks2;

        readonly Stopwatch time = Stopwatch.StartNew();
        /// <summary>
        /// Start stamps in stopwatch seconds. At -100 they lie far outside every window, since
        /// every duration here is at most 4 s, so nothing animates at startup.
        /// </summary>
        double popStart1 = -100, popStart2 = -100;
        double goalStart = -100;
        double addedSince = -100;
        double penaltyPopStart = -100;
        int goalTeam = 1;
        bool wasInAddedTime;
        /// <summary>
        /// The previous check's animating flag, kept so that one extra frame is drawn after an
        /// animation ends and its resting state gets painted.
        /// </summary>
        bool wasAnimating;
        /// <summary>
        /// The joined text of every displayed value at the last NeedsRedraw call; a difference
        /// means something visible changed.
        /// </summary>
        string lastSignature;
        /// <summary>
        /// Bumped by each appearance setter and included in the signature, because logos and font
        /// sizes are not otherwise part of it.
        /// </summary>
        int version;

        // confetti pieces of the goal overlay: velocity in design px/s
        struct Particle
        {
            public float Vx, Vy, Size, Spin;
            public SKColor Color;
        }

        /// <summary>
        /// Stays empty until the first goal shown with the overlay.
        /// </summary>
        Particle[] particles = new Particle[0];

        SKBitmap logo1, logo2, leagueLogo;
        /// <summary>
        /// Each setter bumps version so that NeedsRedraw sees a change, even though the rest of the
        /// signature stays the same.
        /// </summary>
        public SKBitmap Logo1 { get { return logo1; } set { logo1 = value; version++; } }
        public SKBitmap Logo2 { get { return logo2; } set { logo2 = value; version++; } }
        public SKBitmap LeagueLogo { get { return leagueLogo; } set { leagueLogo = value; version++; } }

        double teamsFontSize = 9;
        public double TeamsFontSize { get { return teamsFontSize; } set { teamsFontSize = value; version++; } }

        double goalsFontSize = 7;
        public double GoalsFontSize { get { return goalsFontSize; } set { goalsFontSize = value; version++; } }

        string goalText = DefaultGoalText;
        SKTypeface goalTypeface = NarrowBold;
        public string GoalText
        {
            get { return goalText; }
            set
            {
                // The typeface is picked once here, on set, rather than on every frame.
                goalText = string.IsNullOrWhiteSpace(value) ? DefaultGoalText : value.Trim();
                goalTypeface = TypefaceFor(goalText);
                version++;
            }
        }

        // font for the goal message: the first fallback for a character Arial Narrow Bold lacks
        static SKTypeface TypefaceFor(string text)
        {
            // Walks the text by code point. For a surrogate pair, ConvertToUtf32 reads both chars
            // and the extra increment skips the low surrogate.
            for (int i = 0; i < text.Length; i++)
            {
                int cp = char.ConvertToUtf32(text, i);
                if (char.IsHighSurrogate(text[i]))
                    i++;
                // Glyph id 0 means Arial Narrow Bold has no glyph for this code point.
                if (NarrowBold.GetGlyph(cp) != 0)
                    continue;
                // The first uncovered character picks a bold fallback face from the default font
                // manager, and that face is used for the whole message.
                var match = SKFontManager.Default.MatchCharacter(null, SKFontStyle.Bold, null, cp);
                if (match != null)
                    return match;
            }
            // Reached when Arial Narrow Bold covers every character, or when no fallback was found
            // for any of them.
            return NarrowBold;
        }

        /// <summary>Starts the goal pop (and the overlay when asked) for one team.</summary>
        public void TriggerGoal(int team, bool overlay)
        {
            // The score pop restarts even if one is already running. Any team value other than 1
            // is treated as team 2.
            double now = time.Elapsed.TotalSeconds;
            if (team == 1)
                popStart1 = now;
            else
                popStart2 = now;
            // Without the overlay only the score flashes, and any running overlay and its confetti
            // are left as they are.
            if (!overlay)
                return;

            goalStart = now;
            goalTeam = team;

            SKColor[] confetti =
            {
                new SKColor(0xFF, 0xE9, 0x00), new SKColor(0xFF, 0xFF, 0xFF),
                new SKColor(0xFF, 0x4D, 0x3D), new SKColor(0x3D, 0xDC, 0x84),
                new SKColor(0x4D, 0xA3, 0xFF),
            };
            var rng = new Random();
            // Each overlay goal builds a fresh set of 46 pieces, replacing any burst still in
            // flight.
            particles = new Particle[46];
            for (int i = 0; i < particles.Length; i++)
            {
                // random direction, vertical speed flattened and lifted
                double a = rng.NextDouble() * Math.PI * 2;
                // Speed ranges from 35 to 120 design px/s.
                double speed = 35 + rng.NextDouble() * 85;
                particles[i].Vx = (float)(Math.Cos(a) * speed);
                // Vertical speed is scaled by 0.7 and shifted 45 upward, where negative is up. A
                // piece aimed straight down at 35 px/s gets Vy = 35*0.7 - 45 = -20.5, so it still
                // starts out rising.
                particles[i].Vy = (float)(Math.Sin(a) * speed * 0.7 - 45);
                // Size is 1.5 to 4 design px, and spin is -360 to 360 degrees per second.
                particles[i].Size = 1.5f + (float)rng.NextDouble() * 2.5f;
                particles[i].Spin = (float)(rng.NextDouble() * 720 - 360);
                particles[i].Color = confetti[rng.Next(confetti.Length)];
            }
        }

        /// <summary>One frame of the board: the 192 x 128 design scaled to the surface.</summary>
        public void Paint(SKCanvas canvas, int width, int height)
        {
            double now = time.Elapsed.TotalSeconds;
            // One snapshot is taken per frame, so the main and added clock values come from the
            // same moment.
            var snap = MatchState.Clock.GetSnapshot();
            float cx = DesignWidth / 2;

            canvas.Save();
            // The scale is independent per axis, so the design stretches whenever the surface is
            // not 3:2.
            canvas.Scale(width / DesignWidth, height / DesignHeight);

            // The league logo sits centred in a 32 px box, and the team logos sit in 36 px boxes 4
            // px in from each edge.
            DrawLogo(canvas, leagueLogo, SKRect.Create(cx - 16, 28, 32, 32));
            DrawLogo(canvas, logo1, SKRect.Create(4, 26, 36, 36));
            DrawLogo(canvas, logo2, SKRect.Create(DesignWidth - 40, 26, 36, 36));

            // Each team name is centred in its half of the board, within the top 24 design rows.
            DrawTeamName(canvas, MatchState.Team1Name, cx / 2, 0, 24);
            DrawTeamName(canvas, MatchState.Team2Name, cx * 3 / 2, 0, 24);

            // Team 1's score ends 20 px left of centre and team 2's starts 20 px right of it.
            // Progress below 0 or at 1 and above means no flash.
            DrawScore(canvas, MatchState.Score1.ToString(), cx - 20, 44, true, (now - popStart1) / PopDuration);
            DrawScore(canvas, MatchState.Score2.ToString(), cx + 20, 44, false, (now - popStart2) / PopDuration);

            using (var paint = NewTextPaint(NarrowBold, 14, TextColor))
            {
                string main = MatchClock.Format(snap.Main);
                DrawTextCentered(canvas, main, cx, 78, paint);
                if (snap.InAddedTime)
                {
                    // Measured at size 14 before the paint shrinks, so the added time starts 2 px
                    // right of the main clock text.
                    float x = cx + paint.MeasureText(main) / 2 + 2;
                    paint.TextSize = 10;
                    // Alpha ramps from 0 to 255 over AddedFadeDuration after addedSince. For
                    // example, 0.2 s in gives 255 * 0.5, which truncates to 127.
                    paint.Color = AddedColor.WithAlpha(
                        (byte)(255 * Clamp01((now - addedSince) / AddedFadeDuration)));
                    // The baseline is recomputed for size 10 so the smaller text shares the main
                    // clock's centre line at y 78.
                    DrawTextShadowed(canvas, "+" + MatchClock.Format(snap.Added), x,
                                     BaselineForCenter(paint, 78), paint);
                }
            }

            DrawGoals(canvas, MatchState.Goals1, 4, 88);
            DrawGoals(canvas, MatchState.Goals2, cx + 4, 88);

            if (MatchState.PenaltiesActive)
            {
                // Only the team recorded in penaltyPopTeam gets the progress value; the other gets
                // -1, which disables its pop.
                double pop = (now - penaltyPopStart) / PenaltyPopDuration;
                DrawPenaltyKicks(canvas, MatchState.Penalties1, 22, 68, penaltyPopTeam == 1 ? pop : -1);
                DrawPenaltyKicks(canvas, MatchState.Penalties2, DesignWidth - 22, 68,
                                 penaltyPopTeam == 2 ? pop : -1);
            }

            // Drawn last so that its dark wash covers the whole board. It returns at once outside
            // its 4 s window.
            DrawGoalOverlay(canvas, now - goalStart, DesignWidth, DesignHeight);
            canvas.Restore();
        }

        /// <summary>True when something visibly changed since the last draw.</summary>
        public bool NeedsRedraw()
        {
            double now = time.Elapsed.TotalSeconds;
            var snap = MatchState.Clock.GetSnapshot();

            // Edge detection: addedSince is stamped only on the check where added time first
            // appears.
            if (snap.InAddedTime && !wasInAddedTime)
                addedSince = now;
            wasInAddedTime = snap.InAddedTime;

            string k1 = MatchState.Penalties1, k2 = MatchState.Penalties2;
            // Team 1 is tested first, so if both strings grew between two checks, only team 1
            // pops. A shorter string, as after a reset, only updates the stored counts.
            if (k1.Length > lastKicks1)
            {
                penaltyPopStart = now;
                penaltyPopTeam = 1;
            }
            else if (k2.Length > lastKicks2)
            {
                penaltyPopStart = now;
                penaltyPopTeam = 2;
            }
            lastKicks1 = k1.Length;
            lastKicks2 = k2.Length;

            // True while any animation is still inside its window.
            bool animating = now - popStart1 < PopDuration
                          || now - popStart2 < PopDuration
                          || now - goalStart < GoalDuration
                          || now - addedSince < AddedFadeDuration
                          || now - penaltyPopStart < PenaltyPopDuration;

            // The clock values go in as formatted text, so the board redraws when the shown text
            // changes rather than on every tick. The version counter covers the appearance
            // properties.
            string signature = MatchClock.Format(snap.Main) + "|"
                             + (snap.InAddedTime ? MatchClock.Format(snap.Added) : "") + "|"
                             + MatchState.Score1 + "|" + MatchState.Score2 + "|"
                             + MatchState.Team1Name + "|" + MatchState.Team2Name + "|"
                             + MatchState.Goals1 + "|" + MatchState.Goals2 + "|"
                             + MatchState.PenaltiesActive + "|" + k1 + "|" + k2 + "|" + version;
            bool changed = signature != lastSignature;
            lastSignature = signature;

            // wasAnimating forces one more frame after the last animating check, so the final
            // resting frame gets drawn.
            bool redraw = changed || animating || wasAnimating;
            wasAnimating = animating;
            return redraw;
        }

        static SKPaint NewTextPaint(SKTypeface typeface, float size, SKColor color)
        {
            return new SKPaint { IsAntialias = true, Typeface = typeface, TextSize = size, Color = color };
        }

        static float Clamp01(double value)
        {
            return (float)Math.Max(0.0, Math.Min(1.0, value));
        }

        static SKColor Lerp(SKColor a, SKColor b, float k)
        {
            // Linear blend per channel, including alpha: k = 0 gives a and k = 1 gives b.
            return new SKColor(
                (byte)(a.Red + (b.Red - a.Red) * k),
                (byte)(a.Green + (b.Green - a.Green) * k),
                (byte)(a.Blue + (b.Blue - a.Blue) * k),
                (byte)(a.Alpha + (b.Alpha - a.Alpha) * k));
        }

        /// <summary>Text with a soft dark shadow.</summary>
        static void DrawTextShadowed(SKCanvas canvas, string text, float x, float baseline, SKPaint paint)
        {
            var color = paint.Color;
            using (var shadow = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 0.6f))
            {
                // The shadow's alpha is 210/255 of the text's alpha, so the shadow fades along
                // with the text.
                paint.Color = new SKColor(0, 0, 0, (byte)(210 * color.Alpha / 255));
                paint.MaskFilter = shadow;
                canvas.DrawText(text, x + 0.9f, baseline + 0.9f, paint);
                // The blur is removed, and the original colour is put back, so the main text is
                // drawn sharp and the caller's paint is returned unchanged.
                paint.MaskFilter = null;
            }
            paint.Color = color;
            canvas.DrawText(text, x, baseline, paint);
        }

        static float BaselineForCenter(SKPaint paint, float centerY)
        {
            var fm = paint.FontMetrics;
            // Skia's Ascent is negative and Descent positive. With ascent -10 and descent 3, the
            // baseline lands at centre + 3.5, which centres the glyph box vertically.
            return centerY - (fm.Ascent + fm.Descent) / 2;
        }

        static void DrawTextCentered(SKCanvas canvas, string text, float centerX, float centerY, SKPaint paint)
        {
            float width = paint.MeasureText(text);
            DrawTextShadowed(canvas, text, centerX - width / 2, BaselineForCenter(paint, centerY), paint);
        }

        static void DrawLogo(SKCanvas canvas, SKBitmap bitmap, SKRect box)
        {
            // A missing or zero-sized bitmap draws nothing, which also avoids dividing by zero
            // below.
            if (bitmap == null || bitmap.Width == 0 || bitmap.Height == 0)
                return;
            // Fits the bitmap inside the box, keeping its aspect, and centres it. A 64x32 bitmap
            // in a 36x36 box gets scale 0.5625, draws at 36x18 and is offset 9 px down.
            float scale = Math.Min(box.Width / bitmap.Width, box.Height / bitmap.Height);
            float w = bitmap.Width * scale, h = bitmap.Height * scale;
            var dest = SKRect.Create(box.MidX - w / 2, box.MidY - h / 2, w, h);
            using (var paint = new SKPaint())
            {
                paint.IsAntialias = true;
                paint.FilterQuality = SKFilterQuality.High;
                canvas.DrawBitmap(bitmap, dest, paint);
            }
        }

        static void DrawScore(SKCanvas canvas, string text, float x, float centerY, bool rightAligned, double progress)
        {
            // Cubic ease-out from 1 at the start to 0 at the end. Progress 0.5 gives 0.125.
            float flash = progress >= 0 && progress < 1
                ? (float)Math.Pow(1 - progress, 3) : 0;
            using (var paint = NewTextPaint(NarrowBold, 38, Lerp(TextColor, FlashColor, flash)))
            {
                float width = paint.MeasureText(text);
                // x marks the aligned edge. The centre is derived from it so the scale below grows
                // the text about its own middle.
                float centerX = rightAligned ? x - width / 2 : x + width / 2;
                canvas.Save();
                // Enlarges the score by up to 1.55x at the start of the flash.
                canvas.Scale(1 + 0.55f * flash, 1 + 0.55f * flash, centerX, centerY);
                DrawTextShadowed(canvas, text, centerX - width / 2,
                                 BaselineForCenter(paint, centerY), paint);
                canvas.Restore();
            }
        }

        static void DrawPenaltyKicks(SKCanvas canvas, string kicks, float centerX, float centerY,
            double popProgress)
        {
            // Shows kicks in rounds of five, starting at the round that holds the latest kick.
            // With 7 kicks, (6 / 5) * 5 = 5, so slots show kicks 5 to 9, with the first two
            // filled.
            int firstRound = kicks.Length == 0 ? 0 : (kicks.Length - 1) / 5 * 5;
            using (var paint = new SKPaint { IsAntialias = true })
                for (int i = 0; i < 5; i++)
                {
                    int k = firstRound + i;
                    // Five slots 7.6 px apart, with slot 2 on centerX.
                    float x = centerX + (i - 2) * 7.6f;
                    if (k < kicks.Length)
                    {
                        float radius = 2.7f;
                        // Only the most recent kick pops, growing its radius up to 1.9x at the
                        // start.
                        if (k == kicks.Length - 1 && popProgress >= 0 && popProgress < 1)
                            radius *= 1 + 0.9f * (float)Math.Pow(1 - popProgress, 3);
                        paint.Style = SKPaintStyle.Fill;
                        paint.Color = new SKColor(0, 0, 0, 200);
                        canvas.DrawCircle(x + 0.5f, centerY + 0.5f, radius + 0.6f, paint);
                        // A kick marked '1' is green, and any other character is red.
                        paint.Color = kicks[k] == '1'
                            ? new SKColor(0x3D, 0xDC, 0x84) : new SKColor(0xFF, 0x4D, 0x3D);
                        canvas.DrawCircle(x, centerY, radius, paint);
                    }
                    else
                    {
                        // Slots not yet kicked are drawn as thin outlined rings.
                        paint.Style = SKPaintStyle.Stroke;
                        paint.StrokeWidth = 0.8f;
                        paint.Color = new SKColor(0xE6, 0xE6, 0xE6, 170);
                        canvas.DrawCircle(x, centerY, 2.3f, paint);
                    }
                }
        }

        void DrawGoals(SKCanvas canvas, string goals, float x, float top)
        {
            if (string.IsNullOrEmpty(goals))
                return;
            // The font size is floored at 1 so that a zero or negative setting still draws text.
            float size = (float)Math.Max(1.0, goalsFontSize);
            using (var paint = NewTextPaint(Narrow, size, GoalsColor))
            {
                // Places the first baseline so that the top of the text sits at top.
                float baseline = top - paint.FontMetrics.Ascent;
                // Each line is drawn separately. Empty lines draw nothing but still advance,
                // leaving a gap.
                foreach (string chunk in goals.Replace("\r", "").Split('\n'))
                {
                    if (chunk.Length > 0)
                        DrawTextShadowed(canvas, chunk, x, baseline, paint);
                    baseline += size * 1.15f;
                }
            }
        }

        void DrawTeamName(SKCanvas canvas, string name, float centerX, float top, float rowHeight)
        {
            if (string.IsNullOrEmpty(name))
                return;
            float size = (float)Math.Max(1.0, teamsFontSize);
            using (var paint = NewTextPaint(Verdana, size, TextColor))
            {
                // Wraps at 88 design px and centres the whole block vertically within rowHeight.
                var lines = Wrap(name, paint, 88);
                float lineHeight = size * 1.22f;
                // This holds the top of the current line, and each line is centred half a line
                // height below it. At size 9, two lines of 10.98 in a 24 px row start at y 1.04.
                float baseline = top + (rowHeight - lines.Count * lineHeight) / 2;
                foreach (string line in lines)
                {
                    DrawTextCentered(canvas, line, centerX, baseline + lineHeight / 2, paint);
                    baseline += lineHeight;
                }
            }
        }

        static System.Collections.Generic.List<string> Wrap(string text, SKPaint paint, float maxWidth)
        {
            var lines = new System.Collections.Generic.List<string>();
            string current = "";
            // Line breaks count as spaces, and runs of spaces collapse, so empty or blank text
            // yields an empty list.
            foreach (string word in text.Replace("\r", "")
                                        .Replace('\n', ' ')
                                        .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string candidate = current.Length == 0 ? word : current + " " + word;
                // Words are never split, so a single word wider than maxWidth gets a line of its
                // own and overflows it.
                if (current.Length > 0 && paint.MeasureText(candidate) > maxWidth)
                {
                    lines.Add(current);
                    current = word;
                }
                else
                {
                    current = candidate;
                }
            }
            if (current.Length > 0)
                lines.Add(current);
            return lines;
        }

        /// <summary>Goal banner, dark wash and confetti for one team, all in design px.</summary>
        void DrawGoalOverlay(SKCanvas canvas, double t, float dw, float dh)
        {
            // t is the number of seconds since goalStart.
            if (t < 0 || t >= GoalDuration)
                return;

            // overlay alpha envelope: fade in, hold, fade out
            float fade = t < 0.25 ? (float)(t / 0.25)
                       : t > 3.5 ? (float)((GoalDuration - t) / 0.5) : 1f;

            // The banner centre sits slightly above the middle of the board.
            float cx = dw / 2, cy = dh * 0.42f;

            // screen wash
            using (var wash = new SKPaint())
            {
                wash.Color = new SKColor(0, 0, 0, (byte)(215 * fade));
                canvas.DrawRect(SKRect.Create(0, 0, dw, dh), wash);
            }

            // confetti
            float dt0 = (float)(t - 0.15);
            if (dt0 > 0 && particles.Length > 0)
            {
                using (var piece = new SKPaint { IsAntialias = true })
                {
                    // Confetti follows the overlay fade and also fades out on its own over 3.4 s
                    // of flight.
                    float a = fade * Clamp01(1 - dt0 / 3.4);
                    foreach (var p in particles)
                    {
                        float x = cx + p.Vx * dt0;
                        // Positions follow constant velocity plus a downward term that grows with
                        // the square of time, where positive y is down.
                        float y = cy + p.Vy * dt0 + 35 * dt0 * dt0; // gravity on y only
                        piece.Color = p.Color.WithAlpha((byte)(255 * a));
                        canvas.Save();
                        canvas.Translate(x, y);
                        // Rotation grows with time at Spin degrees per second, and each piece is a
                        // rectangle 1.5 times wider than it is tall.
                        canvas.RotateDegrees(p.Spin * dt0);
                        canvas.DrawRect(
                            SKRect.Create(-p.Size / 2, -p.Size / 3, p.Size, p.Size / 1.5f), piece);
                        canvas.Restore();
                    }
                }
            }

            // goal text: bounce-in pop (0–450 ms), gradient fill, light sweep (600–1400 ms)
            using (var paint = NewTextPaint(goalTypeface, 40, SKColors.White))
            {
                float textWidth = paint.MeasureText(goalText);
                // Since text width scales linearly with size, this sizes the text to span 62% of
                // the board width, capped at 42% of its height. If it measures 100 at size 40 on a
                // 192 wide board, it gets 47.6.
                if (textWidth > 0)
                    paint.TextSize = Math.Min(40f * (dw * 0.62f) / textWidth, dh * 0.42f);
                // Remeasured at the final size so the text can be centred exactly.
                float finalWidth = paint.MeasureText(goalText);
                float x = cx - finalWidth / 2;
                float baseline = BaselineForCenter(paint, cy);

                // The pop-in runs over the first 0.45 s.
                float popIn = Clamp01(t / 0.45);
                // easeOutBack
                const double overshoot = 1.70158;
                // easeOutBack rises from 0 to 1 and briefly overshoots above 1, so the scale drops
                // from 3 to slightly under 1 before settling.
                float back = 1 + (float)(overshoot + 1) * (float)Math.Pow(popIn - 1, 3)
                           + (float)overshoot * (float)Math.Pow(popIn - 1, 2);
                float scale = 3 - 2 * back;     // 3 → 1
                if (popIn >= 1)
                    scale *= 1 + 0.03f * (float)Math.Sin((t - 0.45) * 8);
                canvas.Save();
                canvas.Scale(scale, scale, cx, cy);

                // dark outline
                paint.Style = SKPaintStyle.Stroke;
                paint.StrokeWidth = 3;
                paint.StrokeJoin = SKStrokeJoin.Round;
                // The stroke is drawn first and the fill on top, so only the outer half of the
                // stroke shows as an outline.
                paint.Color = new SKColor(0x1A, 0x10, 0x00, (byte)(255 * fade));
                canvas.DrawText(goalText, x, baseline, paint);

                paint.Style = SKPaintStyle.Fill;
                paint.Color = new SKColor(255, 255, 255, (byte)(255 * fade));
                var fm = paint.FontMetrics;
                // The gradient runs vertically from the ascent line to the descent line, whatever
                // the final font size.
                using (var gradient = SKShader.CreateLinearGradient(
                    new SKPoint(0, baseline + fm.Ascent), new SKPoint(0, baseline + fm.Descent),
                    new[] { new SKColor(0xFF, 0xF7, 0x8A), new SKColor(0xFF, 0xD2, 0x00),
                            new SKColor(0xFF, 0x8A, 0x00) },
                    new[] { 0f, 0.55f, 1f }, SKShaderTileMode.Clamp))
                {
                    paint.Shader = gradient;
                    canvas.DrawText(goalText, x, baseline, paint);
                    paint.Shader = null;
                }

                // The light sweep crosses the text between 0.6 s and 1.4 s.
                float sweep = Clamp01((t - 0.6) / 0.8);
                if (sweep > 0 && sweep < 1)
                {
                    using (var textPath = paint.GetTextPath(goalText, x, baseline))
                    using (var bar = new SKPaint())
                    {
                        // The bright band's centre moves from 0.3 text widths left of the text to
                        // 1.3 text widths past its left edge.
                        float left = x - finalWidth * 0.3f + finalWidth * 1.6f * sweep;
                        bar.IsAntialias = true;
                        bar.Shader = SKShader.CreateLinearGradient(
                            new SKPoint(left - finalWidth * 0.15f, 0),
                            new SKPoint(left + finalWidth * 0.15f, 0),
                            new[] { new SKColor(255, 255, 255, 0),
                                    new SKColor(255, 255, 255, (byte)(230 * fade)),
                                    new SKColor(255, 255, 255, 0) },
                            new[] { 0f, 0.5f, 1f }, SKShaderTileMode.Clamp);
                        canvas.Save();
                        // The clip limits the band to the glyph outlines, so only the letters
                        // light up.
                        canvas.ClipPath(textPath, SKClipOperation.Intersect, true);
                        canvas.DrawRect(
                            SKRect.Create(x - finalWidth, baseline + fm.Ascent,
                                          finalWidth * 3, fm.Descent - fm.Ascent), bar);
                        canvas.Restore();
                        bar.Shader.Dispose();
                    }
                }
                canvas.Restore();
            }

            string team = goalTeam == 1 ? MatchState.Team1Name : MatchState.Team2Name;
            // The scoring team's name fades in between 0.5 s and 0.85 s while sliding up 8 px into
            // place.
            float teamIn = Clamp01((t - 0.5) / 0.35);
            if (teamIn > 0 && !string.IsNullOrEmpty(team))
            {
                using (var paint = NewTextPaint(VerdanaBold, 11,
                         new SKColor(255, 255, 255, (byte)(255 * teamIn * fade))))
                {
                    float width = paint.MeasureText(team);
                    // The name shrinks to fit within the board width minus 10 px.
                    if (width > dw - 10)
                        paint.TextSize = 11 * (dw - 10) / width;
                    DrawTextCentered(canvas, team, cx, dh * 0.8f + (1 - teamIn) * 8, paint);
                }
            }
        }
    }
}
