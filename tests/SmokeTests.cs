using System.Windows.Forms;
using Xunit;

namespace Tests
{
	public class SmokeTests
	{
		[Fact]
		public void MessageBoxIsAnswered()
		{
			DialogResult r = DialogResult.None;
			var texts = Dialogs.Run(() => { r = MessageBox.Show("hello", "cap", MessageBoxButtons.YesNo); }, DialogResult.Yes);
			Assert.Equal(DialogResult.Yes, r);
			Assert.Equal(new[] { "hello" }, texts);
		}
	}
}
