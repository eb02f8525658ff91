/*
 * Keeps one lazily built Material for each Live2D shader variant and for the mask-setup shader,
 * and prepares and issues the draw for each mesh batch through one shared instance.
 * SetupDrawMaterial picks a variant from the batch's clip context, color conversion, blend type
 * and culling, writes shader properties and leaves the choice in currentMaterial. DrawMesh then
 * rebuilds the batch mesh and draws it, so the two must be called in that order for each batch.
 * Clip draws write properties into the material and draw immediately; other draws collect them in
 * one reused property block for a queued draw.
 */
using UnityEngine;

namespace live2d {
internal class MaterialCache
{
	public const string SHADER_VAR_MAIN_TEXTURE ="_MainTex";
	public const string SHADER_VAR_CONVERT_TEXTURE="_SubTex";
	public const string SHADER_VAR_CONVERT_MATRIX="_ConvertMat";
	public const string SHADER_VAR_MAIN_LINE_LOW_FLOAT="_MainLineLow";
	public const string SHADER_VAR_MAIN_LINE_HIGH_FLOAT="_MainLineHigh";

	/// <summary>
	/// Base slots in SHADER_NAMES: each blend type owns four consecutive names (plain, culled,
	/// masked, culled-masked), so a base plus the 0 to 3 variant from SetupDrawMaterial picks one
	/// name.
	/// </summary>
	private const int SHADER_INDEX_NORMAL = 0;
	private const int SHADER_INDEX_ADD = 4;
	private const int SHADER_INDEX_MULT = 8;
	private const int SHADER_INDEX_HSL = 12;
	private const int SHADER_INDEX_COLORLIST = 16;
	private const string MASK_SHADER_NAME = "Live2D/SetupMask";

	private static MaterialCache instance;
	private ShaderSet _shaderMask;
	/// <summary>
	/// Material chosen by the last SetupDrawMaterial call; DrawMesh uses it for queued draws.
	/// </summary>
	private Material currentMaterial;
	private readonly string[] SHADER_NAMES = new string[]{
		"Live2D/Normal", "Live2D/NormalCull", "Live2D/NormalMasked", "Live2D/NormalCullMasked",
		"Live2D/Add", "Live2D/AddCull", "Live2D/AddMasked", "Live2D/AddCullMasked",
		"Live2D/Mult", "Live2D/MultCull", "Live2D/MultMasked", "Live2D/MultCullMasked",
		"Live2D/HSLNormal", "Live2D/HSLNormalCull", "Live2D/HSLNormalMasked", "Live2D/HSLNormalCullMasked",
		"Live2D/ColorListNormal", "Live2D/ColorListNormalCull", "Live2D/ColorListNormalMasked", "Live2D/ColorListNormalCullMasked"
	};
	private ShaderSet[] _shaderSets = new ShaderSet[20];
	/// <summary>
	/// Set per batch in SetupDrawMaterial: true routes property writes into the material and draws
	/// with DrawMeshNow, false routes them into materialPropertyBlock for Graphics.DrawMesh.
	/// </summary>
	private bool isDrawMeshNow = true;
	private MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
	/// <summary>
	/// Negative means no level has been set, so newly built materials leave their texture's setting
	/// alone.
	/// </summary>
	private int anisoLevel = -1;

	private static bool HIDE_FLAGS_DONT_SAVE = Application.platform != RuntimePlatform.Android || !(Application.platform == RuntimePlatform.IPhonePlayer);
	private static HideFlags HIDE_FLAG = HideFlags.DontSave;
	/// <summary>
	/// When true, clip contexts are ignored: no mask-setup pass and no masked variants.
	/// </summary>
	private static bool DISABLE_CLIP_BUF_PRE = false;

	private MaterialCache()
	{
	}

	public static MaterialCache GetInstance()
	{
		if (instance == null)
		{
			instance = new MaterialCache();
		}
		return instance;
	}

	/// <summary>
	/// After this, GetInstance builds a fresh cache whose materials are recreated on demand.
	/// </summary>
	public static void Release()
	{
		if (instance != null)
		{
			instance.ReleaseAll();
			instance = null;
		}
	}

	/// <summary>
	/// Builds the material on first request; index must lie in 0 to 19. A stored anisotropy level
	/// is applied only if the new material already has a main texture.
	/// </summary>
	internal ShaderSet GetShaderSet(int index)
	{
		if (_shaderSets[index] == null)
		{
			_shaderSets[index] = CreateShaderSet(SHADER_NAMES[index]);
			ApplyHideFlags(_shaderSets[index].material);
			if (anisoLevel >= 0 && _shaderSets[index].material.mainTexture != null)
			{
				_shaderSets[index].material.mainTexture.anisoLevel = anisoLevel;
			}
		}
		return _shaderSets[index];
	}

