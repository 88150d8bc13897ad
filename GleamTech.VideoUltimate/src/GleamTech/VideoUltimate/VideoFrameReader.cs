using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using VideoEngine;

namespace GleamTech.VideoUltimate
{
	/// <summary>
	/// Provides access to read and decode video frames using FFmpeg.
	/// </summary>
	[SuppressMessage("ReSharper", "ConvertToUsingDeclaration")]
	public unsafe partial class VideoFrameReader : IEnumerable<Bitmap>, IDisposable
	{
		/// <summary>
		/// The delegates are kept here so they stay referenced while the native AVIO context can
		/// still call them. A collected delegate would leave native code calling into freed memory.
		/// </summary>
		private class FrameReaderState
		{
			// ReSharper disable once NotAccessedField.Local
			public avio_alloc_context_read_packet readPacketCallback;

			// ReSharper disable once NotAccessedField.Local
			public avio_alloc_context_seek seekCallback;


			public AVIOContext* avioContext;

			public AVFormatContext* formatContext;

			public AVStream* stream;

			public AVCodecContext* codecContext;

			public AVPacket* packet;

			public AVFrame* frame;

			public SwsContext* swsContext;

			/// <summary>
			/// These hold the output buffer for sws_scale. SetFrameSize reallocates it, and Dispose
			/// frees it.
			/// </summary>
			public byte_ptrArray4 dataPointers;

			public int_array4 lineSizes;


			/// <summary>
			/// BGR24 memory order matches GDI+ Format24bppRgb, which stores each pixel as B, G, R.
			/// </summary>
			public const AVPixelFormat DefaultPixelFormat = AVPixelFormat.AV_PIX_FMT_BGR24;
		}

		private const int AvioBufferSize = 32768; // 32k
		/// <summary>
		/// Alignment for av_image_alloc means lineSizes[0] can exceed width * 3.
		/// </summary>
		private const int BufferAlignSize = 32;
		/// <summary>
		/// The read loop runs while i &lt;= this value, so up to 1001 packets are read before
		/// giving up.
		/// </summary>
		private const int MaxDecodeAttempts= 1000;

		private readonly bool _overlayWatermark;
		private readonly string _path;
		private readonly Stream _stream;

		private int _frameWidth;
		private int _frameHeight;
		private bool _read;
		private bool _endOfFile;
		private bool _disposed;
		private readonly FrameReaderState _state;


