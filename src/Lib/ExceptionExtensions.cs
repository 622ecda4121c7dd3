using System;

namespace Scenarios.Lib
{
	/// <summary>
	/// Exception helpers for log messages.
	/// </summary>
	public static class ExceptionExtensions
	{
		/// <summary>
		/// The exception as one text for a log line: its type, message and stack trace, with those of
		/// its inner exceptions.
		/// </summary>
		public static string RenderException(this Exception ex)
		{
			return ex.ToString();
		}
	}
}
