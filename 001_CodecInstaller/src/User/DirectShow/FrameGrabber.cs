namespace User.DirectShow
{
	/// <summary>
	/// Grabs a video's frames.
	/// </summary>
	public class FrameGrabber
	{
		public FrameGrabber(string file) { }
		public double FrameRate;
		public int FrameCount;
		public System.Drawing.Bitmap GetImage(int frame) { return null; }
	}
}
