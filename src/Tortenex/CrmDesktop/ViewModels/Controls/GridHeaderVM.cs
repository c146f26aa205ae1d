/*
 * Column header view model for a sortable grid. It holds the header text, a command, the sort
 * parameter and direction, and a slide comparer whose IsSortDescending follows SortDirection.
 */
using ReactiveUI;
using System;
using System.Windows.Input;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.ViewModels.Features;

namespace Tortenex.CrmDesktop.ViewModels.Controls;

public class GridHeaderVM : ViewModelBase
{
    private string _HeaderText;
    public string HeaderText
    {
        get => _HeaderText;
        set => this.RaiseAndSetIfChanged(ref _HeaderText, value);
    }

    private bool _IsSortable;
    public bool IsSortable
    {
        get => _IsSortable;
        set => this.RaiseAndSetIfChanged(ref _IsSortable, value);
    }

    private ICommand _Command;
    public ICommand Command
    {
        get => _Command;
        set => this.RaiseAndSetIfChanged(ref _Command, value);
    }

    /// <summary>
    /// Each change is pushed into PresentationSlideComparer by the constructor subscription.
    /// </summary>
    private Direction _SortDirection;
    public Direction SortDirection
    {
        get => _SortDirection;
        set => this.RaiseAndSetIfChanged(ref _SortDirection, value);
    }

    /// <summary>
    /// _SlideSort backs the SortParameter property.
    /// </summary>
    private SortParameter _SlideSort;
    public SortParameter SortParameter
    {
        get => _SlideSort;
        set => this.RaiseAndSetIfChanged(ref _SlideSort, value);
    }

    private PresentationSlideComparer _PresentationSlideComparer;
    public PresentationSlideComparer PresentationSlideComparer
    {
        get => _PresentationSlideComparer;
        set => this.RaiseAndSetIfChanged(ref _PresentationSlideComparer, value);
    }

    /// <summary>
    /// Default Constructor
    /// </summary>
    public GridHeaderVM() : base()
    {
        // Subscribing to changes in SortDirection to update the PresentationSlideComparer
        this.WhenAnyValue(vm => vm.SortDirection)
            .Subscribe(x => UpdateComparerDirection(x));
    }

    /// <summary>
    /// Does nothing while no comparer is set. The constructor's subscription fires at once while
    /// the comparer is still null, so a comparer assigned later picks up the direction only on the
    /// next SortDirection change. Down makes the comparer descending; every other direction makes
    /// it ascending.
    /// </summary>
    private void UpdateComparerDirection(Direction direction)
    {
        if (PresentationSlideComparer != null)
        {
            PresentationSlideComparer.IsSortDescending = direction == Direction.Down; 
        }
    }

}
