/*
 * Contract for saving a presentation: read-only name, product, language and label fields, plus
 * save, cancel and add-labels actions. Save receives a name, an MProduct and a language and
 * returns a bool.
 */
using SeltaVo.Model;
using Tortenex.CrmDesktop.Common.Features;

namespace ClmPlayer.Interfaces;

public interface ISavePresentationCore
{
    #region properties
    public string Title { get; }
    public string PresName { get; }
    public string ProductId { get; }
    public string Language { get; }
    public string AllSelectedLabels { get; }
    #endregion properties

    #region methods
    public bool SaveAndTakeActionIfPending(string presName, MProduct product, string language);
    public void Cancel(bool isCloseConfirmed);
    public void ShowAddLabelsWindow();
    #endregion methods
}
