/*
 * Holds one color-conversion setting: a method type, two main-line levels defaulting to 1.0 and
 * 0.5, and a 16-float matrix.
 */
using System;

namespace live2d
{
    public class ColorConvertData
    {
        public ColorConvertMethod methodType;

        public float mainLineHigh = 1.0f;
        public float mainLineLow = 0.5f;

        protected float[/* 16 */] matrix = new float[16];

        public ColorConvertData()
        {
        }

        public float[] getMatrix()
        {
            return matrix;
        }

        public override string ToString()
        {
            return base.ToString() + String.Format(" type:{0}", methodType.ToString());
        }
    }
}
