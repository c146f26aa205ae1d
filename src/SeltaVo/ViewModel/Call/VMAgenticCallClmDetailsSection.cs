/*
 * Shows one entry per CLM presentation, using that presentation's first key message, and loads
 * each entry's thumbnail; the section is hidden when there are none.
 */
using System.Collections.ObjectModel;
using System.Linq;
using DynamicData;
using SeltaVo.Model;

namespace SeltaVo.ViewModel.Call
{
    public class VMAgenticCallClmDetailsSection : VMAgenticCallSection
    {
        public ObservableCollection<CallKeyMessage> Presentations { get; } = new();

        public VMAgenticCallClmDetailsSection(string title, VMCallReport callReport, VMAgenticCall parentAgenticCall)
            : base(AgenticCallSectionType.ClmDetails, true, title, callReport, parentAgenticCall)
        {
            Refresh();
        }

        public override void Refresh()
        {
            base.Refresh();
            Presentations.Clear();
            // Sorting before GroupBy matters: groups keep element order, so First picks the
            // message with the lowest display order, with ties broken by id.
            Presentations.AddRange(CallReport.CallCLMKeyMessages
                .OrderBy(keyMessage => keyMessage.CallKey.display_order__v)
                .ThenBy(keyMessage => keyMessage.CallKey.id)
                .GroupBy(keyMessage => keyMessage.CallKey.clm_presentation_name__v)
                .Select(presentation => presentation.First()));

            foreach (var keyMessage in Presentations)
            {
                keyMessage.SetThumbImage();
            }

            IsVisible = Presentations.Count > 0;
        }
    }
}
