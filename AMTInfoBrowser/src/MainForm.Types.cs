/*
 * Declares helper types for the main form: a struct holding an integer max and min pair, and a
 * delegate that takes one string.
 */
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Deployment.Application;

namespace AMT_Info_Browser
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		public struct DropRange
		{
			public int max;
			public int min;
		}

		//
		// Helper thread stuff
		//

		private delegate void SetTextCallback(string text);
	}
}
