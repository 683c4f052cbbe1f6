// Stand-in for the Android build's generated _Microsoft.Android.Resource.Designer classes: empty, as on a non-Android target.
namespace _Microsoft.Android.Resource.Designer
{
    /// <summary>
    /// Empty, unlike the generated Android class, which holds resource IDs.
    /// </summary>
    public class Resource
    {
    }

    public class ResourceConstant
    {
    }
}
