using UnityEngine;


namespace live2d {
/// <summary>
/// 
/// <para> 4x4ユニットマトリックスの操作を行うクラス
/// </para>
/// </summary>
internal class Matrix44
{
	/// <summary>
	/// Column-major: element (row r, column c) is stored at r + 4*c, and the translation is in
	/// 12..14.
	/// </summary>
	protected float[] elements = new float[16] ;
	
	// コンストラクタ
	public Matrix44()
	{
		Identity() ;
	}
	
	public void Identity()
	{
		for(int idx=0; idx<16; idx++)
			elements[idx] = (idx%5==0) ? 1 :0 ;
//			0 1 2 3 
//			4 5 6 7
//          8 9 10 11
//			12 13 14 15
	}
	
	/// <summary>
	/// 
	/// <para>m_[16]行列を返す場合に使用する
	/// </para>
	/// <para>Returns the m_[16] matrix itself, not a copy
	/// </para>
	/// </summary>
	public float[]GetElements()
	{
		return elements ;
	}
	
	public void CopyFrom(Matrix44 srcObj)
	{
		for(int i = 0 ; i < 16 ; i++)
		{
			elements[i] = srcObj.elements[i];
		}
	}
	
	
	public override string ToString()
	{
		string toStr = "" ;
		for (int col = 0; col < 4; col++) {
			for(int row=0;row < 4;row++){
				// Prints the matrix one row per line, reading column-major storage.
				toStr += string.Format("{0:F4} ", elements[col + (row<<2)]);
			}
			toStr += "\n" ;
		}	
		return toStr ;
	}
	
		/// <summary>
		/// 
		/// <para>m_[16]行列に同次変換(平行移動)を掛ける
		/// </para>
		/// <para> Apply homogeneous transformation (translation) to the m_ [16] matrix
		/// </para>
		/// </summary>
		public void Translate( float x , float y  ,float z )
		{
			// Multiplies the matrix on the right by a translation (M = M*T), so the offset passes
			// through the existing scale and rotation.
			elements[0 + 4 * 3]   = elements[0 + 4 * 0] * x + elements[0 + 4 * 1] * y + elements[0 + 4 * 2] * z + elements[0 + 4 * 3]  ;
			elements[1 + 4 * 3]   = elements[1 + 4 * 0] * x + elements[1 + 4 * 1] * y + elements[1 + 4 * 2] * z + elements[1 + 4 * 3]  ;
			elements[2 + 4 * 3]   = elements[2 + 4 * 0] * x + elements[2 + 4 * 1] * y + elements[2 + 4 * 2] * z + elements[2 + 4 * 3]  ;
			elements[3 + 4 * 3]   = elements[3 + 4 * 0] * x + elements[3 + 4 * 1] * y + elements[3 + 4 * 2] * z + elements[3 + 4 * 3]  ;
			
		}
	
		/// <summary>
		/// 
		/// <para>m_[16]行列に拡大縮小の同次変換を掛ける
		/// </para>
		/// <para>Scale homogeneous transformation to m_ [16] matrix
		/// </para>
		/// </summary>
		public void Scale( float x , float y , float z)
		{
			// Scales columns 0..2, which multiplies the matrix on the right by a scale; the
			// translation column is left alone.
			elements[0 + 4 * 0]   *= x;
			elements[0 + 4 * 1]   *= y;
			elements[0 + 4 * 2]   *= z;
						
			elements[1 + 4 * 0]   *= x;
			elements[1 + 4 * 1]   *= y;
			elements[1 + 4 * 2]   *= z;
						
			elements[2 + 4 * 0]   *= x;
			elements[2 + 4 * 1]   *= y;
			elements[2 + 4 * 2]   *= z;
						
			elements[3 + 4 * 0]   *= x;
			elements[3 + 4 * 1]   *= y;
			elements[3 + 4 * 2]   *= z;
		}
}
}
