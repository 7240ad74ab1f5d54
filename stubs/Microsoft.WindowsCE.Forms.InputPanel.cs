// Stand-in for Microsoft.WindowsCE.Forms.InputPanel, the handheld's on-screen keyboard, which is
// part of the device's system: here Enabled is only kept, no keyboard is shown.
namespace Microsoft.WindowsCE.Forms
{
	public class InputPanel : System.ComponentModel.Component
	{
		public bool Enabled { get; set; }
	}
}
