/*
 * Holds the numbers the model reader checks: the format versions a file may declare and the type
 * numbers tagging each object, which BReader.readObject and ClassManager.newInstance switch on.
 */
namespace live2d {
internal class FileFormat
{
/// <summary>
/// BReader refuses any version below this one.
/// </summary>
public const int LIVE2D_FORMAT_VERSION_V2_6_INITIAL     =  6 ;
/// <summary>
/// From this version on, deformers read per-key opacities.
/// </summary>
public const int LIVE2D_FORMAT_VERSION_V2_7_OPACITY    =  7 ;
public const int LIVE2D_FORMAT_VERSION_V2_8_TEX_OPTION = 8 ;
public const int LIVE2D_FORMAT_VERSION_V2_9_AVATAR_PARTS =  9 ;
public const int LIVE2D_FORMAT_VERSION_V2_10_SDK2 = 10 ;
public const int LIVE2D_FORMAT_VERSION_V2_11_SDK2_1 = 11 ;
/// <summary>
/// Highest version BReader accepts, so files declaring 6 to 11 load.
/// </summary>
public const int LIVE2D_FORMAT_VERSION_AVAILABLE = 11;

/// <summary>
/// End-of-data marker value in the model stream.
/// </summary>
public const int LIVE2D_FORMAT_EOF_VALUE = -2004318072;
public const int NULL_NO   =  0;
public const int ARRAY_NO   = 23;
public const int OBJECT_REF = 33;

/// <summary>
/// Further type numbers that BReader.readObject reads; each class number is made by ClassManager.
/// </summary>
public const int PARAM_ID_NO = 1;
public const int BASE_DATA_ID_NO = 2;
public const int DRAW_DATA_ID_NO = 3;
public const int PARTS_DATA_ID_NO = 4;
public const int INT_ARRAY_NO = 5;
public const int FLOAT_ARRAY_NO = 6;
/// <summary>
/// Class numbers must differ from the special ones, because readObject handles those first and
/// would never hand a clashing number to ClassManager.
/// </summary>
public const int PARAM_DEF_FLOAT_NO = 7;
public const int PARAM_DEF_SET_NO = 8;
public const int PARAM_PIVOTS_NO = 9;
public const int PIVOT_MANAGER_NO = 10;
public const int PARTS_DATA_NO = 11;
public const int BOX_GRID_DEFORMER_NO = 12;
public const int TEXTURE_MESH_NO = 13;
}
}
