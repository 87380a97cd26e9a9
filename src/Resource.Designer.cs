using _Microsoft.Android.Resource.Designer;

namespace ViewNi
{
	public class Resource : _Microsoft.Android.Resource.Designer.ResourceConstant
	{
	}
}
