/*
 * Draws small single-colour command icons as vector shapes on a 16-unit grid scaled to the
 * requested pixel size. Create chooses the shape from the command string and throws for any other
 * string, and its returned bitmap belongs to the caller. DrawDisk draws the disk shape for both
 * Save and SaveAll, each time under its own offset and scale.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Scripts
{
    internal static class ScriptCommandImages
    {
        internal static Bitmap Create(string command, int size, Color color)
        {
            // A size below 1 throws before any bitmap is allocated.
            if (size < 1) throw new ArgumentOutOfRangeException(nameof(size));

            var image = new Bitmap(size, size, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            // On any failure, including an unknown command, the bitmap is disposed before
            // rethrowing.
            try
            {
                using var g = Graphics.FromImage(image);

                g.Clear(Color.Transparent);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // Coordinates below are 16-grid units: size 32 doubles each unit and size 24 gives
                // 1.5 pixels per unit.
                g.ScaleTransform(size / 16F, size / 16F);
                // The stroke width is in grid units too, so it grows with size: 1.25 units are 2.5
                // pixels at size 32.
                using var pen = new Pen(color, 1.25f)
                {
                    StartCap = LineCap.Round,
                    EndCap = LineCap.Round,
                    LineJoin = LineJoin.Round,
                };
                using var fill = new SolidBrush(color);

                PointF[] folder;
                switch (command)
                {
                    // Four commands share the page-with-lines shape.
                    case "ScriptExamples":
                    case "Program":
                    case "File":
                    case "NewFile":
                        g.DrawRectangle(pen, 3.5F, 1, 9, 14);
                        g.DrawLine(pen, 5.5F, 5, 10.5F, 5);
                        g.DrawLine(pen, 5.5F, 8, 10.5F, 8);
                        g.DrawLine(pen, 5.5F, 11, 8.5F, 11);
                        break;

                    case "Folder":
                    case "NewFolder":
                        folder = new PointF[]
                        {
                            new(1, 4), new(6, 4), new(8, 6), new(15, 6), new(15, 13), new(1, 13),
                        };
                        // The folder ignores the requested colour except in high contrast, where
                        // it fills with the window colour and outlines in the requested colour;
                        // this outline pen has the default width, not 1.25.
                        using (var brush = new SolidBrush(SystemInformation.HighContrast ? SystemColors.Window : SystemColors.Info))
                        using (var outline = new Pen(SystemInformation.HighContrast ? color : SystemColors.ControlDarkDark))
                        {
                            g.FillPolygon(brush, folder);
                            g.DrawPolygon(outline, folder);
                        }
                        break;

                    case "Save":
                        DrawDisk(g, pen, 0, 0, 1);
                        break;

                    case "SaveAll":
                        // SaveAll draws a back rectangle, then a disk shrunk to 0.75 and moved
                        // down 4 units so it overlaps.
                        g.DrawRectangle(pen, 5.5F, 1, 9, 10);
                        DrawDisk(g, pen, 0, 4, .75F);
                        break;

                    case "RunMain":
                        g.FillPolygon(fill, new PointF[]
                        {
                            new(4, 2), new(13, 8), new(4, 14),
                        });
                        break;

                    case "Stop":
                        g.FillRectangle(fill, 3, 3, 10, 10);
                        break;

                    case "ExportProgram":
                        g.DrawLines(pen, new PointF[]
                        {
                            new(7, 4), new(2, 4), new(2, 14),
                            new(12, 14), new(12, 9),
                        });
                        // The line runs to the top-right corner, and the two lines after it form
                        // the head at (14,2).
                        Arrow(g, pen, 7, 9, 14, 2);
                        g.DrawLine(pen, 9, 2, 14, 2);
                        g.DrawLine(pen, 14, 2, 14, 7);
                        break;

                    case "ImportProgram":
                        g.DrawLines(pen, new PointF[]
                        {
                            new(7, 4), new(2, 4), new(2, 14),
                            new(12, 14), new(12, 9),
                        });
                        // Drawn toward (7,9), where the two following lines meet to form the head.
                        Arrow(g, pen, 14, 2, 7, 9);
                        g.DrawLine(pen, 7, 4, 7, 9);
                        g.DrawLine(pen, 7, 9, 12, 9);
                        break;

                    case "CloseTab":
                        g.DrawLine(pen, 4, 4, 12, 12);
                        g.DrawLine(pen, 12, 4, 4, 12);
                        break;

                    case "Undo":
                        g.DrawLines(pen, new PointF[] { new(6, 3), new(2, 7), new(6, 11) });
                        // The curve starts at the arrow's tip at (2,7) and bends back down to
                        // (12,13).
                        g.DrawBezier(pen, 2, 7, 12, 5, 15, 8, 12, 13);
                        break;

                    case "Redo":
                        g.DrawLines(pen, new PointF[] { new(10, 3), new(14, 7), new(10, 11) });
                        g.DrawBezier(pen, 14, 7, 4, 5, 1, 8, 4, 13);
                        break;

                    case "Find":
                        g.DrawEllipse(pen, 1.5F, 1.5F, 9, 9);
                        g.DrawLine(pen, 9.5F, 9.5F, 14, 14);
                        break;

                    case "Replace":
                        g.DrawLine(pen, 2, 5, 13, 5);
                        g.DrawLine(pen, 10, 2, 13, 5);
                        g.DrawLine(pen, 13, 5, 10, 8);
                        g.DrawLine(pen, 14, 11, 3, 11);
                        g.DrawLine(pen, 6, 8, 3, 11);
                        g.DrawLine(pen, 3, 11, 6, 14);
                        break;

                    case "Complete":
                        g.DrawLines(pen, new PointF[] { new(2, 12), new(5, 3), new(8, 12) });
                        g.DrawLine(pen, 3.5F, 8, 6.5F, 8);
                        g.DrawLines(pen, new PointF[] { new(9, 10), new(11, 12), new(14, 7) });
                        break;

                    default:
                        throw new ArgumentException("Unknown script command image.", nameof(command));
                }

                return image;
            }
            catch
            {
                image.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Draws one straight line only; callers add any head themselves.
        /// </summary>
        private static void Arrow(Graphics g, Pen pen, float x1, float y1, float x2, float y2) => g.DrawLine(pen, x1, y1, x2, y2);

        /// <summary>
        /// The disk's own offset and scale are applied on top of the size scaling, then removed by
        /// restoring the saved state. Points are scaled first, then offset: for SaveAll the corner
        /// (2,1.5) becomes (1.5,1.125), then (1.5,5.125).
        /// </summary>
        private static void DrawDisk(Graphics g, Pen pen, float x, float y, float scale)
        {
            var state = g.Save();
            g.TranslateTransform(x, y);
            g.ScaleTransform(scale, scale);
            g.DrawRectangle(pen, 2, 1.5F, 11, 12.5F);
            g.DrawRectangle(pen, 4, 1.5F, 6, 4.5F);
            g.DrawRectangle(pen, 4, 9, 7, 5);
            g.Restore(state);
        }
    }
}
