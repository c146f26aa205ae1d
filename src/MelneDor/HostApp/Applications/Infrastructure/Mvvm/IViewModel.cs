/*
 * Obsolete view model contract that exposes only its View object.
 */
using System;

namespace MelneDor.HostApp.Applications.Infrastructure.Mvvm {
	[Obsolete]
	public interface IViewModel {
		object View { get; }
	}
}
