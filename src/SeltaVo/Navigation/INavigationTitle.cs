using SeltaVo.Metadata;

namespace SeltaVo.Navigation
{
	/// <summary>
	/// Represents an object to be used as a NavigationParameter that supports a NavTitle and VmObjectState property
	/// </summary>
    public interface INavigationTitle
	{
		/// <summary>
		/// Title shown for the page that receives this object as its navigation parameter.
		/// </summary>
		string GetNavTitle();
		eObjectState VMState { get; }
	}
}
