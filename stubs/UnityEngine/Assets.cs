// Stand-in for Unity's asset bundles and the legacy WWW type: types only.
namespace UnityEngine
{
    public class AssetBundle : Object
    {
    }

    public class WWW
    {
    }
}
