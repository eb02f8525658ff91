/*
 * Holds one float parameter's minimum, maximum and default, read from a binary stream together
 * with its ID.
 */
using live2d;
namespace live2d
{
	public class ParamDefFloat:ISerializableV2
	{
		private float minValue,maxValue,defaultValue;
		private ParamID paramID;
		
		public ParamDefFloat()
		{
		}
		
		public void  readV2(BReader br)
		{
			// The stream holds these values in this fixed order, so reordering the reads would
			// assign them to the wrong fields.
			minValue = br.readFloat();
			maxValue = br.readFloat();
			defaultValue = br.readFloat();
			paramID = (ParamID) br.readObject();
		}
		
		public float getMinValue()
		{
			return minValue;
		}
		
		public float getMaxValue()
		{
			return maxValue;
		}
		
		public float getDefaultValue()
		{
			return defaultValue;
		}
		
		public ParamID getParamID()
		{
			return paramID;
		}
	}
}
