/*
 * Base for identifier types that keep their string in id. releaseStored_notForClientCall empties
 * all four ID-type caches in one call.
 */
namespace live2d
{
    public class ID
    {
        protected string id;

        public ID()
        {
        }

        public string ToString()
        {
            // Returns null if a subclass never assigned id.
            return id;
        }

        public static void releaseStored_notForClientCall()
        {
            ParamID.ClearIdCache();
            BaseDataID.ClearCache();
            DrawDataID.ClearCache();
            PartsDataID.ClearIdCache();
        }
    }
}
