namespace CodecInstaller
{
	/// <summary>
	/// A panel of the analysis window that can write its content into the report.
	/// </summary>
	public interface IAnalysisPanel
	{
		string CreateReport();
	}
}
