#if ANDROID
using _Microsoft.Android.Resource.Designer;

namespace FenvaTix.App.Base
{
    /// <summary>
    /// Exposes the generated Android resource ids under this namespace.
    /// </summary>
    public class Resource : _Microsoft.Android.Resource.Designer.Resource
    {
    }
}
#endif
