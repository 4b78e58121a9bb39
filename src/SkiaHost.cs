/*
 * A WPF element that renders through a Skia callback. On each OnRender it sizes a WriteableBitmap
 * to the element in device pixels and wraps its back buffer in a Skia surface. It then lets Paint
 * draw and shows the bitmap over the element's bounds. A helper copies WPF bitmap sources into
 * Skia bitmaps.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SkiaSharp;

namespace LorriFen
{
    /// <summary>
    /// WPF element that paints itself with Skia: the offscreen surface is sized in device
    /// pixels and drawn with nearest-neighbour scaling.
    /// </summary>
    public class SkiaHost : FrameworkElement
    {
        WriteableBitmap bitmap;

        /// <summary>Paint callback: device canvas plus the surface size in pixels.</summary>
        public Action<SKCanvas, int, int> Paint;

        public SkiaHost()
        {
            // keep the bitmap 1:1 with the device grid
            SnapsToDevicePixels = true;
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // Nothing is drawn before layout gives the element a positive size.
            if (ActualWidth <= 0 || ActualHeight <= 0)
                return;

            double scaleX = 1, scaleY = 1;
            var source = PresentationSource.FromVisual(this);
            if (source != null && source.CompositionTarget != null)
            {
                // The device transform's diagonal gives the DPI scale. At 144 DPI it is 1.5, so a
                // 200 unit wide element gets a 300 px surface.
                var m = source.CompositionTarget.TransformToDevice;
                scaleX = m.M11;
                scaleY = m.M22;
            }
            int width = Math.Max(1, (int)Math.Round(ActualWidth * scaleX));
            int height = Math.Max(1, (int)Math.Round(ActualHeight * scaleY));

            // The bitmap is reallocated only when the pixel size changes. Its DPI is 96 times the
            // scale, so it maps 1:1 onto device pixels.
            if (bitmap == null || bitmap.PixelWidth != width || bitmap.PixelHeight != height)
                bitmap = new WriteableBitmap(width, height, 96 * scaleX, 96 * scaleY,
                                             PixelFormats.Pbgra32, null);

            // The back buffer may only be written while locked, and the finally block unlocks it
            // even if Paint throws.
            bitmap.Lock();
            try
            {
                // Bgra8888 with premultiplied alpha matches Pbgra32, so Skia writes straight into
                // the WPF back buffer.
                var info = new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul);
                using (var surface = SKSurface.Create(info, bitmap.BackBuffer, bitmap.BackBufferStride))
                {
                    surface.Canvas.Clear(SKColors.Transparent);
                    if (Paint != null) Paint(surface.Canvas, width, height);
                    // Flushed before the dirty rect is marked, so WPF picks up finished pixels.
                    surface.Canvas.Flush();
                }
                bitmap.AddDirtyRect(new Int32Rect(0, 0, width, height));
            }
            finally
            {
                bitmap.Unlock();
            }

            drawingContext.DrawImage(bitmap, new Rect(0, 0, ActualWidth, ActualHeight));
        }
    }

    public static class SkiaUtil
    {
        /// <summary>Copies any decoded WPF image into a Skia bitmap (pixels still top-down).</summary>
        public static SKBitmap FromImageSource(ImageSource image)
        {
            // Anything that is not a BitmapSource yields null.
            var src = image as BitmapSource;
            if (src == null)
                return null;
            // Converts to premultiplied BGRA to match the Skia format, then copies tightly packed
            // rows of w * 4 bytes.
            var converted = new FormatConvertedBitmap(src, PixelFormats.Pbgra32, null, 0);
            int w = converted.PixelWidth, h = converted.PixelHeight;
            var pixels = new byte[w * h * 4];
            converted.CopyPixels(pixels, w * 4, 0);
            var bmp = new SKBitmap(new SKImageInfo(w, h, SKColorType.Bgra8888, SKAlphaType.Premul));
            Marshal.Copy(pixels, 0, bmp.GetPixels(), pixels.Length);
            return bmp;
        }
    }
}
