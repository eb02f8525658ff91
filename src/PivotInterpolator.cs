/*
 * Blends keyed values by the current parameter values, for integers, floats or interleaved x,y
 * point arrays. Each method first has pivotMan.calcPivotValues report how many parameter axes take
 * part, then calcPivotIndices fill the index and fraction arrays obtained from mdc, and only then
 * reads them, so that order must be kept. With n axes the 2^n corner samples are blended
 * multilinearly with axis 0 varying fastest: bit k of a corner's position chooses pivotT[k] or 1 -
 * pivotT[k]. Cases up to four axes are unrolled and larger ones use a general weight loop.
 */
using System ;
using System.Collections.Generic ;
using UnityEngine ;
namespace live2d
{
    internal class PivotInterpolator
    {
        /// <summary>
        /// Integer version: the one to four axis cases truncate each intermediate result with an
        /// int cast, while the general case sums in float and adds 0.5 before the final cast.
        /// </summary>
        internal static int InterpolateInts(ModelContext mdc, PivotManager pivotMan, bool[] paramOutside, int[] values)
        {
            // Number of axes; the pivot arrays fetched next are read only after calcPivotIndices
            // has filled them with this count.
            int pivotInfoNum = pivotMan.calcPivotValues(mdc, paramOutside);
            short[] pivotIndices = mdc.getPivotIndices();
            float[] pivotT = mdc.getPivotT();

            // Fills pivotIndices with the chosen sample numbers and pivotT with one fraction per
            // axis.
            pivotMan.calcPivotIndices(pivotIndices, pivotT, pivotInfoNum);

            if ( pivotInfoNum <= 0 )
            {
                // No axis to blend: the single selected sample is returned unweighted.
                return values[pivotIndices[0]] ;
            }
            else if ( pivotInfoNum == 1 )
            {
                // 0 <= PosParam < 1
                int v0 = values[pivotIndices[0]] ;
                int v1 = values[pivotIndices[1]] ;
                float t0 = pivotT[0] ;
                // Example: v0 10, v1 20, t0 0.25 gives 12.5, which the cast turns into 12.
                return (int)(v0 + (v1 - v0) * t0) ;
            }
            else if ( pivotInfoNum == 2 )
            {
                // Quadratic Interpolation [xx,xy][yx,yy]
                int xx = values[pivotIndices[0]] ;
                int xy = values[pivotIndices[1]] ;
                int yx = values[pivotIndices[2]] ;
                int yy = values[pivotIndices[3]] ;

                float xt = pivotT[0] ;
                float yt = pivotT[1] ;

                // Both rows are interpolated along x first; with xx 0, xy 10, yx 20, yy 30 and
                // both fractions 0.5, res0 is 5, res1 is 25 and the result is 15.
                int res0 = (int)(xx + (xy - xx) * xt) ;
                int res1 = (int)(yx + (yy - yx) * xt) ;

                // The y blend works on the already truncated row values.
                return (int)(res0 + (res1 - res0) * yt) ;
            }
            else if ( pivotInfoNum == 3 )
            {
                // Hexahedron interpolation [xxx,xyx][yxx,yyx], [xxy,xyy][yxy,yyy]

                int xxx = values[pivotIndices[0]] ;
                int xyx = values[pivotIndices[1]] ;
                int yxx = values[pivotIndices[2]] ;
                int yyx = values[pivotIndices[3]] ;
                int xxy = values[pivotIndices[4]] ;
                int xyy = values[pivotIndices[5]] ;
                int yxy = values[pivotIndices[6]] ;
                int yyy = values[pivotIndices[7]] ;

                float xt = pivotT[0] ;
                float yt = pivotT[1] ;
                float zt = pivotT[2] ;

                // Same scheme as the two-axis case, once for the z = 0 corners (A) and once for
                // the z = 1 corners (B).
                int resA0 = (int)(xxx + (xyx - xxx) * xt) ;
                int resA1 = (int)(yxx + (yyx - yxx) * xt) ;
                int resB0 = (int)(xxy + (xyy - xxy) * xt) ;
                int resB1 = (int)(yxy + (yyy - yxy) * xt) ;
                int resAB0 = (int)(resA0 + (resA1 - resA0) * yt) ;
                int resAB1 = (int)(resB0 + (resB1 - resB0) * yt) ;

                // zt blends the z = 0 and z = 1 results.
                return (int)(resAB0 + (resAB1 - resAB0) * zt) ;
            }
            else if ( pivotInfoNum == 4 )
            {
                // 16 Point Interpolation
                int xxxx = values[pivotIndices[0]] ;
                int xyxx = values[pivotIndices[1]] ;
                int yxxx = values[pivotIndices[2]] ;
                int yyxx = values[pivotIndices[3]] ;
                int xxxy = values[pivotIndices[4]] ;
                int xyxy = values[pivotIndices[5]] ;
                int yxxy = values[pivotIndices[6]] ;
                int yyxy = values[pivotIndices[7]] ;
                int xxyx = values[pivotIndices[8]] ;
                int xyyx = values[pivotIndices[9]] ;
                int yxyx = values[pivotIndices[10]] ;
                int yyyx = values[pivotIndices[11]] ;
                int xxyy = values[pivotIndices[12]] ;
                int xyyy = values[pivotIndices[13]] ;
                int yxyy = values[pivotIndices[14]] ;
                int yyyy = values[pivotIndices[15]] ;

                float xt = pivotT[0] ;
                float yt = pivotT[1] ;
                float zt = pivotT[2] ;
                float wt = pivotT[3] ;

                // Eight x blends reduce sixteen samples to eight, four y blends to four, two z
                // blends to two, and wt gives the final value.
                int resA0 = (int)(xxxx + (xyxx - xxxx) * xt) ;
                int resA1 = (int)(yxxx + (yyxx - yxxx) * xt) ;
                int resB0 = (int)(xxxy + (xyxy - xxxy) * xt) ;
                int resB1 = (int)(yxxy + (yyxy - yxxy) * xt) ;
                int resC0 = (int)(xxyx + (xyyx - xxyx) * xt) ;
                int resC1 = (int)(yxyx + (yyyx - yxyx) * xt) ;
                int resD0 = (int)(xxyy + (xyyy - xxyy) * xt) ;
                int resD1 = (int)(yxyy + (yyyy - yxyy) * xt) ;
                int resA = (int)(resA0 + (resA1 - resA0) * yt) ;
                int resB = (int)(resB0 + (resB1 - resB0) * yt) ;
                int resC = (int)(resC0 + (resC1 - resC0) * yt) ;
                int resD = (int)(resD0 + (resD1 - resD0) * yt) ;
                int resAB = (int)(resA + (resB - resA) * zt) ;
                int resCD = (int)(resC + (resD - resC) * zt) ;
                return (int)(resAB + (resCD - resAB) * wt) ;
            }
            else
            {
                // ND , for 5-degree and greater than it.
                int pivotHeadInfoShiftVal = 1 << pivotInfoNum ;
                float[] pivotNParamDistance = new float[pivotHeadInfoShiftVal] ;

                for ( int j = 0 ; j < pivotHeadInfoShiftVal ; j++ )
                {
                    int attr = j ;
                    float constant = 1 ;
                    for ( int k = 0 ; k < pivotInfoNum ; k++ )
                    {
                        // Bit k of j picks pivotT[k] or its complement; for j 6 (binary 00110)
                        // with five axes the weight is (1-t0)·t1·t2·(1-t3)·(1-t4). Since each
                        // factor pair sums to 1, all weights together sum to 1.
                        constant *= attr % 2 == 0 ? (1 - pivotT[k]) : pivotT[k] ;
                        attr /= 2 ;
                    }
                    pivotNParamDistance[j] = constant ;
                }

                float[] paramFloats = new float[pivotHeadInfoShiftVal] ;
                // Samples are widened to float so no term is truncated before summing.
                for ( int j = 0 ; j < pivotHeadInfoShiftVal ; j++ )
                {
                    paramFloats[j] = values[pivotIndices[j]] ;
                }

                // Sum of weight times sample over every corner.
                float result = 0 ;
                for ( int j = 0 ; j < pivotHeadInfoShiftVal ; j++ )
                {
                    result += pivotNParamDistance[j] * paramFloats[j] ;
                }
                
                // Adds 0.5 before the cast, rounding a non-negative sum to nearest; 14.6 becomes
                // 15.
                return (int)(result+0.5f) ;
            }
        }
        
        
        
