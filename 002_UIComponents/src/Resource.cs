/*
 * Exposes the generated Android resource designer's members under the UI.Components namespace
 * without adding any.
 */
namespace UI.Components
{
    public class Resource : _Microsoft.Android.Resource.Designer.Resource
    {
    }
}
