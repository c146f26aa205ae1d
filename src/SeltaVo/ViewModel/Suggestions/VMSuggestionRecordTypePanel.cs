/*
 * Builds the summary panel for one suggestion record type. It resolves a display label from
 * metadata, then creates a dial from the suggestions and up to two bar graphs from the suggestion
 * tags. The constructor runs the whole setup once. A record type that is not among the updatable
 * types of suggestion__v stops the setup right after the lookup, leaving the dial and graphs
 * unset. The Show flags tell the view whether each bar graph has data.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using SeltaVo;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Utils;
using SeltaVo.View.Suggestions;
using SeltaVo.ViewModel;
using Windows.Foundation;
using Windows.UI;
using Microsoft.UI.Xaml;
using SeltaVo.Repository;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;

namespace SeltaVo.ViewModel.Suggestions
{
    class VMSuggestionRecordTypePanel : TortenexObservableObject
    {
        /// <summary>
        /// Resolved from the service locator when the object is created, before either constructor
        /// body runs.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// A plain field, so changing it raises no change notice.
        /// </summary>
        public string RecordTypeId;

        private string _recordTypeLabel;

        public string RecordTypeLabel
        {
            get { return _recordTypeLabel; }
            set
            {
                _recordTypeLabel = value;
                RaisePropertyChanged("RecordTypeLabel");
            }
        }

        private VMSuggestionDial _vmSuggestionDial;
        public VMSuggestionDial VMSuggestionDial
        {
            get { return _vmSuggestionDial; }
            set
            {
                _vmSuggestionDial = value;
                RaisePropertyChanged("VMSuggestionDial");
            }
        }

        private VMSuggestionBarGraph _vmSuggestionBarGraph;

        public VMSuggestionBarGraph VMSuggestionBarGraph
        {
            get { return _vmSuggestionBarGraph; }
            set
            {
                _vmSuggestionBarGraph = value;
                RaisePropertyChanged("VMSuggestionBarGraph");
            }
        }

        private VMSuggestionBarGraph _vmSuggestionBarGraph2;

        public VMSuggestionBarGraph VMSuggestionBarGraph2
        {
            get { return _vmSuggestionBarGraph2; }
            set
            {
                _vmSuggestionBarGraph2 = value;
                RaisePropertyChanged("VMSuggestionBarGraph2");
            }
        }

        private Visibility _showBarGraph;

        public Visibility ShowBarGraph
        {
            get { return _showBarGraph; }
            set
            {
                _showBarGraph = value;
                RaisePropertyChanged("ShowBarGraph");
            }
        }

        /// <summary>
        /// Starts collapsed so the second graph stays hidden when no tag data is given, because
        /// only the first flag is set in that case.
        /// </summary>
        private Visibility _showAdditionalBarGraph = Visibility.Collapsed;

        public Visibility ShowAdditionalBarGraph
        {
            get { return _showAdditionalBarGraph; }
            set
            {
                _showAdditionalBarGraph = value;
                RaisePropertyChanged("ShowAdditionalBarGraph");
            }
        }



        public VMSuggestionRecordTypePanel()
        {

        }
        public VMSuggestionRecordTypePanel(String recordTypeId, List<MSuggestion> sugData, List<MSuggestionTag> sugTagData)
        {
            RecordTypeId = recordTypeId;

            // Keys the updatable suggestion record types by id, so the passed id can be checked
            // and its label read.
            var updatedSuggestionObjects = _metadataProvider.GetObjectTypes("suggestion__v", Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.Updatable).ToDictionarySafe(x => x.Id, x => x);
            if (updatedSuggestionObjects.ContainsKey(recordTypeId))
            {
                RecordTypeLabel = updatedSuggestionObjects[recordTypeId].Label;
            }
            else
            {
                //If recordtype id is not present in recordtype map, that means the record type is unsupported. 
                return;
            }

            // The dial is built from the raw suggestion list; a null list gives a dial with
            // nothing set.
            VMSuggestionDial = new VMSuggestionDial(sugData);

            if (sugTagData != null)
            {
                // The first graph uses tags of type driver__v and the second uses product__v; each
                // graph is shown only when it produced at least one data entry.
                VMSuggestionBarGraph = new VMSuggestionBarGraph(sugTagData, "driver__v");
                if (VMSuggestionBarGraph.Data.Count > 0)
                {
                    ShowBarGraph = Visibility.Visible;
                }
                else
                {
                    ShowBarGraph = Visibility.Collapsed;
                }

                VMSuggestionBarGraph2 = new VMSuggestionBarGraph(sugTagData, "product__v");
                if (VMSuggestionBarGraph2.Data.Count > 0)
                {
                    ShowAdditionalBarGraph = Visibility.Visible;
                }
                else
                {
                    ShowAdditionalBarGraph = Visibility.Collapsed;
                }
            }
            else
            {
                ShowBarGraph = Visibility.Collapsed;
            }
        }
    }
}
