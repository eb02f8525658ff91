/*
 * Exposes the converter's 16-float matrix as a Unity Matrix4x4, copied on the first request and
 * reused after that, along with a texture slot.
 */
using UnityEngine;

namespace live2d
{
    public class ColorConverterUnity : ColorConverter
    {
        protected Texture2D convertTexture;

        protected bool isMatrixCached = false;
        protected Matrix4x4 matrixCache = new Matrix4x4();

        public ColorConverterUnity()
        {
        }

        public Texture2D getTexture()
        {
            return convertTexture;
        }

        public Matrix4x4 getConvertMatrix()
        {
            // Once cached, later edits to the data matrix are not seen unless isMatrixCached is
            // set back to false.
            if (isMatrixCached)
            {
                return matrixCache;
            }

            float[] matrixSrc = data.getMatrix();

            for (int i = 0; i < 16; i++)
            {
                // Matrix4x4's single-index accessor is column-major, so element i goes to row i%4,
                // column i/4; for example, index 1 lands at row 1, column 0.
                matrixCache[i] = matrixSrc[i];
            }

            isMatrixCached = true;

            return matrixCache;
        }
    }
}
