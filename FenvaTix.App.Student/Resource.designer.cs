#if ANDROID
namespace FenvaTix.App.Student {
	public class Resource : _Microsoft.Android.Resource.Designer.ResourceConstant {
	}
}
#endif
