using System;

namespace PritaRo
{
	/// <summary>
	/// Wraps an exception that was already shown to the user, so that callers don't show it
	/// again. Its message is the inner exception's.
	/// </summary>
	public class ProcessedException : Exception
	{
		public ProcessedException(Exception inner)
			: base(inner.Message, inner)
		{
		}
	}
}