	internal ShaderSet GetMaskShaderSet()
	{
		if (_shaderMask == null)
		{
			_shaderMask = CreateShaderSet(MASK_SHADER_NAME);
			ApplyHideFlags(_shaderMask.material);
		}
		return _shaderMask;
	}

	/// <summary>
	/// Each slot is nulled after its material is destroyed, so later GetShaderSet or
	/// GetMaskShaderSet calls rebuild rather than return a destroyed material.
	/// </summary>
	internal void ReleaseAll()
	{
		for (int i = _shaderSets.Length - 1; i >= 0; i--)
		{
			if (_shaderSets[i] != null)
			{
				DestroyMaterial(_shaderSets[i].material);
				_shaderSets[i].material = null;
				_shaderSets[i] = null;
			}
		}
		if (_shaderMask != null)
		{
			DestroyMaterial(_shaderMask.material);
			_shaderMask.material = null;
			_shaderMask = null;
		}
	}

	private static void ApplyHideFlags(Material material)
	{
		if (material == null)
		{
			return;
		}
		if (HIDE_FLAGS_DONT_SAVE)
		{
			material.hideFlags = HIDE_FLAG;
			return;
		}
		material.hideFlags = HideFlags.None;
	}

	private static void DestroyMaterial(Material material)
	{
		if (material == null)
		{
			return;
		}
		MaterialUtil.DestroyObject(material);
	}

	internal ShaderSet CreateShaderSet(string shaderName)
	{
		Material material = new Material(Shader.Find(shaderName));
		ShaderSet shaderSet = new ShaderSet();
		shaderSet.material = material;
		return shaderSet;
	}

	/// <summary>
	/// Remembered for materials built later and pushed to existing ones; mainTexture is the
	/// material's own _MainTex, so a texture given only through the property block is not reached.
	/// </summary>
	internal void SetAnisoLevel(int level)
	{
		anisoLevel = level;
		for (int i = _shaderSets.Length - 1; i >= 0; i--)
		{
			if (_shaderSets[i] != null && _shaderSets[i].material.mainTexture != null)
			{
				_shaderSets[i].material.mainTexture.anisoLevel = level;
			}
		}
	}

