/*
 * Contract for a modal view model that is set up asynchronously with key messages and exposes an
 * account selector.
 */
namespace MelneDor.Common.Applications.Interfaces
{
	using System.Collections.Generic;
	using System.Threading.Tasks;

	using Tortenex.CrmDesktop.Common.Interfaces;
	using MelneDor.Common.Applications.Models;

	public interface IAccountSelectorModalVM : IModalVM, IViewModel
	{
		Task Init(IList<LogicalKeyMessage> keyMessages);

		IFullClientAccountSelectorVM IAccountVM { get; }
	}
}
