namespace live2d
{
	/// <summary>
	/// A class that BReader creates by its type number and then fills from the stream.
	/// </summary>
	public interface ISerializableV2
	{
		void readV2(BReader br);
	}
}
