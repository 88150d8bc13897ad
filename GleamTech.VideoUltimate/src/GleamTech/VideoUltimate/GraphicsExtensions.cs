using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace GleamTech.VideoUltimate
{
	/// <summary>
	/// Extensions to manipulate <see cref="Graphics"/> objects.
	/// </summary>
	public static class GraphicsExtensions
	{
		/// <summary>
		/// Draws text with a dark background on a Graphics object.
		/// </summary>
		/// <param name="graphics">The Graphics object that will be drawn.</param>
		/// <param name="text">The text to be drawn.</param>
		/// <param name="fontSize">The font size in Pixels.</param>
		/// <param name="x">The X coordinate of the text.</param>
		/// <param name="y">The Y coordinate of the text.</param>
		/// <param name="autoMargin">If true, x and y coordinates will have automatic margin based on the font size.</param>
		/// <param name="alignRight">If true, position of the text will be right aligned.</param>
		/// <param name="alignBottom">If true, position of the text will be bottom aligned.</param>
		/// <param name="fontSizeRatio">Used to determine size of the font according to graphics size.</param>
		public static void DrawTextOverlay(this Graphics graphics, string text, int fontSize, int x, int y, bool autoMargin = false, bool alignRight = false, bool alignBottom = false, int fontSizeRatio = 20)
		{
			// based on http://stackoverflow.com/a/12379410

			if (fontSize == 0)
			{
				// A fontSize of 0 means the size comes from the visible height. A 600 px high
				// target with ratio 20 gives 30 px, and the size never drops below 12.
				fontSize = (int)(graphics.VisibleClipBounds.Height / fontSizeRatio);
				if (fontSize < 12)
					fontSize = 12;
			}

			using (var textOverlay = graphics.ToBitmap(text, fontSize, Color.Black, Color.White))
			{
				// The margin is a quarter of the font size: 30 px gives 7 px.
				var margin = autoMargin ? (int)(fontSize / 4f) : 0;

				// With right or bottom alignment, x and y mark the far edge of the overlay.
				// Passing the image width and height pins it to that corner.
				var rect = new Rectangle(alignRight ? x - textOverlay.Width - margin : x + margin, 
											alignBottom ? y - textOverlay.Height - margin : y + margin,
											textOverlay.Width, 
											textOverlay.Height);

				using (var imgAttributes = new ImageAttributes())
				{
					// Matrix33 scales alpha, so the whole overlay is drawn at 60% opacity and the
					// frame shows through the dark box.
					imgAttributes.SetColorMatrix(new ColorMatrix { Matrix33 = 0.6f });

					graphics.DrawImage(textOverlay, rect, 0, 0, textOverlay.Width, textOverlay.Height, GraphicsUnit.Pixel, imgAttributes);
				}
			}
		}

		/// <summary>
		/// Draws specified text on a bitmap.
		/// </summary>
		/// <param name="graphics">Original Graphics object used to measure size of the text for creating new bitmap.</param>
		/// <param name="text">The text to be drawn.</param>
		/// <param name="fontSize">The font size in Pixels.</param>
		/// <param name="backgroundColor">The background color.</param>
		/// <param name="textColor">The text color.</param>
		/// <returns>A bitmap containing specified text.</returns>
		private static Bitmap ToBitmap(this Graphics graphics, string text, int fontSize, Color backgroundColor, Color textColor)
		{
			// GraphicsUnit.Pixel makes fontSize a pixel height that does not depend on the
			// target's DPI.
			using (var font = new Font("Arial", fontSize, FontStyle.Bold, GraphicsUnit.Pixel))
			using (var brush = new SolidBrush(textColor))
			using (var format = StringFormat.GenericTypographic)
			{
				format.Alignment = StringAlignment.Center;
				format.LineAlignment = StringAlignment.Center;

				// The text is measured with the caller's Graphics so the box fits the surface it
				// will be drawn on.
				var measured = graphics.MeasureString(text, font, new PointF(0, 0), format);

				var marginX = (int)(fontSize / 4f);
				var marginY = (int)(fontSize / 12f);

				// The margins are added on both sides, plus 1 or 2 px, so truncating the float
				// size does not clip glyphs. A 30 px font gives marginX 7 and marginY 2.
				var bitmap = new Bitmap((int)(measured.Width + marginX * 2) + 1, (int)(measured.Height + marginY * 2) + 2);

				using (var newGraphics = Graphics.FromImage(bitmap))
				{
					newGraphics.SetHighQualityRendering();

					newGraphics.Clear(backgroundColor);

					newGraphics.DrawString(text,
										  font, brush,
										  new RectangleF(0, 0, bitmap.Width, bitmap.Height),
										  format);
				}

				return bitmap;
			}
		}

		/// <summary>
		/// This applies to the surface it is called on, which is the overlay bitmap in this file.
		/// </summary>
		internal static void SetHighQualityRendering(this Graphics graphics)
		{
			graphics.CompositingQuality = CompositingQuality.HighQuality;
			graphics.SmoothingMode = SmoothingMode.HighQuality;
			graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
			graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
		}
	}
}
