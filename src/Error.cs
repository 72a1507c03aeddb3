using System;
using System.Windows.Forms;

namespace Logotype
{
	/// <summary>
	/// Shows an exception to the user.
	/// </summary>
	public class Error
	{
		static public void Show(Exception e)
		{
			MessageBox.Show(e.Message, String.Empty, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}
}
