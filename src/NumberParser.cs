/*
 * Byte-level helpers for ASCII text: one tests for a literal at a position, the other reads a
 * signed decimal number and reports where it stopped.
 */
namespace live2d {
internal class NumberParser
{
	internal static bool MatchesAt(byte[] buffer, int pos, string text)
	{
		int end = pos + text.Length;
		if (end >= buffer.Length)
		{
			return false;
		}
		for (int i = pos; i < end; i++)
		{
			if (buffer[i] != text[i - pos])
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Reads an optional minus, digits, then an optional fraction, stopping at any other byte; for
	/// "-12.5" at start 0 it returns -12.5 and sets endPos[0] to 5.
	/// </summary>
	internal static double ParseDouble(byte[] buffer, int length, int start, int[] endPos)
	{
		int pos = start;
		bool negative = false;
		bool hasDecimal = false;
		double value = 0d;

		char c = (char)buffer[pos];
		if (c == '-')
		{
			negative = true;
			pos++;
		}

		while (pos < length)
		{
			c = (char)buffer[pos];
			if (c >= '0' && c <= '9')
			{
				value = value * 10d + (c - '0');
				pos++;
			}
			else
			{
				if (c == '.')
				{
					hasDecimal = true;
					pos++;
				}
				break;
			}
		}

		if (hasDecimal)
		{
			double scale = 0.1;
			while (pos < length)
			{
				c = (char)buffer[pos];
				if (c < '0' || c > '9')
				{
					break;
				}
				value += scale * (c - '0');
				scale *= 0.1;
				pos++;
			}
		}

		if (negative)
		{
			value = -value;
		}
		endPos[0] = pos;
		return value;
	}
}
}
