/*
 * Draws the notebook tree icons in code and registers them in an ImageList. There are two
 * variants, a plain notebook and one with a red alert badge for a missing main notebook. Shapes
 * are laid out on a 16×16 design grid and scaled to the list's image size. When Windows high
 * contrast is on, system window colours replace the fixed palette.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace CyneTra.AssetModule.Notebooks;

internal static class NotebookImages
{
    /// <summary>
    /// Keys under which the two icons are stored in the ImageList.
    /// </summary>
    internal const string DocumentKey = "NotebookDocument";
    internal const string MissingMainKey = "NotebookMissingMain";

    /// <summary>
    /// Safe to call repeatedly: a null list is ignored, and a key already present is not redrawn.
    /// </summary>
    internal static void EnsureImages(ImageList? images)
    {
        if (images is null) return;
        EnsureImage(DocumentKey, missingMain: false);
        EnsureImage(MissingMainKey, missingMain: true);

        void EnsureImage(string key, bool missingMain)
        {
            if (images.Images.ContainsKey(key)) return;
            // High contrast is read once here, at the time the image is added.
            var image = Create(images.ImageSize, missingMain, SystemInformation.HighContrast);
            try
            {
                images.Images.Add(key, image);
                // The ImageList is not relied on to dispose the bitmap, so it is tied to the
                // list's Disposed event. If Add fails, the bitmap is freed and the error is
                // rethrown.
                images.Disposed += (_, _) => image.Dispose();
            }
            catch
            {
                image.Dispose();
                throw;
            }
        }
    }

    /// <summary>Draw a square notebook icon without native resource files.</summary>
    internal static Bitmap Create(Size size, bool missingMain, bool highContrast)
    {
        if (size.Width < 1 || size.Height < 1) throw new ArgumentOutOfRangeException(nameof(size));
        // On success the caller owns the returned bitmap; on any failure while drawing it is
        // disposed before rethrowing.
        var bitmap = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppPArgb);
        try
        {
            using var graphics = Graphics.FromImage(bitmap);
            graphics.Clear(Color.Transparent);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;

            // Width and height are taken as the difference of scaled edges. Adjacent shapes
            // therefore meet exactly despite rounding: at size 24, x=6..7 maps to 9..11, giving a
            // width of 2.
            void Fill(Brush brush, int x, int y, int width, int height) =>
                graphics.FillRectangle(brush, Px(x), Py(y), Px(x + width) - Px(x), Py(y + height) - Py(y));

            // Maps a grid unit to pixels, rounding halves away from zero; for example, 5 at size
            // 32 gives 10.
            int Px(int v) => (int)Math.Round(v * size.Width / 16d, MidpointRounding.AwayFromZero);
            int Py(int v) => (int)Math.Round(v * size.Height / 16d, MidpointRounding.AwayFromZero);
            using var shadow = new SolidBrush(highContrast ? SystemColors.WindowText : Color.FromArgb(105, 82, 39));
            using var tab = new SolidBrush(highContrast ? SystemColors.Window : Color.FromArgb(235, 185, 73));
            using var spine = new SolidBrush(highContrast ? SystemColors.WindowText : Color.FromArgb(185, 132, 36));
            using var page = new SolidBrush(highContrast ? SystemColors.Window : Color.FromArgb(255, 252, 238));
            using var line = new SolidBrush(highContrast ? SystemColors.WindowText : Color.FromArgb(102, 111, 117));
            // Layers are painted back to front: shadow, cover, spine, page, then two bracket marks
            // made from line bars.
            Fill(shadow, 1, 1, 14, 14);
            Fill(tab, 2, 2, 12, 12);
            Fill(spine, 2, 2, 2, 12);
            Fill(page, 5, 3, 8, 10);
            Fill(line, 6, 5, 1, 6); Fill(line, 6, 5, 2, 1); Fill(line, 6, 10, 2, 1);
            Fill(line, 11, 5, 1, 6); Fill(line, 10, 5, 2, 1); Fill(line, 10, 10, 2, 1);
            if (missingMain)
            {
                // The scale transform lets the badge be drawn in fractional grid units; the circle
                // spans 7 to 15.5, inside the 16-unit square.
                graphics.ScaleTransform(size.Width / 16f, size.Height / 16f);
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                using var badge = new SolidBrush(highContrast ? SystemColors.WindowText : Color.FromArgb(204, 36, 41));
                using var badgeMark = new SolidBrush(highContrast ? SystemColors.Window : Color.White);
                using var circle = new Pen(highContrast ? SystemColors.Window : Color.White, 0.7f);
                graphics.FillEllipse(badge, 7f, 7f, 8.5f, 8.5f);
                graphics.DrawEllipse(circle, 7f, 7f, 8.5f, 8.5f);
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                // An exclamation mark: a bar of three units, a gap, then a one-unit dot.
                graphics.FillRectangle(badgeMark, 11, 9, 1, 3);
                graphics.FillRectangle(badgeMark, 11, 13, 1, 1);
            }
            return bitmap;
        }
        catch
        {
            bitmap.Dispose();
            throw;
        }
    }
}
