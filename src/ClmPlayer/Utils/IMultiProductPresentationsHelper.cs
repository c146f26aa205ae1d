/*
 * Chooses one presentation from candidates for a source key message, given a XAML root and whether
 * the presentation id is valid.
 */
using System.Collections.Generic;
using MelneDor.Common.Applications.Models;
using Microsoft.UI.Xaml;

namespace ClmPlayer.Utils;

public interface IMultiProductPresentationsHelper
{
    public LogicalPresentation SelectOne(LogicalKeyMessage sourceKeyMessage, IEnumerable<LogicalPresentation> targetPresentations, XamlRoot root, bool isPresentationIdValid);
    bool IsClmTestingFeaturesEnabled { get; set; }
}
