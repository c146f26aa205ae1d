/*
 * Contract for a service with asynchronous initialization that exposes a JSON string and an
 * observable initialization signal.
 */
namespace MelneDor.Common.Applications.Interfaces
{
	using System;
	using System.Threading.Tasks;

	public interface ICcmTranslatorExceptionService
	{
		string ExceptionJson { get; }

		IObservable<bool> OnInitialized { get; }

		Task<bool> Initialize();
	}
}
