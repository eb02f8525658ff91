/*
 * Wraps a cause exception with the ID of the object it arose from, keeping the message in a field
 * too.
 */
using System;

namespace live2d
{
	class Live2DException : Exception
	{
		internal Live2DException(Exception cause, string sourceId, string message) : base(message, cause)
		{
			SourceId = sourceId;
			live2d_message = message;
		}
		internal const long serialVersionUID = -1;
		internal string SourceId;
		internal string live2d_message;
	}
}
