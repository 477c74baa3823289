using System.Runtime.CompilerServices;
using _Microsoft.Android.Resource.Designer;

namespace MauiAppCardReader2
{
	public class Resource : ResourceConstant
	{
		public Resource()
		{
		}
	}
}