		/// <summary>
		/// Rethrowing from the static constructor makes every later use of this type fail with
		/// TypeInitializationException.
		/// </summary>
		static VideoFrameReader()
		{
			// Required initialization for handling media files with FFmpeg libraries.
			// Also ensures the related shared libraries found as expected.

			try
			{
				// avoid general JIT compiler optimization to catch the DllNotFoundException 
				Initialize();
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.TraceError("VideoEngine Initialize Error: " + ex);
				throw;
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void Initialize()
		{
			// This throws PlatformNotSupportedException on non-Windows before any native call is
			// made.
			VideoUltimateConfiguration.CheckPlatformSupport();

			VE.RootPath = string.Empty; // will prevent loading assemblies from wrong folder for wrong platform
			VE.avformat_network_init();
		}

		private VideoFrameReader(VideoUltimateConfiguration configuration)
		{
			if (configuration == null)
				configuration = VideoUltimateConfiguration.Current;

			// This is read once, so a reader keeps the same watermark setting for its lifetime.
			_overlayWatermark = configuration.HasValidLicense();

			_state = new FrameReaderState();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VideoFrameReader"/> class with specified file path.
		/// </summary>
		/// <param name="videoPath">Path of the video.</param>
		/// <param name="configuration">The configuration that will be used instead of the current one.</param>
		public VideoFrameReader(string videoPath, VideoUltimateConfiguration configuration = null)
			: this(configuration)
		{
			_path = videoPath;
			_state.formatContext = VE.avformat_alloc_context();

			Load();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VideoFrameReader"/> class with specified stream.
		/// </summary>
		/// <param name="videoStream">The video stream.</param>
		/// <param name="configuration">The configuration that will be used instead of the current one.</param>
		/// <exception cref="ArgumentException">Stream should be seekable.</exception>
		public VideoFrameReader(Stream videoStream, VideoUltimateConfiguration configuration = null)
			: this(configuration)
		{
			// The custom IO seek callback needs Seek and Length.
			if (!videoStream.CanSeek)
				throw new ArgumentException("Stream should be seekable.", nameof(videoStream));

			_stream = videoStream;

			// FFmpeg may replace this buffer, so Dispose frees avioContext->buffer rather than
			// this pointer.
			var buffer = (byte*)VE.av_malloc(AvioBufferSize);

			_state.readPacketCallback = ReadPacket;
			_state.seekCallback = Seek;

			// A write flag of 0 makes this context read-only. No opaque pointer is needed because
			// the callbacks are instance methods that use _stream.
			_state.avioContext = VE.avio_alloc_context(
				buffer,
				AvioBufferSize,
				0,
				null,
				_state.readPacketCallback,
				(avio_alloc_context_write_packet)null,
				_state.seekCallback);

			_state.formatContext = VE.avformat_alloc_context();
			_state.formatContext->pb = _state.avioContext;
			// CUSTOM_IO stops avformat_close_input from freeing pb, which is why Dispose frees the
			// AVIO context itself.
			_state.formatContext->flags |= VE.AVFMT_FLAG_CUSTOM_IO;

			Load();
		}

		/// <summary>
		/// Gets the video duration.
		/// </summary>
		public TimeSpan Duration { get; private set; }

		/// <summary>
		/// Gets the metadata.
		/// </summary>
		public Dictionary<string, string> Metadata { get; private set; }

		/// <summary>
		/// Gets the width in pixels, of the loaded video.
		/// </summary>
		public int Width { get; private set; }

		/// <summary>
		/// Gets the height in pixels, of the loaded video.
		/// </summary>
		public int Height { get; private set; }

		/// <summary>
		/// Gets the name of the codec implementation.
		/// </summary>
		public string CodecName { get; private set; }

		/// <summary>
		/// Gets the description of the codec
		/// </summary>
		public string CodecDescription { get; private set; }

		/// <summary>
		/// Gets the fourcc code of the codec.
		/// </summary>
		public string CodecTag { get; private set; }

		/// <summary>
		/// Gets the average bitrate. 
		/// </summary>
		public int BitRate { get; private set; }

		/// <summary>
		/// Gets the frame rate in frames per second.
		/// </summary>
		public double FrameRate { get; private set; }

		/// <summary>
		/// Gets the current frame number.
		/// </summary>
		public int CurrentFrameNumber { get; private set; }


		/// <summary>
		/// Reads the next video frame.
		/// Returns false when frame is not readable (for example meta data) and expects another call to Read method.
		/// </summary>
		/// <returns>The frame is read succcessfully.</returns>
		/// <exception cref="System.Exception"></exception>
		public bool Read()
		{
			// After end of file, Read stays false without touching FFmpeg until a successful Seek
			// clears the flag.
			if (_endOfFile)
				return false;

			_read = false;

			// The packet and frame are allocated on first use and reused for every later read.
			if (_state.packet == null)
				_state.packet = VE.av_packet_alloc();

			if (_state.frame == null)
				_state.frame = VE.av_frame_alloc();

			int ret = 0;

			// Each pass sends one video packet, then asks for a frame. EAGAIN from receive means
			// the decoder needs more input, so another packet is read.
			do
			{
				try
				{
					// packet iteration is successively added because some files are failing decoding:
					// https://stackoverflow.com/a/9475001

					for (int i = 0; i <= MaxDecodeAttempts; i++)
					{
						// Find the first packet of the video stream
						ret = VE.av_read_frame(_state.formatContext, _state.packet);

						if (ret == VE.AVERROR_EOF)
						{
							_endOfFile = true;
							return false;
						}

						// Packets from other streams, such as audio, are skipped, along with their
						// read errors.
						var isVideoStreamPacket = _state.packet->stream_index == _state.stream->index;

						if (ret < 0 && isVideoStreamPacket)
							throw new Exception(
								$"Could not read video frame at {TransformFFmpegTimeStamp(_state.packet->pts, _state.stream->time_base)}.\n{(ToErrorString(ret))}");

						if (isVideoStreamPacket)
							break;
					}

					// If every attempt is used up, the last packet still belongs to another
					// stream.
					if (_state.packet->stream_index != _state.stream->index)
						throw new Exception(
							$"Could not read any video frames until {TransformFFmpegTimeStamp(_state.packet->pts, _state.stream->time_base)} after {MaxDecodeAttempts} attempts.\n{(ToErrorString(ret))}");

					// Supply raw packet data as input to a decoder
					ret = VE.avcodec_send_packet(_state.codecContext, _state.packet);

					// EAGAIN from send is not treated as an error here.
					if (ret < 0 && ret != VE.AVERROR<int>(VE.EAGAIN))
						throw new Exception(
							$"Could not decode video frame at {TransformFFmpegTimeStamp(_state.packet->pts, _state.stream->time_base)}.\n{(ToErrorString(ret))}");
				}
				finally
				{
					// av_read_frame gives a new reference each time, so it is released here even
					// on the early EOF return or a throw.
					VE.av_packet_unref(_state.packet);
				}

				// Return decoded output data (into a frame) from a decoder
				ret = VE.avcodec_receive_frame(_state.codecContext, _state.frame);
			} while (ret == VE.AVERROR<int>(VE.EAGAIN));

			// Any code other than EAGAIN that is below zero ends in the exception below, so Read
			// returns false only at end of file.
			_read = ret >= 0;
			CurrentFrameNumber = _state.frame->coded_picture_number;

			if (!_read)
				throw new Exception($"Could not decode video frame {CurrentFrameNumber} at {TransformFFmpegTimeStamp(_state.packet->pts, _state.stream->time_base)}.\n{(ToErrorString(ret))}");

			return _read;
		}

		private static string ToErrorString(int error)
		{
			const int messageLength = 1024;

			// av_strerror writes nul-terminated text into at most 1024 bytes.
			var message = stackalloc byte[messageLength];
			VE.av_strerror(error, message, messageLength);


			return Marshal.PtrToStringAnsi((IntPtr)message);
		}

		/// <summary>
		/// Seeks to a frame between specified time frame.
		/// </summary>
		/// <param name="timeInSeconds">The frame time in seconds.</param>
		/// <returns>Seeking succeeded.</returns>
		public bool Seek(double timeInSeconds)
		{
			// http://ffmpeg.org/doxygen/3.0/group__lavf__decoding.html#ga3b40fc8d2fda6992ae6ea2567d71ba30

			var timestamp =
				(long) timeInSeconds == (long) Duration.TotalSeconds
					? _state.stream->duration > 0 ? _state.stream->duration : (long) _state.formatContext->duration
					: _state.stream->start_time + (long) (timeInSeconds / VE.av_q2d(_state.stream->time_base));

			// The timestamp is in stream time_base ticks from start_time. For example, 2.5 s at
			// 1/90000 with start 0 gives 225000. When the whole seconds equal Duration, it targets
			// the stream duration, or the container duration if the stream's is not positive.
			// BACKWARD lands on the keyframe at or before the target.
			if (VE.av_seek_frame(
					_state.formatContext,
					_state.stream->index,
					timestamp,
					VE.AVSEEK_FLAG_BACKWARD) < 0)
				return false;

			// Flushing drops frames the decoder buffered from the old position.
			VE.avcodec_flush_buffers(_state.codecContext);

			// After a seek, GetFrame needs a fresh Read, and reading can resume even if end of
			// file was reached.
			_read = false;
			_endOfFile = false;

			return true;
		}

		/// <summary>
		/// Seeks to a frame between specified time frame.
		/// </summary>
		/// <param name="timePosition">The frame time.</param>
		/// <returns>
		/// Seeking succeeded.
		/// </returns>
		public bool Seek(TimeSpan timePosition)
		{
			return Seek(timePosition.TotalSeconds);
		}

		/// <summary>
		/// Gets last frame read from the video.
		/// </summary>
		/// <returns>The read frame.</returns>
		/// <exception cref="Exception">End of file is reached.
		/// or
		/// Frame is not ready, call Read method first.</exception>
		public Bitmap GetFrame()
		{
			if (_endOfFile)
				throw new Exception("End of file is reached.");

			if (!_read)
				throw new Exception("Frame is not ready, call Read method first.");

			// When no size was set, frames come out at native size.
			if (_state.swsContext == null)
				SetFrameSize(Width, Height);

			// The full native height is always scaled, and only the destination size changes.
			VE.sws_scale(
				_state.swsContext,
				_state.frame->data.ToArray(),
				_state.frame->linesize.ToArray(),
				0,
				Height,
				_state.dataPointers,
				_state.lineSizes);


			Bitmap bitmap;

			// bmp only wraps the native buffer, which the next sws_scale overwrites and
			// SetFrameSize or Dispose frees. The returned bitmap is a separate clone owned by the
			// caller.
			using (var bmp = new Bitmap(_frameWidth, _frameHeight, _state.lineSizes[0u], PixelFormat.Format24bppRgb, (IntPtr)_state.dataPointers[0u]))
				bitmap = CloneBitmap(bmp);

			if (_overlayWatermark)
				using (var graphics = Graphics.FromImage(bitmap))
				{
					var appName = VideoUltimateConfiguration.AssemblyInfo.Product;

					// A font size of 0 with ratio 10 gives a height/10 font, so 360 px gives 36
					// px, placed top-left with an automatic margin.
					graphics.DrawTextOverlay(appName, 0, 0, 0, true, false, false, 10);
				}

			return bitmap;
		}

		/// <summary>
		/// Sets the size of the read frames.
		/// </summary>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// width
		/// or
		/// height
		/// </exception>
		/// <exception cref="System.ArgumentException">Width and height cannot be zero at the same time.</exception>
		/// <exception cref="System.Exception"></exception>
		public void SetFrameSize(int width, int height)
		{
			if (width < 0)
				throw new ArgumentOutOfRangeException(nameof(width), width, "Width cannot be a negative integer.");

			if (height < 0)
				throw new ArgumentOutOfRangeException(nameof(height), height, "Height cannot be a negative integer.");

			if (width == 0 && height == 0)
				throw new ArgumentException("Width and height cannot be zero at the same time.");

			// A zero side keeps the aspect ratio, multiplying before the integer division. For
			// 1920x1080 with height 300, width is 300 * 1920 / 1080 = 533. Each side is at least
			// 1.
			_frameWidth = width == 0 ? height * Width / Height : width;
			if (_frameWidth < 1)
				_frameWidth = 1;

			_frameHeight = height == 0 ? width * Height / Width : height;
			if (_frameHeight < 1)
				_frameHeight = 1;


			// When the codec reports no pixel format, the source is assumed to be BGR24.
			var srcPixelFormat = _state.codecContext->pix_fmt;
			if (srcPixelFormat == AVPixelFormat.AV_PIX_FMT_NONE)
				srcPixelFormat = AVPixelFormat.AV_PIX_FMT_BGR24;

			// rescale or change color to bitmap format
			if (_state.swsContext != null)
				VE.sws_freeContext(_state.swsContext);

			// The source is always the native Width by Height.
			_state.swsContext = VE.sws_getContext(
				Width,
				Height,
				srcPixelFormat,
				_frameWidth,
				_frameHeight,
				FrameReaderState.DefaultPixelFormat,
				VE.SWS_BICUBIC,
				null,
				null,
				null);

			if (_state.swsContext == null)
				throw new Exception("Could not initialize the frame scale/color conversion context.");

			// release previous buffers
			for (uint i = 0u; i < byte_ptrArray4.Size; i++)
				VE.av_free(_state.dataPointers[i]);

			// These are cleared so no freed pointer is kept.
			_state.dataPointers = default(byte_ptrArray4);
			_state.lineSizes = default(int_array4);

			VE.av_image_alloc(
				ref _state.dataPointers,
				ref _state.lineSizes,
				_frameWidth,
				_frameHeight,
				FrameReaderState.DefaultPixelFormat,
				BufferAlignSize);
		}


		/// <summary>
		/// Sets size of read frames for fitting to specified max size.
		/// </summary>
		/// <param name="maxSize">The maximum size.</param>
		/// <exception cref="System.ArgumentOutOfRangeException">maxSize</exception>
		public void SetFrameSize(int maxSize)
		{
			if (maxSize < 0)
				throw new ArgumentOutOfRangeException(nameof(maxSize), maxSize, "MaxSize cannot be a negative integer.");

			// A maxSize of 0 means native size.
			if (maxSize == 0)
			{
				SetFrameSize(Width, Height);
				return;
			}

			// Landscape video limits width, and square or portrait video limits height. For
			// 1920x1080 with 320 that gives 320x180.
			if (Width > Height)
				SetFrameWidth(maxSize);
			else
				SetFrameHeight(maxSize);
		}

		/// <summary>
		/// Sets the width of read frames.
		/// </summary>
		/// <param name="width">The width.</param>
		public void SetFrameWidth(int width)
		{
			SetFrameSize(width, 0);
		}

		/// <summary>
		/// Sets the height of read frames.
		/// </summary>
		/// <param name="height">The height.</param>
		public void SetFrameHeight(int height)
		{
			SetFrameSize(0, height);
		}

		/// <summary>
		/// Returns an enumerator that iterates through the video frames reading at each iteration.
		/// </summary>
		/// <returns>
		/// An enumerator that can be used to iterate through the collection.
		/// </returns>
		public IEnumerator<Bitmap> GetEnumerator()
		{
			// Read returns false only at end of file, so decode errors surface as exceptions from
			// the enumeration. Each yielded bitmap belongs to the caller.
			while (Read())
				yield return GetFrame();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}


		/// <summary>
		/// Releases used resources.
		/// </summary>
		[SuppressMessage("ReSharper", "PossibleNullReferenceException")]
		public void Dispose()
		{
			if (_disposed)
				return;

			// https://ffmpeg.org/doxygen/2.6/doc_2examples_2decoding_encoding_8c-example.html#a30
			if (_state.swsContext != null)
				VE.sws_freeContext(_state.swsContext);

			// The stream passed to the constructor is not disposed here, so the caller still owns
			// it.
			for (uint i = 0u; i < byte_ptrArray4.Size; i++)
				VE.av_free(_state.dataPointers[i]);

			if (_state.frame != null)
			{
				var avFrame = _state.frame;
				VE.av_frame_free(&avFrame);
			}

			if (_state.packet != null)
			{
				VE.av_packet_unref(_state.packet);
				VE.av_free(_state.packet);
			}

			if (_state.codecContext != null)
			{
				var avCodecContext = _state.codecContext;
				VE.avcodec_free_context(&avCodecContext);
			}

			if (_state.formatContext != null)
			{
				var formatContext = _state.formatContext;
				VE.avformat_close_input(&formatContext);
			}

			// This runs after avformat_close_input, which leaves pb alone under CUSTOM_IO.
			if (_state.avioContext != null)
			{
				VE.av_free(_state.avioContext->buffer);
				VE.av_free(_state.avioContext);
			}

			_disposed = true;
		}



		/// <summary>
		/// The value is in AV_TIME_BASE units, and 90500000 gives 90.5 s. Negative values,
		/// including AV_NOPTS_VALUE, become 0.
		/// </summary>
		[SuppressMessage("ReSharper", "ParameterHidesMember")]
		private static TimeSpan TransformFFmpegTimeStamp(long value)
		{
			if (value < 0)
				value = 0;

			return TimeSpan.FromSeconds(value / (double)VE.AV_TIME_BASE);
		}

		[SuppressMessage("ReSharper", "ParameterHidesMember")]
		private static TimeSpan TransformFFmpegTimeStamp(long value, AVRational timeBase)
		{
			if (value < 0)
				value = 0;

			return TimeSpan.FromSeconds(value * VE.av_q2d(timeBase));
		}

		[SuppressMessage("ReSharper", "ParameterHidesMember")]
		private static double Round(AVRational value)
		{
			var returnValue = VE.av_q2d(value);

			// This floors to 3 decimals: 30000/1001 = 29.97002997 gives 29.97.
			return Math.Floor(returnValue * 1000.0) / 1000.0;
		}

		[SuppressMessage("ReSharper", "ParameterHidesMember")]
		private static string FourCCToString(uint value)
		{
			if (value == 0)
				return "";

			// The first character sits in the lowest byte. Bytes outside ASCII decode as '?'.
			var data = new[]
			{
				Convert.ToByte(value & 0xFF),
				Convert.ToByte(value >> 8 & 0xFF),
				Convert.ToByte(value >> 16 & 0xFF),
				Convert.ToByte(value >> 24 & 0xFF)
			};

			return Encoding.ASCII.GetString(data);
		}

		[SuppressMessage("ReSharper", "ParameterHidesMember")]
		private static Dictionary<string, string> CreateMetaData(AVDictionary* dict)
		{
			// Keys are case-insensitive, so keys differing only in case collapse and the last one
			// wins.
			var metaData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

			var count = VE.av_dict_count(dict);

			const int flags = VE.AV_DICT_IGNORE_SUFFIX;
			AVDictionaryEntry* tag = null;

			for (var i = 0; i < count; i++)
			{
				// An empty key with IGNORE_SUFFIX matches every entry, and passing the previous
				// tag moves to the next one.
				tag = VE.av_dict_get(dict, "", tag, flags);

				var key = new string((sbyte*)tag->key);
				var value = new string((sbyte*)tag->value);

				metaData[key] = value;
			}


			return metaData;
		}

		[SuppressMessage("ReSharper", "ParameterHidesMember")]
		private int ReadPacket(void* opaque, byte* buffer, int bufferSize)
		{
			// http://stackoverflow.com/a/25857797

			byte[] data = new byte[bufferSize];

			int numberOfBytesRead = _stream.Read(data, 0, bufferSize);

			// The returned count tells FFmpeg how many of these bytes are valid.
			Marshal.Copy(data, 0, (IntPtr)buffer, bufferSize);

			if (numberOfBytesRead > 0)
				return numberOfBytesRead;

			// Stream.Read returning 0 means end of stream.
			return VE.AVERROR_EOF;
		}

		[SuppressMessage("ReSharper", "ParameterHidesMember")]
		private long Seek(void* opaque, long offset, int whence)
		{
			// AVSEEK_SIZE asks for the total size instead of a move.
			if (whence == VE.AVSEEK_SIZE)
				return _stream.Length;

			// SEEK_SET, SEEK_CUR and SEEK_END are 0, 1 and 2, which match SeekOrigin Begin,
			// Current and End.
			return _stream.Seek(offset, (SeekOrigin)whence);
		}

		private static Bitmap CloneBitmap(Bitmap original)
		{
			var clone = (Bitmap)original.Clone();

			var rect = new Rectangle(0, 0, clone.Width, clone.Height);
			// The clone's pixels are locked once here, while bmp and the native buffer are still
			// alive.
			BitmapData data = clone.LockBits(rect, ImageLockMode.ReadOnly, clone.PixelFormat);

			clone.UnlockBits(data);

			return clone;
		}
	}
}
