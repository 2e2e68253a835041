namespace CodecInstaller
{
	/// <summary>
	/// Called once for each frame found, with true for a key frame.
	/// </summary>
	public delegate void FrameDetected(bool isKey);
}
