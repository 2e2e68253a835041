// Stand-in for DirectShowLib.DES's IMediaDet and the DirectShow Editing Services media detector
// (qedit.dll's MediaDet): stream types, frame rate, length and frame size from the file's headers.
// Being no decoder, GetBitmapBits hands back a blank (black) frame of the asked size.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace DirectShowLib.DES
{
	public interface IMediaDet
	{
		int get_OutputStreams(out int pVal);
		int put_CurrentStream(int newVal);
		int get_StreamLength(out double pVal);
		int put_Filename(string newVal);
		int GetBitmapBits(double StreamTime, out int pBufferSize, IntPtr pBuffer, int Width, int Height);
		int get_StreamMediaType(AMMediaType pVal);
		int get_FrameRate(out double pVal);
	}

	public class MediaDet : IMediaDet
	{
		List<StreamInfo> streams = new List<StreamInfo>();
		int current;

		StreamInfo Current { get { return current < streams.Count ? streams[current] : null; } }

		public int put_Filename(string newVal)
		{
			current = 0;
			return MediaFile.Read(newVal, out streams);
		}

		public int get_OutputStreams(out int pVal)
		{
			pVal = streams.Count;
			return HR.S_OK;
		}

		public int put_CurrentStream(int newVal)
		{
			if (newVal < 0 || newVal >= streams.Count) return HR.E_INVALIDARG;
			current = newVal;
			return HR.S_OK;
		}

		public int get_StreamMediaType(AMMediaType pVal)
		{
			StreamInfo s = Current;
			if (s == null || pVal == null) return HR.E_INVALIDARG;
			pVal.majorType = s.Major;
			pVal.subType = s.Sub;
			// Only video streams get a format block here: a VIDEOINFOHEADER with just the frame
			// time, size and compression set. The real detector also gives audio streams a
			// WAVEFORMATEX format block.
			if (s.Major == MediaType.Video)
			{
				var vih = new VideoInfoHeader { AvgTimePerFrame = s.Rate > 0 ? (long)(1e7 / s.Rate) : 0 };
				vih.BmiHeader.Size = Marshal.SizeOf(typeof(BitmapInfoHeader));
				vih.BmiHeader.Width = s.Width;
				vih.BmiHeader.Height = s.Height;
				vih.BmiHeader.Compression = BitConverter.ToInt32(s.Sub.ToByteArray(), 0);
				pVal.formatSize = Marshal.SizeOf(typeof(VideoInfoHeader));
				pVal.formatPtr = Marshal.AllocCoTaskMem(pVal.formatSize);
				Marshal.StructureToPtr(vih, pVal.formatPtr, false);
			}
			return HR.S_OK;
		}

		public int get_FrameRate(out double pVal)
		{
			StreamInfo s = Current;
			pVal = s != null && s.Major == MediaType.Video ? s.Rate : 0;
			return s == null ? HR.E_INVALIDARG : s.Major == MediaType.Video ? HR.S_OK : HR.VFW_E_INVALIDMEDIATYPE;
		}

		public int get_StreamLength(out double pVal)
		{
			StreamInfo s = Current;
			pVal = s == null ? 0 : s.Seconds;
			return s == null ? HR.E_INVALIDARG : HR.S_OK;
		}

		/// <summary>A BITMAPINFOHEADER and 24-bit bottom-up DIB rows; with no buffer, only the size needed.</summary>
		public int GetBitmapBits(double StreamTime, out int pBufferSize, IntPtr pBuffer, int Width, int Height)
		{
			StreamInfo s = Current;
			int header = Marshal.SizeOf(typeof(BitmapInfoHeader)), stride = (Width * 3 + 3) & ~3;
			pBufferSize = header + stride * Height;
			if (s == null || Width <= 0 || Height <= 0 || StreamTime < 0 || StreamTime > s.Seconds) return HR.E_INVALIDARG;
			if (s.Major != MediaType.Video) return HR.VFW_E_INVALIDMEDIATYPE;
			if (pBuffer == IntPtr.Zero) return HR.S_OK;
			var bih = new BitmapInfoHeader { Size = header, Width = Width, Height = Height, Planes = 1, BitCount = 24, ImageSize = stride * Height };
			Marshal.StructureToPtr(bih, pBuffer, false);
			Marshal.Copy(new byte[stride * Height], 0, pBuffer + header, stride * Height);
			return HR.S_OK;
		}
	}
}
