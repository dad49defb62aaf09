/*
 * Holds an animation's frames, each a bitmap with a delay in milliseconds, plus its width and
 * height; disposing it releases every frame bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SimpleMousePendantLoader
{
    internal sealed class ApngAnimation : IDisposable
    {
        public readonly List<ApngAnimationFrame> Frames = new List<ApngAnimationFrame>();
        public int Width;
        public int Height;

        public void Dispose()
        {
            for (int i = 0; i < Frames.Count; i++)
            {
                if (Frames[i] != null && Frames[i].Bitmap != null)
                {
                    Frames[i].Bitmap.Dispose();
                }
            }
            // Emptying the list makes a repeated Dispose do nothing.
            Frames.Clear();
        }
    }

    internal sealed class ApngAnimationFrame
    {
        public Bitmap Bitmap;
        public int DelayMs;
    }
}
