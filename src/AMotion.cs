/*
 * Declares an empty public class with no members and no base type.
 */
namespace live2d
{
	public class AMotion
	{
	}
}
