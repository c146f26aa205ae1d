namespace Tortenex.CrmDesktop.Views.Windows;

/// <summary>
/// The frame a <see cref="WindowBase"/> draws (WindowBase.SetWindowsStyle maps each value to its window style bits).
/// </summary>
public enum WindowStyle
{
	None,
	SingleBorderWindow,
	ThreeDBorderWindow,
	ToolWindow
}

/// <summary>
/// The presenter state of a <see cref="WindowBase"/>: Restored, Minimized and Maximized through the overlapped
/// presenter, FullScreen and Compact (compact overlay) through their own presenters.
/// </summary>
public enum WindowState
{
	Restored,
	Minimized,
	Maximized,
	FullScreen,
	Compact
}

/// <summary>
/// Which of the minimize, maximize and sizing-frame bits a <see cref="WindowBase"/> carries.
/// </summary>
public enum ResizeMode
{
	NoResize,
	CanMinimize,
	CanResize
}

/// <summary>
/// What a window hands out of itself to code that only knows it as a window (see WindowBase).
/// </summary>
public interface IWindowBase
{
	Microsoft.UI.Windowing.AppWindow AppWindow { get; }
}