        /// <summary>
        /// Float counterpart of InterpolateInts with the same corner order; nothing is truncated.
        /// </summary>
        internal static float InterpolateFloats(ModelContext mdc, PivotManager pivotMan, bool[] paramOutside, float[] values)
        {
            int pivotInfoNum = pivotMan.calcPivotValues(mdc, paramOutside);
            short[] pivotIndices = mdc.getPivotIndices();
            float[] pivotT = mdc.getPivotT();

            pivotMan.calcPivotIndices(pivotIndices, pivotT, pivotInfoNum);

            // Zero or negative counts select one sample with no weighting.
            if ( pivotInfoNum <= 0 )
            {
                return values[pivotIndices[0]] ;
            }
            else if ( pivotInfoNum == 1 )
            {
                // 0 <= PosParam < 1
                float val0 = values[pivotIndices[0]] ;
                float val1 = values[pivotIndices[1]] ;
                float pivotT0 = pivotT[0] ;
                // Example: val0 2, val1 6, pivotT0 0.25 gives 3.
                return val0 + (val1 - val0) * pivotT0 ;
            }
            else if ( pivotInfoNum == 2 )
            {
                float val0 = values[pivotIndices[0]] ;
                float val1 = values[pivotIndices[1]] ;
                float val2 = values[pivotIndices[2]] ;
                float val3 = values[pivotIndices[3]] ;

                float pivotT0 = pivotT[0] ;
                float pivotT1 = pivotT[1] ;

                float tmpVal0 = val0+(val1-val0)*pivotT0 , tmpVal2 = val2+(val3-val2)*pivotT0 ;
                // Same as a second lerp; with val0 0, val1 10, val2 20, val3 30 and both fractions
                // 0.5 the rows give 5 and 25 and the result is 15.
                return (1-pivotT1) * tmpVal0 + pivotT1 * tmpVal2 ;
            }
            else if ( pivotInfoNum == 3 )
            {
                // Hexahedron interpolation [xxx,xyx][yxx,yyx], [xxy,xyy][yxy,yyy]
            float val0 = values[pivotIndices[0]] ;
            float val1 = values[pivotIndices[1]] ;
            float val2 = values[pivotIndices[2]] ;
            float val3 = values[pivotIndices[3]] ;
            float val4 = values[pivotIndices[4]] ;
            float val5 = values[pivotIndices[5]] ;
            float val6 = values[pivotIndices[6]] ;
            float val7 = values[pivotIndices[7]] ;
                
            float pivotT0 = pivotT[0] ; float pivotT1 = pivotT[1] ; float pivotT2 = pivotT[2] ;
                
            // Four x blends over corner pairs 0-1, 2-3, 4-5 and 6-7, then two y blends, then one z
            // blend.
            float tmpVal0 = val0+(val1-val0)*pivotT0 ;
            float tmpVal1 = val2+(val3-val2)*pivotT0 ;
            float tmpVal2 = val4+(val5-val4)*pivotT0 ;
            float tmpVal3 = val6+(val7-val6)*pivotT0 ;
            float tmpVal4 = (1-pivotT1)*tmpVal0 + pivotT1*tmpVal1 ;
            float tmpVal5 = (1-pivotT1)*tmpVal2 + pivotT1*tmpVal3 ;
            
            // pivotT2 blends the z = 0 and z = 1 halves.
            return (1-pivotT2)*tmpVal4 + pivotT2*tmpVal5 ;
            }
            else if ( pivotInfoNum == 4 )
            {
                // 16 Point Interpolation

                float val00 = values[pivotIndices[0]] ;
                float val10 = values[pivotIndices[1]] ;
                float val20 = values[pivotIndices[2]] ;
                float val30 = values[pivotIndices[3]] ;
                float val01 = values[pivotIndices[4]] ;
                float val11 = values[pivotIndices[5]] ;
                float val21 = values[pivotIndices[6]] ;
                float val31 = values[pivotIndices[7]] ;
                float val02 = values[pivotIndices[8]] ;
                float val12 = values[pivotIndices[9]] ;
                float val22 = values[pivotIndices[10]] ;
                float val32 = values[pivotIndices[11]] ;
                float val03 = values[pivotIndices[12]] ;
                float val13 = values[pivotIndices[13]] ;
                float val23 = values[pivotIndices[14]] ;
                float val33 = values[pivotIndices[15]] ;

                float pivotT0 = pivotT[0] ;
                float pivotT1 = pivotT[1] ;
                float pivotT2 = pivotT[2] ;
                float pivotT3 = pivotT[3] ;

                // The val names label grid positions, so val10 is sample 1 and val01 sample 4; the
                // pairs blended here still follow the x-fastest order 0-1, 2-3, 4-5 and so on.
                float tmpVal00 = val00+(val10-val00)*pivotT0;
                float tmpVal10 = val20+(val30-val20)*pivotT0;
                float tmpVal20 = val01+(val11-val01)*pivotT0;
                float tmpVal30 = val21+(val31-val21)*pivotT0;
                float tmpVal01 = val02+(val12-val02)*pivotT0;
                float tmpVal11 = val22+(val32-val22)*pivotT0;
                float tmpVal21 = val03+(val13-val03)*pivotT0;
                float tmpVal31 = val23+(val33-val23)*pivotT0;
                
                // Pairs of x results are blended by pivotT1, halving eight values to four; pivotT2
                // and then pivotT3 halve them again below.
                float tmpVal000 = (1-pivotT1)*tmpVal00 + pivotT1*tmpVal10;
                float tmpVal010 = (1-pivotT1)*tmpVal20 + pivotT1*tmpVal30;
                float tmpVal020 = (1-pivotT1)*tmpVal01 + pivotT1*tmpVal11;
                float tmpVal030 = (1-pivotT1)*tmpVal21 + pivotT1*tmpVal31;

                float tmpVal001 = (1-pivotT2)*tmpVal000 + pivotT2*tmpVal010;
                float tmpVal011 = (1-pivotT2)*tmpVal020 + pivotT2*tmpVal030;
                
                return (1-pivotT3)*tmpVal001 + pivotT3*tmpVal011;
            }
            else
            {
                // ND , for 5-degree and greater than it.
                int pivotHeadInfoShiftVal = 1 << pivotInfoNum ;
                float[] pivotNParamDistance = new float[pivotHeadInfoShiftVal] ;

                for ( int j = 0 ; j < pivotHeadInfoShiftVal ; j++ )
                {
                    int attr = j ;
                    float constant = 1 ;
                    for ( int k = 0 ; k < pivotInfoNum ; k++ )
                    {
                        constant *= attr % 2 == 0 ? (1 - pivotT[k]) : pivotT[k] ;
                        attr /= 2 ;
                    }
                    pivotNParamDistance[j] = constant ;
                }

                float[] paramFloats = new float[pivotHeadInfoShiftVal] ;
                for ( int j = 0 ; j < pivotHeadInfoShiftVal ; j++ )
                {
                    paramFloats[j] = values[pivotIndices[j]] ;
                }

                float result = 0 ;
                for ( int j = 0 ; j < pivotHeadInfoShiftVal ; j++ )
                {
                    result += pivotNParamDistance[j] * paramFloats[j] ;
                }
                // Returned unrounded, unlike the integer version.
                return result ;
            }
        }
        
