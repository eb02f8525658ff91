using System.Collections.Generic;

namespace live2d
{
	/// <summary>
	/// One part of a model: the deformers and drawables that share its opacity.
	/// </summary>
	public class PartsData : ISerializableV2
	{
		private PartsDataID partsDataID;
		private List<IBaseData> baseDataList;
		private List<IDrawData> drawDataList;

		/// <summary>
		/// Reads the part's ID, then the object list of its deformers, then that of its drawables.
		/// </summary>
		public void readV2(BReader br)
		{
			partsDataID = (PartsDataID)br.readObject();
			baseDataList = (br.readObject() as List<object>).ConvertAll(o => (IBaseData)o);
			drawDataList = (br.readObject() as List<object>).ConvertAll(o => (IDrawData)o);
		}

		public PartsDataID getPartsDataID()
		{
			return partsDataID;
		}

		public List<IBaseData> getBaseData()
		{
			return baseDataList;
		}

		public List<IDrawData> getDrawData()
		{
			return drawDataList;
		}
	}
}
