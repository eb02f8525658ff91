namespace live2d
{
	/// <summary>
	/// COLOR_LIST comes first, so a new converter uses the colour-list texture when it has one.
	/// </summary>
	public enum ColorConvertMethod
	{
		COLOR_LIST,
		HSL
	}
}
