/*
 * Bindable entry for one sharing app. The label, image, command and visibility flags notify
 * changes through the Reactive attribute, but AppType does not. New instances start visible with
 * the spinner hidden.
 */
using MelneDor.Common.Applications.Services;
using System.Windows.Input;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Tortenex.CrmDesktop.ViewModels.Models;

public class SharingAppInfo: ReactiveObject
{

	[Reactive]
	public string DisplayLabel { get; set; }

	[Reactive]
	public string ImagePath { get; set; }

	public EngageLinkApps AppType { get; set; }

	[Reactive]
	public ICommand Command { get; set; }

	[Reactive]
	public bool IsVisible { get; set; }

	[Reactive]
	public bool IsSpinnerVisible { get; set; }

	public SharingAppInfo()
	{
		IsVisible = true;
		IsSpinnerVisible = false;
	}
}
