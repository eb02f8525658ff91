/*
 * Deforms points through a grid of row by col cells whose (col + 1) * (row + 1) control points
 * move with the model's parameters. readV2 loads the grid size, a PivotManager and one
 * control-point array per pivot, and init sizes the per-instance context. Each frame,
 * setupInterpolate blends the pivot arrays into interpolatedPoints, and setupTransform carries
 * those points through the parent deformer into transformedPoints, combining scale and opacity
 * with the parent's. transformPoints then maps a child's normalized coordinates through the warped
 * grid, where (0, 0) to (1, 1) spans the grid, so it relies on the earlier two calls having run
 * that frame.
 */
using System;
using System.Collections.Generic;

namespace live2d
{
	class BoxGridDeformer : IBaseData
	{
		internal BoxGridDeformer()
		{
		}
		public override void readV2(BReader br)
		{
			base.readV2(br);
			row = br.readInt();
			col = br.readInt();
			if (row < 0 || col < 0)
			{
				throw new FormatException("Invalid grid size: " + row + "x" + col);
			}
			// Computed in long so the product cannot overflow: row 2 and col 3 give 3 * 4 * 2 = 24
			// floats per pivot. Rejecting anything above int.MaxValue also keeps the int products
			// in init and GetPointCount in range.
			long coordNum = ((long)col + 1) * ((long)row + 1) * 2;
			if (coordNum > int.MaxValue)
			{
				throw new FormatException("Invalid grid size: " + row + "x" + col);
			}
			// Reads follow the stream order: base fields, row, col, pivot manager, point arrays,
			// then opacity. Reordering them misreads the stream.
			pivotManager = (PivotManager)br.readObject();
			List<object> xyArray = br.readObject() as List<object>;
			pivotPoints = new List<float[]>(xyArray.Count);
			for (int i = 0; i < xyArray.Count; i++)
			{
				float[] pt = (float[])xyArray[i];
				// Null entries pass unchecked. Non-null ones need at least one x, y pair per grid
				// point, and extra values are allowed.
				if (pt != null && pt.Length < coordNum)
				{
					throw new FormatException("Grid pivot points do not match grid size");
				}
				pivotPoints.Add(pt);
			}
			readV2_opacity(br);
		}
		
		int col;
		int row;

		PivotManager pivotManager;
		List<float[]> pivotPoints;
		public override IBaseContext init(ModelContext mdc)
		{
			BoxGridContext _data = new BoxGridContext(this);            
			// Holds one x, y pair per grid point. transformedPoints exists only when a parent
			// deformer will map the grid, and transformPoints uses its null to pick
			// interpolatedPoints instead.
			int ptNum = (col + 1) * (row + 1);
			_data.interpolatedPoints = new float[ptNum * 2];
			if (needTransform())
			{
				_data.transformedPoints = new float[ptNum * 2];
			}
			else
			{
				_data.transformedPoints = null;
			}
			return _data;
		}
		

		public override void setupInterpolate(ModelContext mdc, IBaseContext _data)
		{
			BoxGridContext data = (BoxGridContext)_data;
			// When checkParamUpdated returns false, interpolatedPoints and the opacity keep their
			// previous values.
			if (!pivotManager.checkParamUpdated(mdc))
			{
				return;
			}
			int pointNum = GetPointCount();
			// The flag array comes from ClassManager instead of being allocated per call, so it is
			// reset to false before the interpolator may set it.
			bool[] paramOutside = ClassManager.TA_setupInterpolate;
			paramOutside[0] = false;
			PivotInterpolator.InterpolatePoints(mdc, pivotManager, paramOutside, pointNum, pivotPoints, data.interpolatedPoints, 0, 2);
			// Stores on the context whether the current parameters fell outside the pivot ranges;
			// opacity is then interpolated with the same flag array.
			_data.setOutsideParam(paramOutside[0]);
			interpolateOpacity(mdc, pivotManager, _data, paramOutside);
		}
		private static bool[] tmpParamOutside = new bool[1];
		internal class BoxGridContext : IBaseContext
		{
			internal int tmpBaseDataIndex;
			internal BoxGridContext(BoxGridDeformer owner):
				base(owner)
			{
				// BASE_INDEX_NOT_INIT means the parent index has not been looked up yet. It is cached
				// on the first setupTransform call.
				this.tmpBaseDataIndex = DrawableBase.BASE_INDEX_NOT_INIT;
			}
			/// <summary>
			/// Grid points are stored as x, y pairs, row by row: point (c, r) starts at index (c +
			/// r * (col + 1)) * 2.
			/// </summary>
			internal float[] interpolatedPoints;
			internal float[] transformedPoints;
		}