	public void SetupDrawMaterial(BatchedDrawParam drawParam, DrawBatch batch, Texture2D texture)
	{
		isDrawMeshNow = drawParam is ClipDrawParam;
		Material material = null;
		// Null when the batch has no color group or the converter is not a ColorConverterUnity,
		// since the as cast then yields null.
		ColorConverterUnity converter = batch.colorGroupNo < 0 ? null : drawParam.GetColorConverter(batch.colorGroupNo) as ColorConverterUnity;

		// A batch carrying a mask-building clip context uses the mask-setup shader; its properties
		// go straight onto that material whatever the routing.
		if (batch.clipBufPre_clipContextMask != null && !DISABLE_CLIP_BUF_PRE)
		{
			material = GetMaskShaderSet().material;
			int channelNo = batch.clipBufPre_clipContextMask.layoutChannelNo;
			Color channelColor = ClipManager.GetChannelColor(channelNo);
			material.SetColor("_ChannelFlag", channelColor);
			material.SetMatrix("_MaskMatrix", batch.clipBufPre_clipContextMask.matrixForMask);
			LDRectF bounds = batch.clipBufPre_clipContextMask.layoutBounds;
			// Maps the layout rectangle from the 0 to 1 range to -1 to 1; x 0.25 becomes -0.5 and
			// a right edge of 1 stays 1.
			Vector4 boundsVec = new Vector4(bounds.x * 2f - 1f, bounds.y * 2f - 1f, bounds.getRight() * 2f - 1f, bounds.getBottom() * 2f - 1f);
			material.SetVector("_Bounds", boundsVec);
		}
		else
		{
			bool culling = batch.culling;
			bool masked = batch.clipBufPre_clipContextDraw != null && !DISABLE_CLIP_BUF_PRE;
			// Example: culled and masked gives 1 + 2 = 3, so a multiply batch uses index 8 + 3 =
			// 11, Live2D/MultCullMasked.
			int variant = (culling ? 1 : 0) + (masked ? 2 : 0);

			if (batch.colorGroupNo != -1 && converter != null)
			{
				switch (converter.data.methodType)
				{
				case ColorConvertMethod.COLOR_LIST:
					Texture2D colorList = converter.getTexture();
					// Without a color list texture the material stays null and the blend-type
					// switch below chooses instead.
					if (colorList != null)
					{
						material = GetShaderSet(SHADER_INDEX_COLORLIST + variant).material;
						MaterialUtil.SetTextureValue(isDrawMeshNow, material, materialPropertyBlock, SHADER_VAR_CONVERT_TEXTURE, converter.getTexture());
					}
					break;
				case ColorConvertMethod.HSL:
					material = GetShaderSet(SHADER_INDEX_HSL + variant).material;
					MaterialUtil.SetMatrixValue(isDrawMeshNow, material, materialPropertyBlock, SHADER_VAR_CONVERT_MATRIX, converter.getConvertMatrix());
					MaterialUtil.SetFloatValue(isDrawMeshNow, material, materialPropertyBlock, SHADER_VAR_MAIN_LINE_HIGH_FLOAT, converter.data.mainLineHigh);
					MaterialUtil.SetFloatValue(isDrawMeshNow, material, materialPropertyBlock, SHADER_VAR_MAIN_LINE_LOW_FLOAT, converter.data.mainLineLow);
					break;
				}
			}

			// Also reached for conversion methods other than the two handled above.
			if (material == null)
			{
				switch (batch.colorType)
				{
				case TextureMesh.COLOR_COMPOSITION_SCREEN:
					material = GetShaderSet(SHADER_INDEX_ADD + variant).material;
					break;
				case TextureMesh.COLOR_COMPOSITION_MULTIPLY:
					material = GetShaderSet(SHADER_INDEX_MULT + variant).material;
					break;
				default:
					material = GetShaderSet(SHADER_INDEX_NORMAL + variant).material;
					break;
				}
			}

			// Masked variants read the owner's mask render texture, the mapping matrix and the
			// color selecting this context's channel.
			if (masked)
			{
				RenderTexture clipTexture = batch.clipBufPre_clipContextDraw.GetOwner().maskRenderTexture;
				MaterialUtil.SetTextureValue(isDrawMeshNow, material, materialPropertyBlock, "_ClipTex", clipTexture);
				Matrix4x4 clipMatrix = batch.clipBufPre_clipContextDraw.matrixForDraw;
				MaterialUtil.SetMatrixValue(isDrawMeshNow, material, materialPropertyBlock, "_ClipMatrix", clipMatrix);
				int channelNo = batch.clipBufPre_clipContextDraw.layoutChannelNo;
				Color channelColor = ClipManager.GetChannelColor(channelNo);
				MaterialUtil.SetColorValue(isDrawMeshNow, material, materialPropertyBlock, "_ChannelFlag", channelColor);
			}
		}

		// Fallback to the plain Normal shader.
		if (material == null)
		{
			material = GetShaderSet(SHADER_INDEX_NORMAL).material;
		}
		// Set last so every path, the mask shader included, receives the batch texture through the
		// current routing.
		MaterialUtil.SetTextureValue(isDrawMeshNow, material, materialPropertyBlock, SHADER_VAR_MAIN_TEXTURE, texture);
		// SetPass binds the material for DrawMeshNow; queued draws bind currentMaterial
		// in DrawMesh instead.
		if (isDrawMeshNow)
		{
			material.SetPass(0);
		}
		currentMaterial = material;
	}

	/// <summary>
	/// Relies on isDrawMeshNow, currentMaterial and the property block left by SetupDrawMaterial
	/// for the same batch.
	/// </summary>
	public void DrawMesh(DrawBatch batch, Matrix4x4 matrix, Camera camera, int layer)
	{
		Mesh mesh = batch.mesh;
		// Mesh flags take DontSave only inside the editor.
		if (HIDE_FLAGS_DONT_SAVE && Application.isEditor)
		{
			mesh.hideFlags = HIDE_FLAG;
		}
		else
		{
			mesh.hideFlags = HideFlags.None;
		}
		mesh.CombineMeshes(batch.GetCombineInstances());
		// The immediate path passes no material: it draws with the pass bound by SetPass in
		// SetupDrawMaterial.
		if (isDrawMeshNow)
		{
			Graphics.DrawMeshNow(mesh, matrix);
			return;
		}
		// Queued draw of submesh 0 with the stored material and the shared property block, for the
		// given layer and camera.
		Graphics.DrawMesh(mesh, matrix, currentMaterial, layer, camera, 0, materialPropertyBlock);
	}

	internal class ShaderSet
	{
		internal Material material;
	}
}
}
