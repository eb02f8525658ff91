namespace live2d
{
	internal class ClassManager
	{
		/// <summary>
		/// One-element scratch flag that the deformers' setupInterpolate share; each use resets it.
		/// </summary>
		internal static bool[] TA_setupInterpolate = new bool[1];

		/// <summary>
		/// The serializable class of a type number, new and not yet read, or null when the number
		/// names no class.
		/// </summary>
		internal static ISerializableV2 newInstance(int classNo)
		{
			switch (classNo)
			{
				case FileFormat.PARAM_DEF_FLOAT_NO:
					return new ParamDefFloat();
				case FileFormat.PARAM_DEF_SET_NO:
					return new ParamDefSet();
				case FileFormat.PARAM_PIVOTS_NO:
					return new ParamPivots();
				case FileFormat.PIVOT_MANAGER_NO:
					return new PivotManager();
				case FileFormat.PARTS_DATA_NO:
					return new PartsData();
				case FileFormat.BOX_GRID_DEFORMER_NO:
					return new BoxGridDeformer();
				case FileFormat.TEXTURE_MESH_NO:
					return new TextureMesh();
				default:
					return null;
			}
		}
	}
}