		public override void setupTransform(ModelContext mdc, IBaseContext _data)
		{
			BoxGridContext data = (BoxGridContext)_data;
			// Marked available first, so the no-parent path below returns with the context usable.
			data.setAvailable(true);
			if (!needTransform())
			{
				// Without a parent, the interpolated opacity is the total opacity and
				// interpolatedPoints are used as they are.
				data.setTotalOpacity(data.getInterpolatedOpacity());
				return;
			}
			BaseDataID tbid = getTargetBaseDataID();
			// The parent's index is looked up once and cached. A negative result makes the
			// deformer unavailable on every later frame too, because the cached value is reused.
			if (data.tmpBaseDataIndex == DrawableBase.BASE_INDEX_NOT_INIT)
			{
				data.tmpBaseDataIndex = mdc.getBaseDataIndex(tbid);
			}
			if (data.tmpBaseDataIndex < 0)
			{
				data.setAvailable(false);
			}
			else
			{
				IBaseData baseData = mdc.getBaseData(data.tmpBaseDataIndex);
				IBaseContext baseContext = mdc.getBaseContext(data.tmpBaseDataIndex);
				if (baseData != null && baseContext.isAvailable())
				{
					// Scale and opacity accumulate down the deformer chain: a parent total opacity
					// of 0.5 and an interpolated 0.8 give 0.4.
					float targetTotalScale = baseContext.getTotalScale();
					data.setTotalScale_notForClient(targetTotalScale);
					float targetTotalOpacity = baseContext.getTotalOpacity();
					data.setTotalOpacity(targetTotalOpacity * data.getInterpolatedOpacity());
					// The grid's own control points are mapped by the parent, so anything warped
					// by this grid also carries the parent's deformation.
					baseData.transformPoints(mdc, baseContext, data.interpolatedPoints, data.transformedPoints, GetPointCount(), 0, 2);
					data.setAvailable(true);
				}
				else
				{
					data.setAvailable(false);
				}
			}
		}

