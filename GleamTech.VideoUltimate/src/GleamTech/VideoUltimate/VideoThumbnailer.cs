using System;
using System.Drawing;
using System.IO;
using System.Diagnostics.CodeAnalysis;

namespace GleamTech.VideoUltimate
{
	/// <summary>
	/// Allows generating thumbnails from video file.
	/// </summary>
	/// <remarks>
	/// Usage example:
	///			using (var thumbnailer = new VideoThumbnailer(@"Videos\sample.mp4"))
	///			{
	///				using (var thumbnail = thumbnailer.GenerateThumbnail(300, 0, true))
	///					Assert.True(!thumbnail.IsBlank());
	///			}
	/// </remarks>
	public class VideoThumbnailer : IDisposable
	{
		/// <summary>
		/// The thumbnailer owns this reader and disposes it.
		/// </summary>
		private readonly VideoFrameReader _reader;

		private bool _readFirstFrame;

		/// <summary>
		/// Initializes a new instance of the <see cref="VideoThumbnailer"/> class with specified file path.
		/// </summary>
		/// <param name="videoPath">Path of the video.</param>
		/// <param name="configuration">The configuration that will be used instead of the current one.</param>
		public VideoThumbnailer(string videoPath, VideoUltimateConfiguration configuration = null)
		{
			_reader = new VideoFrameReader(videoPath, configuration);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VideoThumbnailer"/> class with specified stream.
		/// </summary>
		/// <param name="videoStream">The video stream.</param>
		/// <param name="configuration">The configuration that will be used instead of the current.</param>
		public VideoThumbnailer(Stream videoStream, VideoUltimateConfiguration configuration = null)
		{
			_reader = new VideoFrameReader(videoStream, configuration);
		}

		/// <summary>
		/// Generates a thumbnail.
		/// </summary>
		/// <param name="width">The width of thumbnail.</param>
		/// <param name="height">The height of thumbnail.</param>
		/// <param name="overlayDuration">If true, video duration will be drawn to bottom-right corner of the thumbnail.</param>
		/// <param name="fontSize">The font size of duration text in Pixels.</param>
		/// <returns>Thumbnail image.</returns>
		public Bitmap GenerateThumbnail(int width, int height, bool overlayDuration = false, int fontSize = 0)
		{
			// SetFrameSize reallocates the scale buffers on every call.
			_reader.SetFrameSize(width, height);

			return GenerateThumbnailInternal(overlayDuration, fontSize);
		}

		/// <summary>
		/// Generates a thumbnail.
		/// </summary>
		/// <param name="maxSize">Max size of width/height of thumbnail.</param>
		/// <param name="overlayDuration">If true, video duration will be drawn to bottom-right corner of the thumbnail.</param>
		/// <param name="fontSize">The font size.</param>
		/// <returns>Thumbnail image.</returns>
		public Bitmap GenerateThumbnail(int maxSize, bool overlayDuration = false, int fontSize = 0)
		{
			_reader.SetFrameSize(maxSize);

			return GenerateThumbnailInternal(overlayDuration, fontSize);
		}

		[SuppressMessage("ReSharper", "ParameterHidesMember")]
		private Bitmap GenerateThumbnailInternal(bool overlayDuration, int fontSize)
		{
			var thumbnail = GetAnyGoodFrame();

			if (!overlayDuration)
				return thumbnail;

			using (var graphics = Graphics.FromImage(thumbnail))
			{
				// The format is h:mm:ss from one hour up, otherwise m:ss, so 65 min 9 s shows
				// 1:05:09 and 247 s shows 4:07. The h specifier is the Hours component, so days
				// are not shown.
				var durationText = _reader.Duration.TotalHours >= 1
					? $"{_reader.Duration:h\\:mm\\:ss}"
					: $"{_reader.Duration:m\\:ss}";

				// The text is anchored at the bottom-right corner. A fontSize of 0 gives
				// height/20, with a minimum of 12.
				graphics.DrawTextOverlay(durationText, fontSize, thumbnail.Width, thumbnail.Height, true, true, true);
			}

			return thumbnail;
		}

		private Bitmap GetAnyGoodFrame()
		{
			// Later calls rescale the last decoded frame to the new size without reading again.
			if (_readFirstFrame)
			{
				return _reader.GetFrame();
			}


			const int attempt = 20;

			// The first frame is the fallback if no better one is found.
			_reader.Read();

			var image = _reader.GetFrame(); // will try to find a non blank thumb in next frames

			try
			{
				// The scan starts a third into the video and checks at most 20 frames. A frame
				// counts as blank when its spread is under 500000, which is tolerance 5.
				_reader.Seek(_reader.Duration.TotalSeconds / 3);
				var i = 0;
				while (_reader.Read() && i++ < attempt) // scanning for a non blank frame
				{
					var nonBlankFrame = _reader.GetFrame();

					if (!nonBlankFrame.IsBlank(5))
					{
						image.Dispose();

						image = nonBlankFrame;
						break;
					}

					nonBlankFrame.Dispose();
				}
			}
			catch // especially when the video is badly encoded or we are trying to seek to end of the video
			{
			}

			// This is set even when only the first frame was kept, so later calls never scan
			// again.
			_readFirstFrame = true;

			return image;
		}

		/// <summary>
		/// Releases resources used by this instance.
		/// </summary>
		public void Dispose()
		{
			_reader.Dispose();
		}
	}
}
