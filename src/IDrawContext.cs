/*
 * Per-draw state for one IDrawData source: the part index, interpolated draw order and opacities,
 * a clip context, and the flags that decide whether the item is usable.
 */
namespace live2d
{
    public class IDrawContext
    {
        public bool[] paramOutside = new bool[1];
        public IDrawData srcPtr;
        public int partsIndex;

        public int interpolatedDrawOrder;
        public float interpolatedOpacity;
        public float partsOpacity;

        public bool available = true;
        public float baseOpacity = 1.0f;

        internal ClipManager.ClipContext clipBufPre_clipContext;

        protected IDrawContext(IDrawData src)
        {
            srcPtr = src;
        }

        public bool isParamOutside()
        {
            return paramOutside[0];
        }

        public bool isAvailable()
        {
            // The item is usable only when available is true and paramOutside[0] is false; for
            // example, available true with paramOutside[0] true gives false.
            return available ? !paramOutside[0] : false;
        }
    }
}
