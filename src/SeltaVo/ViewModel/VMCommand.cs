/*
 * Wraps a ReactiveCommand with what a view needs to show it: a name, a bindable label, a
 * known-command tag, allow and show flags and a sort order. It also mirrors the command's
 * CanExecute stream into a plain bindable property. A protected constructor builds an inert
 * placeholder exposed as NoOp, and the non-generic subclass fixes both type parameters to Unit.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive;
using System.Reactive.Linq;

namespace SeltaVo.ViewModel
{
	public class VMCommand<TParam, TResult> : ReactiveObject
	{
		private readonly ObservableAsPropertyHelper<bool> _canExecute;

		public string Name { get; }

		[Reactive]
		public string Label { get; set; }

		public ReactiveCommand<TParam, TResult> Command { get; }

		public KnownCommand KnownCommand { get; }

		[Reactive]
		public bool IsAllowing { get; set; }

		[Reactive]
		public bool IsShowing { get; set; }

		public bool CanExecute => _canExecute.Value;

		[Reactive]
		public int SortOrder { get; set; }

		public bool IsNoOp { get; }

		public VMCommand(
			ReactiveCommand<TParam, TResult> command,
			string name,
			string label,
			KnownCommand knownCommand = KnownCommand.None,
			bool isAllowing = true,
			bool isShowing = true)
		{
			Command = command;
			Name = name;
			Label = label;
			KnownCommand = knownCommand;
			IsAllowing = isAllowing;
			IsShowing = isShowing;
			SortOrder = 0;
			IsNoOp = false;

			// Starts at false, so CanExecute reads false until the command's stream first emits.
			_canExecute = command.CanExecute.ToProperty(this, x => x.CanExecute, initialValue: false);
		}

		protected VMCommand()
		{
			// The placeholder command only returns the default result, and its CanExecute below is
			// always false, so it can be bound without doing anything.
			Command = ReactiveCommand.Create<TParam, TResult>(_ => default!);
			Name = string.Empty;
			Label = string.Empty;
			IsNoOp = true;
			KnownCommand = KnownCommand.None;

			_canExecute = Observable.Return(false).ToProperty(this, x => x.CanExecute, initialValue: false);
		}

		/// <summary>
		/// Static per closed generic type, so each TParam and TResult pair gets its own shared
		/// placeholder.
		/// </summary>
		public static VMCommand<TParam, TResult> NoOp { get; } = new VMCommand<TParam, TResult>();
	}

	public class VMCommand : VMCommand<Unit, Unit>
	{
		public VMCommand(
			ReactiveCommand<Unit, Unit> command,
			string name,
			string label,
			KnownCommand knownCommand = KnownCommand.None,
			bool isAllowing = true,
			bool isShowing = true) : base(command, name, label, knownCommand, isAllowing, isShowing)
		{
		}

		private VMCommand()
		{
		}

		/// <summary>
		/// Hides the base NoOp so callers of the Unit form get a VMCommand-typed placeholder, which
		/// is a separate instance from VMCommand&lt;Unit, Unit&gt;.NoOp.
		/// </summary>
		public static new VMCommand NoOp { get; } = new VMCommand();
	}
}