        /// <summary>
        /// Blends whole point arrays: each element of plainsPoints holds at least needPointCount
        /// interleaved x,y pairs, and result pairs go to dstPoints from start, advancing step
        /// floats per pair.
        /// </summary>
        internal static void InterpolatePoints(ModelContext mdc, PivotManager pivotMan, bool[] paramOutside, int needPointCount, List<float[]> plainsPoints, float[] dstPoints, int start, int step)
        {
            int pivotInfoNum = pivotMan.calcPivotValues(mdc, paramOutside);
            var pivotIndices = mdc.getPivotIndices();
            var pivotT = mdc.getPivotT();

            pivotMan.calcPivotIndices(pivotIndices, pivotT, pivotInfoNum);

            // Floats read from each source array.
            var needPointCountX2 = needPointCount * 2 ;
            // Example: needPointCount 3, start 1, step 4 writes x,y at 1-2, 5-6 and 9-10, so
            // dstPoints must reach index 10.
            var pointDstIdx = start ;

            if ( pivotInfoNum <= 0 )
            {
                var plain = plainsPoints[pivotIndices[0]] ;

                // Tightly packed output at offset 0 matches the source layout, so one copy
                // suffices.
                if ( step == 2 && start == 0 )
                {
                    Array.Copy( plain, 0, dstPoints, 0, needPointCountX2 ) ;
                }
                else
                {
                    // Copies pair by pair, so a step larger than 2 leaves gaps in dstPoints
                    // between pairs.
                    int i = 0;
                    while (i < needPointCountX2)
                    {
                        dstPoints[pointDstIdx] = plain[i++] ;
                        dstPoints[pointDstIdx + 1] = plain[i++] ;
                        
                        pointDstIdx += step ;
                    }
                }
            }
            else if ( pivotInfoNum == 1 )
            {
                var plainA = plainsPoints[pivotIndices[0]] ;
                var plainB = plainsPoints[pivotIndices[1]] ;
                var posPivotT = pivotT[0] ;
                // Weights are computed once outside the loop and applied to every coordinate.
                var pivotTComplement = 1 - posPivotT ;

                var n = 0;
                while (n < needPointCountX2)
                {
                    // Example: plainA value 4, plainB value 8, posPivotT 0.25 gives 4·0.75 +
                    // 8·0.25 = 5.
                    dstPoints[pointDstIdx] = plainA[n] * pivotTComplement + plainB[n] * posPivotT ;
                    n++ ;

                    dstPoints[pointDstIdx + 1] = plainA[n] * pivotTComplement + plainB[n] * posPivotT ;
                    n++ ;

                    pointDstIdx += step ;
                }
            }
            else if ( pivotInfoNum == 2 )
            {
                var plainAX = plainsPoints[pivotIndices[0]] ;
                var plainAY = plainsPoints[pivotIndices[1]] ;
                var plainBX = plainsPoints[pivotIndices[2]] ;
                var plainBY = plainsPoints[pivotIndices[3]] ;
                var xt = pivotT[0] ;
                var yt = pivotT[1] ;
                var complementT1 = 1 - xt ;
                var complementT2 = 1 - yt ;
                // Bilinear weights for corners 0 to 3; with xt 0.25 and yt 0.5 they are 0.375,
                // 0.125, 0.375 and 0.125, summing to 1.
                var wx = complementT2 * complementT1 ;
                var wy = complementT2 * xt ;
                var wz = yt * complementT1 ;
                var ws = yt * xt ;

                var n = 0;
                while (n < needPointCountX2)
                {
                    // The same four weights apply to x and y, which sit at consecutive positions n
                    // and n + 1.
                    dstPoints[pointDstIdx] = wx * plainAX[n] + wy * plainAY[n] + wz * plainBX[n] + ws * plainBY[n] ;
                    n++ ;

                    dstPoints[pointDstIdx + 1] = wx * plainAX[n] + wy * plainAY[n] + wz * plainBX[n] + ws * plainBY[n] ;
                    n++ ;
                    pointDstIdx += step ;
                }
            }
            else if ( pivotInfoNum == 3 )
            {
                var plain0 = plainsPoints[pivotIndices[0]] ;
                var plain1 = plainsPoints[pivotIndices[1]] ;
                var plain2 = plainsPoints[pivotIndices[2]] ;
                var plain3 = plainsPoints[pivotIndices[3]] ;
                var plain4 = plainsPoints[pivotIndices[4]] ;
                var plain5 = plainsPoints[pivotIndices[5]] ;
                var plain6 = plainsPoints[pivotIndices[6]] ;
                var plain7 = plainsPoints[pivotIndices[7]] ;
                var xt = pivotT[0] ;
                var yt = pivotT[1] ;
                var zt = pivotT[2] ;
                var complementX = 1 - xt ;
                var complementY = 1 - yt ;
                var complementZ = 1 - zt ;
                // Each weight takes the x, y and z fraction or its complement according to bits 0,
                // 1 and 2 of the corner number.
                var w0 = complementZ * complementY * complementX ;
                var w1 = complementZ * complementY * xt ;
                var w2 = complementZ * yt * complementX ;
                var w3 = complementZ * yt * xt ;
                var w4 = zt * complementY * complementX ;
                var w5 = zt * complementY * xt ;
                var w6 = zt * yt * complementX ;
                var w7 = zt * yt * xt ;


                var n = 0;
                while (n < needPointCountX2)
                {
                    // With all fractions 0 only w0 is 1, so the point equals plain0's.
                    dstPoints[pointDstIdx] = w0 * plain0[n] + w1 * plain1[n] + w2 * plain2[n] + w3 * plain3[n] + w4 * plain4[n] + w5 * plain5[n] + w6 * plain6[n] + w7 * plain7[n] ;
                    n++ ;

                    dstPoints[pointDstIdx + 1] = w0 * plain0[n] + w1 * plain1[n] + w2 * plain2[n] + w3 * plain3[n] + w4 * plain4[n] + w5 * plain5[n] + w6 * plain6[n] + w7 * plain7[n] ;
                    n++ ;

                    pointDstIdx += step ;
                }
            }
            else if ( pivotInfoNum == 4 )
            {
                var plain0 = plainsPoints[pivotIndices[0]] ;
                var plain1 = plainsPoints[pivotIndices[1]] ;
                var plain2 = plainsPoints[pivotIndices[2]] ;
                var plain3 = plainsPoints[pivotIndices[3]] ;
                var plain4 = plainsPoints[pivotIndices[4]] ;
                var plain5 = plainsPoints[pivotIndices[5]] ;
                var plain6 = plainsPoints[pivotIndices[6]] ;
                var plain7 = plainsPoints[pivotIndices[7]] ;
                var plain8 = plainsPoints[pivotIndices[8]] ;
                var plain9 = plainsPoints[pivotIndices[9]] ;
                var plain10 = plainsPoints[pivotIndices[10]] ;
                var plain11 = plainsPoints[pivotIndices[11]] ;
                var plain12 = plainsPoints[pivotIndices[12]] ;
                var plain13 = plainsPoints[pivotIndices[13]] ;
                var plain14 = plainsPoints[pivotIndices[14]] ;
                var plain15 = plainsPoints[pivotIndices[15]] ;
                var xt = pivotT[0] ;
                var yt = pivotT[1] ;
                var zt = pivotT[2] ;
                var wt = pivotT[3] ;
                var complementX = 1 - xt ;
                var complementY = 1 - yt ;
                var complementZ = 1 - zt ;
                var complementW = 1 - wt ;
                // Sixteen weights wa to wp follow corners 0 to 15, bit 3 choosing wt or its
                // complement.
                var wa = complementW * complementZ * complementY * complementX ;
                var wb = complementW * complementZ * complementY * xt ;
                var wc = complementW * complementZ * yt * complementX ;
                var wd = complementW * complementZ * yt * xt ;
                var we = complementW * zt * complementY * complementX ;
                var wf = complementW * zt * complementY * xt ;
                var wg = complementW * zt * yt * complementX ;
                var wh = complementW * zt * yt * xt ;
                var wi = wt * complementZ * complementY * complementX ;
                var wj = wt * complementZ * complementY * xt ;
                var wk = wt * complementZ * yt * complementX ;
                var wl = wt * complementZ * yt * xt ;
                var wm = wt * zt * complementY * complementX ;
                var wn = wt * zt * complementY * xt ;
                var wo = wt * zt * yt * complementX ;
                var wp = wt * zt * yt * xt ;

                var n = 0;
                while (n < needPointCountX2)
                {
                    // With all fractions 1 only wp is 1, so the point equals plain15's.
                    dstPoints[pointDstIdx] = wa * plain0[n] + wb * plain1[n] + wc * plain2[n] + wd * plain3[n] + we * plain4[n] + wf * plain5[n] + wg * plain6[n] + wh * plain7[n] + wi * plain8[n] + wj * plain9[n] + wk * plain10[n] + wl * plain11[n] + wm * plain12[n] + wn * plain13[n] + wo * plain14[n] + wp * plain15[n] ;
                    n++ ;

                    dstPoints[pointDstIdx + 1] = wa * plain0[n] + wb * plain1[n] + wc * plain2[n] + wd * plain3[n] + we * plain4[n] + wf * plain5[n] + wg * plain6[n] + wh * plain7[n] + wi * plain8[n] + wj * plain9[n] + wk * plain10[n] + wl * plain11[n] + wm * plain12[n] + wn * plain13[n] + wo * plain14[n] + wp * plain15[n] ;
                    n++ ;

                    pointDstIdx += step ;
                }
            }
            else
            { //N
                // General case: weights and source arrays are gathered once per call so the
                // per-point loop only multiplies and adds.
                var pivotHeadInfoShiftVal = 1 << pivotInfoNum;
                var weights = new float[pivotHeadInfoShiftVal];
                var plainMats = new float[pivotHeadInfoShiftVal][];

                for (var j = 0; j < pivotHeadInfoShiftVal; j++)
                {
                    var attr = j;
                    float constant = 1;
                    for (var k = 0; k < pivotInfoNum; k++)
                    {
                        constant *= attr % 2 == 0 ? (1 - pivotT[k]) : pivotT[k];
                        attr /= 2;
                    }

                    weights[j] = constant;
                    // Keeps the array reference so each corner's list lookup happens once.
                    plainMats[j] = plainsPoints[pivotIndices[j]];
                }


                var n = 0;

                // Walks pairs, advancing n by 2 and the destination by step.
                while (n < needPointCountX2)
                {
                    float tmpVal1 = 0;
                    float tmpVal2 = 0;

                    var n1 = n + 1;

                    // Each pair accumulates x at n and y at n + 1 over all corners before being
                    // written.
                    for (var j = 0; j < pivotHeadInfoShiftVal; j++)
                    {
                        tmpVal1 += weights[j] * plainMats[j][n];
                        tmpVal2 += weights[j] * plainMats[j][n1];
                    }


                    dstPoints[pointDstIdx] = tmpVal1;
                    dstPoints[pointDstIdx + 1] = tmpVal2;
                    n += 2;
                    pointDstIdx += step;
                }
            }
        }
    }
}
