using System;
using Microsoft.UI.Xaml.Media;

namespace SeltaVo.ViewModel.HomePage;

/// <summary>
/// An item of the home page's multichannel widget (an engagement, a bounce, an unsubscribe): the
/// widget orders items by ComparedDateTime and marks them by AlertPriority and AlertColor.
/// </summary>
public interface IHPMultiChannel
{
    /// <summary>The alert priority value (for example "urgent__v").</summary>
    string AlertPriority { get; }

    Brush AlertColor { get; }

    /// <summary>The time the item is sorted by.</summary>
    DateTime ComparedDateTime { get; }
}
