/*
 * Shows a localised message box when a property fails to load and returns the user's choice to the
 * caller. A warning gives a Yes/No question box, and an error gives an OK box whose answer can
 * never be Yes. COM exceptions choose between these by comparing their HRESULT with
 * HWarningResult; other exceptions use the type the caller passes.
 */
using System;
using System.Runtime.InteropServices;
using ExtendedInterface.Localization;

namespace PritaRo
{
	public class WarningBox
	{
		//
		// show info in messagebox
		//
		static public System.Windows.Forms.DialogResult Show (ExternalException ex, string name)
		{
			System.Windows.Forms.DialogResult ret = System.Windows.Forms.DialogResult.Cancel;
			// ErrorCode is an int, so the unsigned constant is compared through an unchecked cast.
			if (ex.ErrorCode == unchecked((int)HWarningResult))
				ret = InternalShow (ex, name, MessageType.Warning, 2);
			else
				ret = InternalShow (ex, name, MessageType.Error, 2);
			return ret;
		}
		static public System.Windows.Forms.DialogResult Show (Exception ex, string name, MessageType type)
		{
			return InternalShow (ex, name, type, 2);
		}
		/// <summary>
		/// Defaults describe an error box with OK; only the Warning case switches to the Yes/No
		/// question layout.
		/// </summary>
		protected static System.Windows.Forms.DialogResult InternalShow (Exception ex, string name, MessageType type, int stackLevel)
		{
			// show Messagebox
			string			capStr		= LocalizationManager.Inst.Format (typeof(WarningBox), "PropertyLoadErrorCaption", name);
			string			messageIDX	= "PropertyLoadError";
			System.Windows.Forms.MessageBoxButtons  captionButtons	= System.Windows.Forms.MessageBoxButtons.OK;
			System.Windows.Forms.MessageBoxIcon execType	= System.Windows.Forms.MessageBoxIcon.Error;
			System.Windows.Forms.DialogResult ret = System.Windows.Forms.DialogResult.Cancel;

			switch (type)
			{
				case MessageType.Warning :
					messageIDX	= "PropertyLoadWarning";
					captionButtons	= System.Windows.Forms.MessageBoxButtons.YesNo;
					execType	= System.Windows.Forms.MessageBoxIcon.Question;
					break;
			}

			// The localised text receives a newline and the exception message as its two
			// arguments.
			string errorMessage	= LocalizationManager.Inst.Format (typeof(WarningBox), messageIDX, System.Environment.NewLine, ex.Message);
			ret = System.Windows.Forms.MessageBox.Show(errorMessage, capStr, captionButtons, execType);
			return ret;
		}
		//
		// defines
		//
		#region defines
		public const uint HWarningResult = 0x80043100;
		/// <summary>
		/// Standard HRESULT values for unspecified failure and success, used by CheckTask for its
		/// hr output.
		/// </summary>
		public const uint E_FAIL		 = 0x80004005;
		public const uint S_OK			 = 0x00000000;
		public const uint S_FALSE		 = 0x00000001;
		#endregion
		//
		// utility
		//
		#region enums
		public enum MessageType
		{
			Warning,
			Error
		}

		/// <summary>
		/// Private constructor: only the static members are used.
		/// </summary>
		private WarningBox()
		{
		}
		#endregion
	}
}
