/*
 * An empty base type that holds no state and has only a no-argument constructor.
 */
namespace live2d
{
    public class IContextData
    {
        public IContextData()
        {
        }
    }
}
