// Stands in for the SkiaSharp.Views.Forms package (SKCanvasView, SKPaintSurfaceEventArgs,
// Extensions.ToSKColor): without a platform renderer, InvalidateSurface paints at once onto a raster
// surface and keeps the frame.
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        /// <summary>A new size repaints, as the platform's view does.</summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }

        /// <summary>
        /// Pixel size used while the view has no size of its own (no layout has run).
        /// </summary>
        public static readonly SKSizeI UnsizedCanvas = new SKSizeI(1200, 800);

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>
        /// Pixel size of the last painted surface.
        /// </summary>
        public SKSize CanvasSize { get; private set; }

        /// <summary>
        /// The last painted frame, e.g. for saving as PNG; null before the first paint.
        /// </summary>
        public SKImage LastFrame { get; private set; }

        /// <summary>
        /// Paints a fresh surface of the view's size in pixels (view units times the screen's
        /// scaling factor) through PaintSurface and keeps the result as LastFrame.
        /// </summary>
        public void InvalidateSurface()
        {
            SKSizeI size = UnsizedCanvas;
            if (Width > 0 && Height > 0)
            {
                double scale = Device.Info.ScalingFactor;
                size = new SKSizeI((int)Math.Ceiling(Width * scale), (int)Math.Ceiling(Height * scale));
            }
            SKImageInfo info = new SKImageInfo(size.Width, size.Height);
            using (SKSurface surface = SKSurface.Create(info))
            {
                CanvasSize = new SKSize(size.Width, size.Height);
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
                SKImage previous = LastFrame;
                LastFrame = surface.Snapshot();
                previous?.Dispose();
            }
        }
    }

    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color)
        {
            return new SKColor(ToByte(color.R), ToByte(color.G), ToByte(color.B), ToByte(color.A));
        }

        static byte ToByte(double component)
        {
            return (byte)Math.Round(component * 255);
        }
    }
}
