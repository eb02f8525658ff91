/*
 * Wraps one ColorConvertData and appends that data's text to its own ToString output.
 */
namespace live2d
{
    public class ColorConverter
    {
        public ColorConvertData data = new ColorConvertData();

        public ColorConverter()
        {
        }

        public override string ToString()
        {
            return base.ToString() + " data:" + data.ToString();
        }
    }
}
