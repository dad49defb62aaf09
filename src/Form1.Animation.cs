using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace SimpleMousePendantLoader
{
    public partial class Form1 : Form
    {
        // Dizziness lasts this many 100 ms checks, so 3 seconds.
        private const int DIZZY_DURATION = 30;

        private int gifState = 0;
        private bool isDizzy = false;
        private string _activeGifKey;
        private string _pendingGifKey;
        private bool _activeGifInitialized = false;
        private bool _isHitPlaying = false;
        private int dizzyTimer = 0;
        // Milliseconds the pendant has hung still; drives the idle states gif2 and gif3.
        private float timeInBottomRange = 0f;
        private int _gifLastTickCount = Environment.TickCount;
        private float idleCheckBallX;
        private float idleCheckBallY;

        private void UpdateAllGifFrames(object sender, EventArgs e)
        {
            // Real elapsed time, because timer ticks arrive late under load. A long stall (sleep,
            // a modal loop) is capped so the animation does not race through the backlog.
            int now = Environment.TickCount;
            int elapsed = Math.Max(0, Math.Min(1000, unchecked(now - _gifLastTickCount)));
            _gifLastTickCount = now;

            // The pendant counts as resting while it moves slower than 30 px/s; any faster
            // movement wakes it back to state 0. The distance moved is measured, because a rope
            // at rest still reports the velocity of the gravity push that its constraint cancels.
            float movedX = ballX - idleCheckBallX;
            float movedY = ballY - idleCheckBallY;
            idleCheckBallX = ballX;
            idleCheckBallY = ballY;
            if ((movedX * movedX + movedY * movedY) * 1000000f > 900f * elapsed * elapsed)
            {
                timeInBottomRange = 0f;
                SetGifState(0);
            }
            else
            {
                timeInBottomRange += elapsed;
                if (timeInBottomRange >= GIF_STATE3_DELAY)
                    SetGifState(2);
                else if (timeInBottomRange >= GIF_STATE2_DELAY)
                    SetGifState(1);
            }

            if (!_isHitPlaying)
                RequestGif(GetDesiredGifKey());

            GifConfig config;
            if (string.IsNullOrEmpty(_activeGifKey) || !_gifConfigs.TryGetValue(_activeGifKey, out config) || config == null)
                return;

            // Only the active animation advances: configs may share one image, and advancing them
            // all would fight over its selected frame.
            config.FrameElapsedMs += elapsed;
            int delay = GetAnimationFrameDelayMs(config);
            while (config.FrameElapsedMs >= delay)
            {
                config.FrameElapsedMs -= delay;
                if (config.CurrentFrame < config.FrameCount - 1)
                {
                    config.CurrentFrame++;
                }
                else if (_isHitPlaying)
                {
                    // The hit plays once, whatever its loop setting, and ends after its last frame.
                    _isHitPlaying = false;
                    SetActiveGif(GetDesiredGifKey());
                    return;
                }
                else if (_pendingGifKey != null)
                {
                    // A queued switch waits for the end of the pass, so no animation is cut off.
                    SetActiveGif(_pendingGifKey);
                    return;
                }
                else if (config.Loop)
                {
                    config.CurrentFrame = 0;
                }
                else
                {
                    // A non-looping animation stays on its last frame.
                    config.FrameElapsedMs = 0;
                    return;
                }
                SelectGifFrameSafe(config.GifImage, config.CurrentFrame);
                delay = GetAnimationFrameDelayMs(config);
            }
        }

        private void DizzinessCheckTimer_Tick(object sender, EventArgs e)
        {
            Point position = Cursor.Position;
            int dx = position.X - lastMousePos.X;
            int dy = position.Y - lastMousePos.Y;
            // The first sample after a reset only records the position: lastMousePos starts at
            // (0,0), which would count as a long jump.
            moveDistances.Add(moveDistances.Count == 0 ? 0 : (int)Math.Sqrt(dx * dx + dy * dy));
            lastMousePos = position;
            // Ten samples of 100 ms: the last second of movement.
            if (moveDistances.Count > 10)
                moveDistances.RemoveAt(0);

            if (isDizzy)
            {
                // The next animation tick requests the desired animation again.
                dizzyTimer++;
                if (dizzyTimer >= DIZZY_DURATION)
                {
                    isDizzy = false;
                    dizzyTimer = 0;
                }
                return;
            }

            // Shaking: more than 3000 px of pointer travel within one second.
            if (_gifDizzy != null && !_isHitPlaying && moveDistances.Sum() > 3000)
            {
                isDizzy = true;
                dizzyTimer = 0;
                moveDistances.Clear();
                SetActiveGif("dizzy");
            }
        }

        private void LoadAnimationLoopSettings(string xml)
        {
            // Cleared first, so blank or malformed XML leaves every slot on animationLoopEnabled.
            animationLoopSettingsBySlot.Clear();
            if (string.IsNullOrWhiteSpace(xml))
                return;

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                // The maker writes this XML and its exact shape is not known here, so any element
                // naming a slot (Slot or Key attribute, as SelectedFiles/File does) counts. Its
                // flag is a Loop or Enabled attribute, a Loop child or its own text; only "true"
                // loops, as in Form1PreviewOptions.
                foreach (XmlNode node in doc.SelectNodes("//*[@Slot or @Key]"))
                {
                    XmlElement element = (XmlElement)node;
                    string slot = element.HasAttribute("Slot") ? element.GetAttribute("Slot") : element.GetAttribute("Key");
                    string value = element.HasAttribute("Loop") ? element.GetAttribute("Loop")
                        : element.HasAttribute("Enabled") ? element.GetAttribute("Enabled")
                        : ReadStringNode(element, "Loop", element.InnerText);
                    if (string.IsNullOrWhiteSpace(slot) || string.IsNullOrWhiteSpace(value))
                        continue;
                    animationLoopSettingsBySlot[slot.Trim()] =
                        string.Equals(value.Trim(), "true", StringComparison.OrdinalIgnoreCase);
                }
            }
            catch
            {
            }
        }

        private void RefreshGifLoopSettings()
        {
            // "hit" is the only animation created as non-looping.
            foreach (KeyValuePair<string, GifConfig> item in _gifConfigs)
                item.Value.Loop = GetConfiguredGifLoop(item.Key, item.Key != "hit");
        }

        private bool GetConfiguredGifLoop(string key, bool defaultLoop)
        {
            // Config keys map to the maker's slot names, as LoadGifResource and
            // GetPreviewSlotName name them.
            string slot;
            switch (key)
            {
                case "gif1": slot = "_1"; break;
                case "gif2": slot = "_2"; break;
                case "gif3": slot = "_3"; break;
                case "dizzy": slot = "dizziness"; break;
                case "cursor_drag": slot = "move"; break;
                default:
                    slot = key.StartsWith("cursor_", StringComparison.Ordinal) ? key.Substring("cursor_".Length) : key;
                    break;
            }

            bool loop;
            if (animationLoopSettingsBySlot.TryGetValue(slot, out loop))
                return loop;
            return animationLoopEnabled && defaultLoop;
        }

        private void EnsureScaledGifFrames(GifConfig config, Image source, SizeF drawSize)
        {
            int width = Math.Max(1, (int)Math.Round(drawSize.Width));
            int height = Math.Max(1, (int)Math.Round(drawSize.Height));
            if (config.ScaledFrameWidth != width || config.ScaledFrameHeight != height)
            {
                ClearScaledGifFrames(config);
                config.ScaledFrameWidth = width;
                config.ScaledFrameHeight = height;
            }
            if (config.ScaledFrames.Count >= config.FrameCount)
                return;

            for (int i = 0; i < config.FrameCount; i++)
            {
                if (config.ScaledFrames.ContainsKey(i))
                    continue;

                // Every frame gets its own bitmap: the WPF overlay redraws only when the image
                // reference changes, and a GIF changes its selected frame in place.
                SelectGifFrameSafe(source, i);
                Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    // Nearest-neighbour keeps pixel art sharp, as in CreatePixelIconImage.
                    g.InterpolationMode = InterpolationMode.NearestNeighbor;
                    g.PixelOffsetMode = PixelOffsetMode.Half;
                    g.DrawImage(GetAnimationFrameSource(config, source, i), new Rectangle(0, 0, width, height));
                }
                config.ScaledFrames[i] = bitmap;
            }
            SelectGifFrameSafe(source, config.CurrentFrame);
        }

        private void PreloadScaledGifFrames()
        {
            // Same fit size as the pendant drawing in RenderOverlayFrame.
            foreach (GifConfig config in _gifConfigs.Values)
                EnsureScaledGifFrames(config, config.GifImage, GetAspectFitSize(config.GifImage, _imageSize * 2f));
        }

        private void InvalidateScaledGifFrames()
        {
            foreach (GifConfig config in _gifConfigs.Values)
                ClearScaledGifFrames(config);
        }

        private void ClearScaledGifFrames(GifConfig config)
        {
            // The capture output may be drawing a frame on its own thread.
            lock (overlayRenderResourceSync)
            {
                foreach (Bitmap bitmap in config.ScaledFrames.Values)
                    bitmap.Dispose();
                config.ScaledFrames.Clear();
            }
            config.ScaledFrameWidth = 0;
            config.ScaledFrameHeight = 0;
        }

        private void SelectGifFrameSafe(Image image, int frameIndex)
        {
            SelectImageFrame(image, frameIndex);
        }

        private Color ParseRopeColorOrDefault(string hex)
        {
            // "RRGGBB" with or without '#'; anything else keeps the default grey.
            string text = (hex ?? "").Trim().TrimStart('#');
            int rgb;
            if (text.Length != 6 || !int.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgb))
                return defaultRopeColor;
            return Color.FromArgb((rgb >> 16) & 255, (rgb >> 8) & 255, rgb & 255);
        }
    }
}
