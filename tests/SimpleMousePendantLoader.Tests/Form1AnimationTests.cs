/*
 * Tests Form1's GIF animation state without a running timer. Advance rewinds the form's private
 * last-tick count by a chosen number of milliseconds and calls its frame-update handler, so each
 * call feeds exactly that much time. State is set and read back through Reflect on private fields
 * such as the active GIF key, its config's current frame, the ball position and the rest time.
 * CreatePackaged builds the form from options loaded from an element-less file, with the given
 * slots pointing at one GIF saved from the placeholder resource into this instance's temp folder.
 * Dispose removes that folder.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace SimpleMousePendantLoader.Tests
{
    /// <summary>
    /// The pendant's animation state, driven by the form's own tick handlers. Time is fed in by
    /// moving the form's last tick back; the placeholder "_1" GIF has 2 frames of 500 ms.
    /// </summary>
    public sealed class Form1AnimationTests : IDisposable
    {
        /// <summary>
        /// The GUID, in "N" form without hyphens, gives each test instance its own folder; xUnit
        /// builds a new instance per test, so tests never share the options file or the GIF.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "SmplTests_" + Guid.NewGuid().ToString("N"));

        public Form1AnimationTests()
        {
            // Runs once per test, before any Form1 in that test is built.
            Localization.InitializeForLoader();
        }

        public void Dispose()
        {
            // Tests that only use new Form1() never create the folder, and deleting a missing
            // folder throws, so the check comes first.
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void Animation_AdvancesByItsFrameDelaysAndLoops()
        {
            using (Form1 form = new Form1())
            {
                // With 500 ms frames, 400 ms stays on frame 0. 200 more makes 600 ms, past the
                // first 500 ms, so frame 1. 500 more makes 1100 ms, past the 1000 ms pass, so it
                // loops to frame 0. The assertions need the form to carry leftover time from one
                // call into the next.
                Advance(form, 400);
                Assert.Equal(0, ActiveFrame(form));
                Advance(form, 200);
                Assert.Equal(1, ActiveFrame(form));
                Advance(form, 500);
                Assert.Equal(0, ActiveFrame(form));
            }
        }

        [Fact]
        public void HitAnimation_PlaysOnceThenReturnsToTheDesiredAnimation()
        {
            // The hit slot holds the placeholder, so a hit pass lasts 2 × 500 ms = 1000 ms.
            using (Form1 form = CreatePackaged("hit"))
            {
                Reflect.Call(form, "TriggerHitEffect");
                Assert.True(Reflect.Get<bool>(form, "_isHitPlaying"));
                Assert.Equal("hit", Reflect.Get<string>(form, "_activeGifKey"));

                // 600 ms is past the first frame but inside the pass, so the hit still plays; 500
                // more makes 1100 ms, past its end.
                Advance(form, 600);
                Assert.True(Reflect.Get<bool>(form, "_isHitPlaying"));
                Advance(form, 500);
                Assert.False(Reflect.Get<bool>(form, "_isHitPlaying"));
                // Compared with GetDesiredGifKey rather than a fixed key, since which idle state
                // is desired depends on the form's own state.
                Assert.Equal(Reflect.Call(form, "GetDesiredGifKey"), Reflect.Get<string>(form, "_activeGifKey"));
            }
        }

        [Fact]
        public void Shaking_MoreThan3000PxInASecondMakesItDizzyForDizzyDurationTicks()
        {
            using (Form1 form = CreatePackaged("dizziness"))
            {
                // The first check only records where the pointer is; each jump after it is 600 px.
                for (int i = 0; i < 6; i++)
                {
                    // x alternates 20, 620, 20 and so on. Six checks give five 600 px jumps, 3000
                    // px in all, which is not more than 3000, so there is no dizziness yet. This
                    // moves the real pointer.
                    Cursor.Position = new Point(i % 2 == 0 ? 20 : 620, 200);
                    Reflect.Call(form, "DizzinessCheckTimer_Tick", null, EventArgs.Empty);
                }
                Assert.False(Reflect.Get<bool>(form, "isDizzy"));
                Cursor.Position = new Point(20, 200);
                // A sixth jump brings the total to 3600 px, over the limit.
                Reflect.Call(form, "DizzinessCheckTimer_Tick", null, EventArgs.Empty);
                Assert.True(Reflect.Get<bool>(form, "isDizzy"));
                Assert.Equal("dizzy", Reflect.Get<string>(form, "_activeGifKey"));

                // Reading through typeof(Form1) fetches a static member.
                int duration = Reflect.Get<int>(typeof(Form1), "DIZZY_DURATION");
                // Counting the tick that set it as the first, dizziness holds for duration ticks:
                // after duration − 1 more it is still on, and the next tick clears it.
                for (int i = 1; i < duration; i++)
                {
                    Reflect.Call(form, "DizzinessCheckTimer_Tick", null, EventArgs.Empty);
                }
                Assert.True(Reflect.Get<bool>(form, "isDizzy"));
                Reflect.Call(form, "DizzinessCheckTimer_Tick", null, EventArgs.Empty);
                Assert.False(Reflect.Get<bool>(form, "isDizzy"));
                Assert.NotEqual("dizzy", Reflect.Call(form, "GetDesiredGifKey"));
            }
        }

        [Fact]
        public void Resting_GoesToTheSecondIdleAfter5sAndTheThirdAfter10sAndMovingWakesIt()
        {
            using (Form1 form = CreatePackaged("_2", "_3"))
            {
                // Captured before any time passes, while the rest time is still zero.
                string awake = (string)Reflect.Call(form, "GetDesiredGifKey");
                // A slow drift, 10 px a second, still counts as rest (the limit is 30 px/s).
                for (int second = 1; second <= 10; second++)
                {
                    // ballX moves 10 px per simulated second, under the 30 px/s rest limit.
                    Reflect.Set(form, "ballX", second * 10f);
                    Advance(form, 1000);
                    // Seconds 1 to 4 stay awake, 5 to 9 give gif2, and 10 gives gif3.
                    string expected = second >= 10 ? "gif3" : second >= 5 ? "gif2" : awake;
                    Assert.Equal(expected, Reflect.Call(form, "GetDesiredGifKey"));
                }

                // Moving wakes it, and the rest count starts again.
                Reflect.Set(form, "ballX", 200f);
                // Jumping from 100 to 200 px in one second is 100 px/s, over the limit, so it
                // wakes.
                Advance(form, 1000);
                Assert.Equal(awake, Reflect.Call(form, "GetDesiredGifKey"));
                // Had the count carried on, one more still second would make 11 s; staying awake
                // shows it restarted from zero.
                Advance(form, 1000);
                Assert.Equal(awake, Reflect.Call(form, "GetDesiredGifKey"));
            }
        }

        [Fact]
        public void RequestedSwitch_WaitsForTheEndOfTheRunningPass()
        {
            using (Form1 form = CreatePackaged("_2"))
            {
                // The awake GIF is the 2 × 500 ms placeholder, so its pass takes 1000 ms.
                string awake = Reflect.Get<string>(form, "_activeGifKey");
                // 100 ms short of the second idle state.
                Reflect.Set(form, "timeInBottomRange", 4900f);
                // 4900 + 200 = 5100 ms crosses the 5 s mark, so gif2 is requested while the
                // running pass is only 200 ms in.
                Advance(form, 200);
                Assert.Equal("gif2", Reflect.Call(form, "GetDesiredGifKey"));
                Assert.Equal(awake, Reflect.Get<string>(form, "_activeGifKey"));
                // At 600 ms into the pass there is still no switch; 500 more reaches 1100 ms, past
                // the pass's end, and gif2 takes over.
                Advance(form, 400);
                Assert.Equal(awake, Reflect.Get<string>(form, "_activeGifKey"));
                Advance(form, 500);
                Assert.Equal("gif2", Reflect.Get<string>(form, "_activeGifKey"));
            }
        }

        /// <summary>
        /// Rows: with the global flag off, only the slot the XML names loops; a move slot disabled
        /// in XML stops cursor_drag looping under the global flag; hit does not loop even with the
        /// flag on; unparseable XML leaves the global flag in force.
        /// </summary>
        [Theory]
        [InlineData(false, "", "gif1", false)]
        [InlineData(false, "<Loops><Slot Key=\"_1\" Loop=\"true\" /></Loops>", "gif1", true)]
        [InlineData(false, "<Loops><Slot Key=\"_1\" Loop=\"true\" /></Loops>", "cursor_normal", false)]
        [InlineData(true, "<Loops><Slot Slot=\"move\" Enabled=\"false\" /></Loops>", "cursor_drag", false)]
        [InlineData(true, "", "hit", false)]
        [InlineData(true, "<Loops><Slot", "gif1", true)]
        public void LoopSettings_PerSlotXmlOverridesTheGlobalFlag(bool loopEnabled, string xml, string key, bool expected)
        {
            Form1PreviewOptions options = LoadDefaultOptions(folder);
            options.AnimationLoopEnabled = loopEnabled;
            options.AnimationLoopSettingsXml = xml;
            // The hit row reads the hit slot's config, so that slot gets the placeholder GIF too.
            options.SelectedFiles["hit"] = WritePlaceholderGif();
            using (Form1 form = new Form1(options, false))
            {
                object config = Reflect.Get<IDictionary>(form, "_gifConfigs")[key];
                Assert.Equal(expected, Reflect.Get<bool>(config, "Loop"));
            }
        }

        private static void Advance(Form1 form, int milliseconds)
        {
            // unchecked lets TickCount minus the delay wrap as TickCount itself does near
            // int.MinValue, so the form's difference still comes out as the given milliseconds.
            Reflect.Set(form, "_gifLastTickCount", unchecked(Environment.TickCount - milliseconds));
            Reflect.Call(form, "UpdateAllGifFrames", null, EventArgs.Empty);
        }

        private static int ActiveFrame(Form1 form)
        {
            // _gifConfigs is keyed by GIF key; the active key picks the config whose frame index
            // is read.
            object config = Reflect.Get<IDictionary>(form, "_gifConfigs")[Reflect.Get<string>(form, "_activeGifKey")];
            return Reflect.Get<int>(config, "CurrentFrame");
        }

        /// <summary>
        /// A packaged loader whose given slots hold a copy of the 2-frame placeholder GIF.
        /// </summary>
        private Form1 CreatePackaged(params string[] slots)
        {
            Form1PreviewOptions options = LoadDefaultOptions(folder);
            // Every slot given here shares this one file path.
            string gif = WritePlaceholderGif();
            foreach (string slot in slots)
            {
                options.SelectedFiles[slot] = gif;
            }
            return new Form1(options, false);
        }

        private string WritePlaceholderGif()
        {
            // Each call rewrites the same slot.gif, so repeated calls within one test leave every
            // slot pointing at the same file.
            string path = Path.Combine(folder, "slot.gif");
            Properties.Resources._1.Save(path, ImageFormat.Gif);
            return path;
        }

        /// <summary>
        /// The options a package holds when it sets nothing: Load's defaults.
        /// </summary>
        internal static Form1PreviewOptions LoadDefaultOptions(string folder)
        {
            // CreateDirectory does nothing when the folder already exists, so the helper can be
            // called more than once per test.
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "options.xml");
            // An empty root element makes Load use its default for every value.
            File.WriteAllText(path, "<PreviewOptions />");
            return Form1PreviewOptions.Load(path);
        }
    }
}