		public override void transformPoints(ModelContext mdc, IBaseContext _data, float[] src, float[] dst, int numPoint, int pt_offset, int pt_step)
		{
			BoxGridContext data = (BoxGridContext)_data;
			// Uses the parent-transformed grid when one exists, so children see the full chain of
			// deformations.
			float[] points = (data.transformedPoints != null ? data.transformedPoints : data.interpolatedPoints);
			ComputeWarpedPoints(src, dst, numPoint, pt_offset, pt_step, points, col, row);
		}
		public static void ComputeWarpedPoints(float[] srcPoints, float[] dstPoints, int numPoint, int ptOffset, int pointStep, float[] points, int nCol, int nRow)
		{
			// Points are read and written at i and i + 1, starting at ptOffset in steps of
			// pointStep, so src and dst share one layout. points holds the warped grid in the
			// BoxGridContext layout.
			int ptNum = numPoint * pointStep;
			int xNum = nCol + 1;
			int nth;
			float xr;
			float yr;
			// The a-values define an affine approximation of the whole grid, f(x, y) = a00 + x *
			// a01 + y * a10. They are computed on the first point that lands outside, guarded by
			// noHit, and reused for the rest of the call.
			float a00x = 0;
			float a00y = 0;
			float a01x = 0;
			float a01y = 0;
			float a10x = 0;
			float a10y = 0;
			bool noHit = false;
			for (int i = ptOffset; i < ptNum; i += pointStep)
			{
				float x = srcPoints[i + 0];
				float y = srcPoints[i + 1];
				// Example: nCol 4 and x 0.6 give xr 2.4, so the point lies in column 2 at fraction
				// 0.4 across it.
				xr = x * nCol;
				yr = y * nRow;
				// Only points strictly inside the unit square take this path. An x or y of exactly
				// 1 gives xr = nCol or yr = nRow and goes to the outside branches, which use the
				// border grid points.
				if (xr >= 0 && yr >= 0 && xr < nCol && yr < nRow)
				{
					nth = ((int)xr + (int)yr * xNum);
					xr -= (int)(xr);
					yr -= (int)(yr);
					// Each cell is split along its diagonal from (1, 0) to (0, 1), and the point
					// is blended from its triangle's corners. Fractions (0.4, 0.3) give weights
					// 0.3, 0.4 and 0.3 on corners nth, nth + 1 and nth + xNum.
					if (xr + yr < 1)
					{
						dstPoints[i + 0] = points[nth * 2 + 0] * (1 - xr - yr) + points[(nth + 1) * 2 + 0] * xr + points[(nth + xNum) * 2 + 0] * yr;
						dstPoints[i + 1] = points[nth * 2 + 1] * (1 - xr - yr) + points[(nth + 1) * 2 + 1] * xr + points[(nth + xNum) * 2 + 1] * yr;
					}
					else
					{
						// The other triangle is anchored at nth + xNum + 1. Fractions (0.7, 0.6)
						// give weights 0.3 there, 0.3 on nth + xNum and 0.4 on nth + 1, again
						// summing to 1.
						dstPoints[i + 0] = points[(nth + xNum + 1) * 2 + 0] * (xr - 1 + yr) + points[(nth + xNum) * 2 + 0] * (1 - xr) + points[(nth + 1) * 2 + 0] * (1 - yr);
						dstPoints[i + 1] = points[(nth + xNum + 1) * 2 + 1] * (xr - 1 + yr) + points[(nth + xNum) * 2 + 1] * (1 - xr) + points[(nth + 1) * 2 + 1] * (1 - yr);
					}
				}
				else
				{
					if (!noHit)
					{
						noHit = true;
						// a00 starts as the mean of the four grid corners, which is the image of
						// the grid centre.
						a00x = 0.25f * (points[0 * 2 + 0] + points[nCol * 2 + 0] + points[nRow * xNum * 2 + 0] + points[(nCol + nRow * xNum) * 2 + 0]);
						a00y = 0.25f * (points[0 * 2 + 1] + points[nCol * 2 + 1] + points[nRow * xNum * 2 + 1] + points[(nCol + nRow * xNum) * 2 + 1]);
						float v10x = points[(nCol + nRow * xNum) * 2 + 0] - points[0 * 2 + 0];
						float v10y = points[(nCol + nRow * xNum) * 2 + 1] - points[0 * 2 + 1];
						float v11x = points[(nCol) * 2 + 0] - points[(nRow * xNum) * 2 + 0];
						float v11y = points[(nCol) * 2 + 1] - points[(nRow * xNum) * 2 + 1];
						// v10 and v11 are the two corner diagonals. Their half-sum is the grid's x
						// direction a01 and their half-difference the y direction a10. For an
						// unwarped grid with corners (0, 0), (1, 0), (0, 1) and (1, 1), this gives
						// a01 (1, 0), a10 (0, 1) and, after the shift below, a00 (0, 0), so f is
						// the identity.
						a01x = (v10x + v11x) / 2f;
						a01y = (v10y + v11y) / 2f;
						a10x = (v10x - v11x) / 2f;
						a10y = (v10y - v11y) / 2f;
						// Moves a00 from the centre, which f reaches at (0.5, 0.5), to the image
						// of (0, 0).
						a00x -= 0.5f * (a01x + a10x);
						a00y -= 0.5f * (a01y + a10y);
					}
					// Inside a band two units wide around the unit square, the result blends real
					// border grid points with f at the band's outer edge. Beyond that band, only f
					// is used.
					if (-2 < x && x < 3 && -2 < y && y < 3)
					{
						// The band is split into four corner squares and four side strips. Each is
						// a quad whose inner corners come from the grid and whose outer corners
						// come from f at -2 or 3, halved into two triangles by xp + yp <= 1.
						if (x <= 0)
						{
							if (y <= 0)
							{
								float p00x = points[0];
								float p00y = points[1];
								float p10x = a00x - 2 * a01x;
								float p10y = a00y - 2 * a01y;
								float p01x = a00x - 2 * a10x;
								float p01y = a00y - 2 * a10y;
								float p11x = a00x - 2 * a01x - 2 * a10x;
								float p11y = a00y - 2 * a01y - 2 * a10y;
								// Maps x from -2 to 0 onto xp from 0 to 1; x = -1 gives 0.5.
								float xp = (x - (-2)) / 2;
								float yp = (y - (-2)) / 2;
								if (xp + yp <= 1)
								{
									dstPoints[i + 0] = p11x + (p01x - p11x) * xp + (p10x - p11x) * yp;
									dstPoints[i + 1] = p11y + (p01y - p11y) * xp + (p10y - p11y) * yp;
								}
								else
								{
									dstPoints[i + 0] = p00x + (p10x - p00x) * (1 - xp) + (p01x - p00x) * (1 - yp);
									dstPoints[i + 1] = p00y + (p10y - p00y) * (1 - xp) + (p01y - p00y) * (1 - yp);
								}
							}
							else
							{
								if (y >= 1)
								{
									float p01x = points[nRow * xNum * 2 + 0];
									float p01y = points[nRow * xNum * 2 + 1];
									float p00x = a00x - 2 * a01x + 1 * a10x;
									float p00y = a00y - 2 * a01y + 1 * a10y;
									float p11x = a00x + 3 * a10x;
									float p11y = a00y + 3 * a10y;
									float p10x = a00x - 2 * a01x + 3 * a10x;
									float p10y = a00y - 2 * a01y + 3 * a10y;
									float xp = (x - (-2)) / 2;
									float yp = (y - 1) / 2;
									if (xp + yp <= 1)
									{
										dstPoints[i + 0] = p00x + (p01x - p00x) * xp + (p10x - p00x) * yp;
										dstPoints[i + 1] = p00y + (p01y - p00y) * xp + (p10y - p00y) * yp;
									}
									else
									{
										dstPoints[i + 0] = p11x + (p10x - p11x) * (1 - xp) + (p01x - p11x) * (1 - yp);
										dstPoints[i + 1] = p11y + (p10y - p11y) * (1 - xp) + (p01y - p11y) * (1 - yp);
									}
								}
								else
								{
									// Left strip: the column-0 grid points at rows nth and nth + 1
									// pair with f at x = -2 and the matching heights p0 and p1.
									// The clamp keeps nth + 1 within the last row.
									nth = (int)(yr);
									if (nth == nRow)
									{
										nth = nRow - 1;
									}
									float xp = (x - (-2)) / 2;
									float yp = yr - nth;
									float p0 = (((float)nth) / nRow);
									float p1 = ((((float)nth) + 1) / nRow);
									float p00x = points[(nth * xNum) * 2 + 0];
									float p00y = points[(nth * xNum) * 2 + 1];
									float p11x = points[((nth + 1) * xNum) * 2 + 0];
									float p11y = points[((nth + 1) * xNum) * 2 + 1];
									float p10x = a00x - 2 * a01x + p0 * a10x;
									float p10y = a00y - 2 * a01y + p0 * a10y;
									float p01x = a00x - 2 * a01x + p1 * a10x;
									float p01y = a00y - 2 * a01y + p1 * a10y;
									if (xp + yp <= 1)
									{
										dstPoints[i + 0] = p10x + (p00x - p10x) * xp + (p01x - p10x) * yp;
										dstPoints[i + 1] = p10y + (p00y - p10y) * xp + (p01y - p10y) * yp;
									}
									else
									{
										dstPoints[i + 0] = p11x + (p01x - p11x) * (1 - xp) + (p00x - p11x) * (1 - yp);
										dstPoints[i + 1] = p11y + (p01y - p11y) * (1 - xp) + (p00y - p11y) * (1 - yp);
									}
								}
							}
						}
						else
						{
							if (1 <= x)
							{
								if (y <= 0)
								{
									float p01x = points[nCol * 2];
									float p01y = points[nCol * 2 + 1];
									float p00x = a00x + 3 * a01x;
									float p00y = a00y + 3 * a01y;
									float p10x = a00x + 1 * a01x - 2 * a10x;
									float p10y = a00y + 1 * a01y - 2 * a10y;
									float p11x = a00x + 3 * a01x - 2 * a10x;
									float p11y = a00y + 3 * a01y - 2 * a10y;
									float xp = (x - 1) / 2;
									float yp = (y - (-2)) / 2;
									if (xp + yp <= 1)
									{
										dstPoints[i + 0] = p10x + (p11x - p10x) * xp + (p01x - p10x) * yp;
										dstPoints[i + 1] = p10y + (p11y - p10y) * xp + (p01y - p10y) * yp;
									}
									else
									{
										dstPoints[i + 0] = p00x + (p01x - p00x) * (1 - xp) + (p11x - p00x) * (1 - yp);
										dstPoints[i + 1] = p00y + (p01y - p00y) * (1 - xp) + (p11y - p00y) * (1 - yp);
									}
								}
								else
								{
									if (y >= 1)
									{
										float p11x = points[(nCol + nRow * xNum) * 2 + 0];
										float p11y = points[(nCol + nRow * xNum) * 2 + 1];
										float p01x = a00x + 3 * a01x + 1 * a10x;
										float p01y = a00y + 3 * a01y + 1 * a10y;
										float p00x = a00x + 1 * a01x + 3 * a10x;
										float p00y = a00y + 1 * a01y + 3 * a10y;
										float p10x = a00x + 3 * a01x + 3 * a10x;
										float p10y = a00y + 3 * a01y + 3 * a10y;
										float xp = (x - 1) / 2;
										float yp = (y - 1) / 2;
										if (xp + yp <= 1)
										{
											dstPoints[i + 0] = p11x + (p01x - p11x) * xp + (p00x - p11x) * yp;
											dstPoints[i + 1] = p11y + (p01y - p11y) * xp + (p00y - p11y) * yp;
										}
										else
										{
											dstPoints[i + 0] = p10x + (p00x - p10x) * (1 - xp) + (p01x - p10x) * (1 - yp);
											dstPoints[i + 1] = p10y + (p00y - p10y) * (1 - xp) + (p01y - p10y) * (1 - yp);
										}
									}
									else
									{
										nth = (int)(yr);
										if (nth == nRow)
										{
											nth = nRow - 1;
										}
										float xp = (x - 1) / 2;
										float yp = yr - nth;
										float p0 = (((float)nth) / nRow);
										float p1 = ((((float)nth) + 1) / nRow);
										float p00x = points[(nCol + (nth) * xNum) * 2 + 0];
										float p00y = points[(nCol + (nth) * xNum) * 2 + 1];
										float p01x = points[(nCol + (nth + 1) * xNum) * 2 + 0];
										float p01y = points[(nCol + (nth + 1) * xNum) * 2 + 1];
										float p10x = a00x + 3 * a01x + p0 * a10x;
										float p10y = a00y + 3 * a01y + p0 * a10y;
										float p11x = a00x + 3 * a01x + p1 * a10x;
										float p11y = a00y + 3 * a01y + p1 * a10y;
										if (xp + yp <= 1)
										{
											dstPoints[i + 0] = p00x + (p10x - p00x) * xp + (p01x - p00x) * yp;
											dstPoints[i + 1] = p00y + (p10y - p00y) * xp + (p01y - p00y) * yp;
										}
										else
										{
											dstPoints[i + 0] = p11x + (p01x - p11x) * (1 - xp) + (p10x - p11x) * (1 - yp);
											dstPoints[i + 1] = p11y + (p01y - p11y) * (1 - xp) + (p10y - p11y) * (1 - yp);
										}
									}
								}
							}
							else
							{
								// The top and bottom strips mirror the left and right ones,
								// stepping along columns instead of rows.
								if (y <= 0)
								{
									nth = (int)(xr);
									if (nth == nCol)
									{
										nth = nCol - 1;
									}
									float xp = xr - nth;
									float yp = (y - (-2)) / 2;
									float p0 = (((float)nth) / nCol);
									float p1 = ((((float)nth) + 1) / nCol);
									float p00x = points[(nth) * 2 + 0];
									float p00y = points[(nth) * 2 + 1];
									float p11x = points[(nth + 1) * 2 + 0];
									float p11y = points[(nth + 1) * 2 + 1];
									float p10x = a00x + p0 * a01x - 2 * a10x;
									float p10y = a00y + p0 * a01y - 2 * a10y;
									float p01x = a00x + p1 * a01x - 2 * a10x;
									float p01y = a00y + p1 * a01y - 2 * a10y;
									if (xp + yp <= 1)
									{
										dstPoints[i + 0] = p10x + (p01x - p10x) * xp + (p00x - p10x) * yp;
										dstPoints[i + 1] = p10y + (p01y - p10y) * xp + (p00y - p10y) * yp;
									}
									else
									{
										dstPoints[i + 0] = p11x + (p00x - p11x) * (1 - xp) + (p01x - p11x) * (1 - yp);
										dstPoints[i + 1] = p11y + (p00y - p11y) * (1 - xp) + (p01y - p11y) * (1 - yp);
									}
								}
								else
								{
									if (y >= 1)
									{
										nth = (int)(xr);
										if (nth == nCol)
										{
											nth = nCol - 1;
										}
										float xp = xr - nth;
										float yp = (y - 1) / 2;
										float p0 = (((float)nth) / nCol);
										float p1 = ((((float)nth) + 1) / nCol);
										float p00x = points[(nth + (nRow) * xNum) * 2 + 0];
										float p00y = points[(nth + (nRow) * xNum) * 2 + 1];
										float p10x = points[(nth + 1 + (nRow) * xNum) * 2 + 0];
										float p10y = points[(nth + 1 + (nRow) * xNum) * 2 + 1];
										float p01x = a00x + p0 * a01x + 3 * a10x;
										float p01y = a00y + p0 * a01y + 3 * a10y;
										float p11x = a00x + p1 * a01x + 3 * a10x;
										float p11y = a00y + p1 * a01y + 3 * a10y;
										if (xp + yp <= 1)
										{
											dstPoints[i + 0] = p00x + (p10x - p00x) * xp + (p01x - p00x) * yp;
											dstPoints[i + 1] = p00y + (p10y - p00y) * xp + (p01y - p00y) * yp;
										}
										else
										{
											dstPoints[i + 0] = p11x + (p01x - p11x) * (1 - xp) + (p10x - p11x) * (1 - yp);
											dstPoints[i + 1] = p11y + (p01y - p11y) * (1 - xp) + (p10y - p11y) * (1 - yp);
										}
									}
									else
									{
										// Only logs; the two destination values for this point are
										// left as they were.
										UtDebug.error("error calc : %.4f , %.4f\t\t\t\t\t@@BDBoxGrid\n", x, y);
									}
								}
							}
						}
					}
					else
					{
						// Outside the band, f alone is used. With the identity example above, a
						// point at (5, -4) maps to (5, -4).
						dstPoints[i + 0] = a00x + x * a01x + y * a10x;
						dstPoints[i + 1] = a00y + x * a01y + y * a10y;
					}
				}
            }
        }

        /// <summary>
        /// A grid with row 2 and col 3 has 4 * 3 = 12 control points.
        /// </summary>
        public int GetPointCount()
        {
            return (col + 1) * (row + 1);
        }

		public override int getType()
		{
			return 2;
		}
	}
}
