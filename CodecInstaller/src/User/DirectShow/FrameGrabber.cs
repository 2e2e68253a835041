using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using DirectShowLib;
using DirectShowLib.DES;

namespace User.DirectShow
{
	/// <summary>
	/// Frame rate, frame count and still images of a video file's first video stream, taken
	/// through DirectShow Editing Services' media detector (DirectShowLib.DES.MediaDet).
	/// </summary>
	public class FrameGrabber
	{
		IMediaDet mediaDet;
		int larghezza;
		int altezza;
		double frameRate;
		int frameCount;

		public double FrameRate
		{
			get { return frameRate; }
		}

		public int FrameCount
		{
			get { return frameCount; }
		}

		/// <summary>
		/// Opens the file and selects its first video stream; throws COMException when the file can't
		/// be read and ArgumentException when it has no video stream.
		/// </summary>
		public FrameGrabber(string file)
		{
			mediaDet = (IMediaDet)new MediaDet();
			DsError.ThrowExceptionForHR(mediaDet.put_Filename(file));

			int streams;
			DsError.ThrowExceptionForHR(mediaDet.get_OutputStreams(out streams));
			for (int i = 0; i < streams; i++)
			{
				DsError.ThrowExceptionForHR(mediaDet.put_CurrentStream(i));
				AMMediaType mt = new AMMediaType();
				DsError.ThrowExceptionForHR(mediaDet.get_StreamMediaType(mt));
				try
				{
					if (mt.majorType != MediaType.Video || mt.formatPtr == IntPtr.Zero)
					{
						continue;
					}
					VideoInfoHeader vih = (VideoInfoHeader)Marshal.PtrToStructure(mt.formatPtr, typeof(VideoInfoHeader));
					larghezza = vih.BmiHeader.Width;
					altezza = vih.BmiHeader.Height;
				}
				finally
				{
					DsUtils.FreeAMMediaType(mt);
				}

				double length;
				DsError.ThrowExceptionForHR(mediaDet.get_FrameRate(out frameRate));
				DsError.ThrowExceptionForHR(mediaDet.get_StreamLength(out length));
				frameCount = (int)Math.Round(length * frameRate);
				return;
			}
			throw new ArgumentException("The file has no video stream.", "file");
		}

		/// <summary>
		/// The image of a frame (0 to FrameCount - 1); ArgumentOutOfRangeException for another index.
		/// FrameCount gives the last frame, as FramesViewerForm moves an index one on at some rates.
		/// </summary>
		public Bitmap GetImage(int frame)
		{
			if (frame == frameCount)
				frame--;
			if (frame < 0 || frame >= frameCount || frameRate <= 0)
			{
				throw new ArgumentOutOfRangeException("frame", frame, "The file has " + frameCount + " frames.");
			}

			// The buffer holds a BITMAPINFOHEADER and then 24-bit rows, bottom row first.
			int size;
			DsError.ThrowExceptionForHR(mediaDet.GetBitmapBits(frame / frameRate, out size, IntPtr.Zero, larghezza, altezza));
			IntPtr buffer = Marshal.AllocCoTaskMem(size);
			try
			{
				DsError.ThrowExceptionForHR(mediaDet.GetBitmapBits(frame / frameRate, out size, buffer, larghezza, altezza));
				int header = Marshal.ReadInt32(buffer);
				int stride = (larghezza * 3 + 3) & ~3;
				byte[] riga = new byte[stride];

				Bitmap img = new Bitmap(larghezza, altezza, PixelFormat.Format24bppRgb);
				BitmapData data = img.LockBits(new Rectangle(0, 0, larghezza, altezza), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
				try
				{
					for (int y = 0; y < altezza; y++)
					{
						Marshal.Copy(buffer + header + (altezza - 1 - y) * stride, riga, 0, stride);
						Marshal.Copy(riga, 0, data.Scan0 + y * data.Stride, larghezza * 3);
					}
				}
				finally
				{
					img.UnlockBits(data);
				}
				return img;
			}
			finally
			{
				Marshal.FreeCoTaskMem(buffer);
			}
		}
	}
}
