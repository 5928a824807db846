using Microsoft.Extensions.Localization;

namespace FenvaTix.Base.Student
{
    public class AppResources
    {
        /// <summary>
        /// Empty constructor.
        /// </summary>
        public AppResources()
        {
        }
    }
#if ANDROID
    public partial class Resource : _Microsoft.Android.Resource.Designer.Resource
    { }
#endif
}
