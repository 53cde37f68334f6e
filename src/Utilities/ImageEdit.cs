using System;
using System.Collections.Generic;
using LandeTec.GarneLorMods;
using SkiaSharp;

namespace LandeTec.Droid.Ui.Utilities
{
    /// <summary>
    /// Bitmap work on base64 images: their pixel size, and hot-spot squares drawn onto them.
    /// </summary>
    public static class ImageEdit
    {
        public static Dictionary<string, float> getHeightWidth(string base64)
        {
            using (SKBitmap bitmap = SKBitmap.Decode(Convert.FromBase64String(base64)))
            {
                return new Dictionary<string, float> { { "Height", bitmap.Height }, { "Width", bitmap.Width } };
            }
        }

        /// <summary>
        /// Outlines each rectangle, given in the image's own pixels, in its DisplayColor, then
        /// renders the picture at width x height and returns it as base64 PNG.
        /// </summary>
        public static string AddSquares(string base64, List<RectXY> rects, int width, int height)
        {
            using (SKBitmap source = SKBitmap.Decode(Convert.FromBase64String(base64)))
            using (SKBitmap target = new SKBitmap(width, height))
            using (SKCanvas canvas = new SKCanvas(target))
            {
                canvas.DrawBitmap(source, new SKRect(0, 0, width, height));
                canvas.Scale((float)width / source.Width, (float)height / source.Height);
                foreach (RectXY rect in rects)
                {
                    using (SKPaint paint = new SKPaint { Style = SKPaintStyle.Stroke, StrokeWidth = 3, Color = SKColor.Parse(rect.DisplayColor) })
                    {
                        canvas.DrawRect(SKRect.Create(rect.topleftX, rect.topleftY, rect.bottomrightX - rect.topleftX, rect.bottomRightY - rect.topleftY), paint);
                    }
                }
                using (SKImage image = SKImage.FromBitmap(target))
                using (SKData data = image.Encode(SKEncodedImageFormat.Png, 100))
                {
                    return Convert.ToBase64String(data.ToArray());
                }
            }
        }
    }
}
