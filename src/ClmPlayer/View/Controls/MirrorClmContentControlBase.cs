/*
 * Gives mirror content controls a ReactiveUI base typed to IVMMirrorClmContentControl.
 */
using ClmPlayer.ViewModel;
using ReactiveUI;

namespace ClmPlayer.View.Controls;

public abstract class MirrorClmContentControlBase : ReactiveUserControl<IVMMirrorClmContentControl> { }
