/*
 * Builds the data for a bar chart of suggestion tags. Tags of one object type are grouped by
 * driver or by product, the groups are ranked by size, and they become at most four bars, each
 * split into normal and urgent counts. All the work happens once, in Initialize, which only the
 * two-argument constructor calls; the parameterless constructor leaves Data empty and ChartTitle
 * null. Bar widths are scaled against the largest bar, and Data is filled in display order, with
 * any Other bar placed last.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommonServiceLocator;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace SeltaVo.ViewModel.Suggestions
{
    public class VMSuggestionBarGraph : TortenexObservableObject
    {
        /// <summary>
        /// Resolved from the service locator when the object is constructed, so the locator must be
        /// set up before any instance is created, including through the parameterless constructor.
        /// </summary>
        IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        private string RecordTypeDeveloperName;
        private string _chartTitle;
        private List<MSuggestionTag> TagData = new();
        /// <summary>
        /// Maps a driver value or product key to its tags. Initialize replaces it with a copy
        /// ordered by descending group size, and later steps read it by position through ElementAt.
        /// </summary>
        private Dictionary<string, List<MSuggestionTag>> RecordTypeToTagMap = new();
        private ObservableCollection<BarGraphData> _data = new();
        public ObservableCollection<BarGraphData> Data
        {
            get => _data;
            set
            {
                _data = value;
                RaisePropertyChanged(nameof(Data));
            }
        }
        public string ChartTitle
        {
            get => _chartTitle;
            set
            {
                _chartTitle = value;
                RaisePropertyChanged(nameof(ChartTitle));
            }
        }
        /// <summary>
        /// One bar of the chart: its label, its normal and urgent counts, its overall width, the
        /// fraction of that width for each priority, and its display position.
        /// </summary>
        public class BarGraphData : TortenexObservableObject
        {
            string _tagTitle = "";
            double _urgentPercentageWidth;
            double _normalPercentageWidth;
            double _totalBarWidth;
            int _numNormal;
            int _numUrgent;
            int _positionIndex;
            /// <summary>
            /// Fraction of the bar, from 0 to 1, taken by urgent tags; Initialize sets it to urgent
            /// / (normal + urgent).
            /// </summary>
            public double UrgentPercentageWidth
            {
                get => _urgentPercentageWidth;
                set
                {
                    _urgentPercentageWidth = value;
                    RaisePropertyChanged(nameof(UrgentPercentageWidth));
                }
            }
            public double NormalPercentageWidth
            {
                get => _normalPercentageWidth;
                set
                {
                    _normalPercentageWidth = value;
                    RaisePropertyChanged(nameof(NormalPercentageWidth));
                }
            }
            /// <summary>
            /// Length of the whole bar on a scale where the largest bar is 95.
            /// </summary>
            public double TotalBarWidth
            {
                get => _totalBarWidth;
                set
                {
                    _totalBarWidth = value;
                    RaisePropertyChanged(nameof(TotalBarWidth));
                }
            }
            /// <summary>
            /// Computed from the two counts, so the NumNormal and NumUrgent setters also raise its
            /// change notice.
            /// </summary>
            public int TotalNum => NumNormal + NumUrgent;
            public int NumNormal
            {
                get => _numNormal;
                set
                {
                    _numNormal = value;
                    RaisePropertyChanged(nameof(NumNormal));
                    RaisePropertyChanged(nameof(TotalNum));
                }
            }
            public int NumUrgent
            {
                get => _numUrgent;
                set
                {
                    _numUrgent = value;
                    RaisePropertyChanged(nameof(NumUrgent));
                    RaisePropertyChanged(nameof(TotalNum));
                }
            }
            public string TagTitle
            {
                get => _tagTitle;
                set
                {
                    _tagTitle = value;
                    RaisePropertyChanged(nameof(TagTitle));
                }
            }
            /// <summary>
            /// Order of the bar within Data, counting from 0; it is assigned only after the bars
            /// are sorted.
            /// </summary>
            public int PositionIndex
            {
                get => _positionIndex;
                set
                {
                    _positionIndex = value;
                    RaisePropertyChanged(nameof(PositionIndex));
                }
            }
        }

        /// <summary>
        /// Leaves all collections empty and does not call Initialize.
        /// </summary>
        public VMSuggestionBarGraph()
        {

        }

        /// <summary>
        /// The tag list is stored as passed and is read once by Initialize.
        /// </summary>
        public VMSuggestionBarGraph(List<MSuggestionTag> tagData, string recordTypeDeveloperName)
        {
            TagData = tagData;
            RecordTypeDeveloperName = recordTypeDeveloperName;
            Initialize();
        }

        private void Initialize()
        {
            // Looks up the object type for the given developer name under suggestion_tag__v. Its
            // Id selects which tags count, and its ApiName picks driver or product grouping.
            global::Metadata.SeltaVo.Metadata.VaultObject.ObjectType metadataObject = _metadataProvider.GetObjectTypeByApiName(RecordTypeDeveloperName, "suggestion_tag__v");

            // Without a matching object type nothing is built: ChartTitle stays null and Data
            // stays empty.
            if (metadataObject == null)
            {
                return;
            }

            ChartTitle = metadataObject.Label;

            foreach (MSuggestionTag tag in TagData)
            {
                // Tags of other object types are skipped. With an ApiName other than driver__v or
                // product__v no tag is grouped, so the map stays empty and no bars are made.
                if (tag.object_type__v == metadataObject.Id)
                {
                    if (metadataObject.ApiName == "driver__v")
                    {
                        // Tags with a null or empty driver are left out; the driver text itself
                        // becomes the key and later the bar title.
                        if (!string.IsNullOrEmpty(tag.driver__v))
                        {
                            if (RecordTypeToTagMap.ContainsKey(tag.driver__v))
                            {
                                RecordTypeToTagMap[tag.driver__v].Add(tag);
                            }
                            else
                            {
                                RecordTypeToTagMap.Add(tag.driver__v, new List<MSuggestionTag>() { tag });
                            }
                        }
                    }
                    else if (metadataObject.ApiName == "product__v")
                    {
                        // Product keys are not checked for empty, and tags with a null product__v
                        // are left out.
                        if (tag.product__v == null)
                        {
                            continue;
                        }
                        if (RecordTypeToTagMap.ContainsKey(tag.product__v))
                        {
                            RecordTypeToTagMap[tag.product__v].Add(tag);
                        }
                        else
                        {
                            RecordTypeToTagMap.Add(tag.product__v, new List<MSuggestionTag>() { tag });
                        }
                    }
                }
            }

            // Working list of bars in group order. Data is filled from it only at the end, after
            // widths and positions are set.
            ObservableCollection<BarGraphData> barGraphDataList = new();

            if (RecordTypeToTagMap.Count > 0)
            {
                // Orders groups by tag count, largest first. OrderByDescending is stable, so
                // groups of equal size keep the order in which their first tag appeared. Example:
                // A=2, B=5, C=5 become B, C, A.
                RecordTypeToTagMap = RecordTypeToTagMap.OrderByDescending(x => x.Value.Count).ToDictionary(x => x.Key, x => x.Value);
                Dictionary<string, MProduct> products = new();

                if (metadataObject.ApiName == "product__v")
                {
                    // Resolves all product keys to products in one call. A key missing from the
                    // result leaves its bar with the empty default title.
                    products = RepoProducts.GetProducts(RecordTypeToTagMap.Keys.ToList());
                }

                // Builds one bar for each of the top three groups; when there are fewer groups,
                // the check below keeps extra bars from being added.
                for (int i = 0; i < 3; i++)
                {
                    BarGraphData bgd = new();
                    if (i + 1 <= RecordTypeToTagMap.Count)
                    {
                        if (metadataObject.ApiName == "product__v")
                        {
                            if (products.TryGetValue(RecordTypeToTagMap.ElementAt(i).Key, out MProduct product))
                            {
                                bgd.TagTitle = product.name__v;
                            }
                        }
                        else
                        {
                            bgd.TagTitle = RecordTypeToTagMap.ElementAt(i).Key;
                        }



                        List<MSuggestionTag> tags = RecordTypeToTagMap.ElementAt(i).Value;
                        int normal = 0;
                        int urgent = 0;

                        // Only Normal and Urgent tags are counted, so a tag of any other priority
                        // adds to the group's size and rank but not to its bar.
                        foreach (MSuggestionTag tag in tags)
                        {
                            if (tag.SuggestionPriority == SuggestionPriority.Normal)
                            {
                                normal++;
                            } else if (tag.SuggestionPriority == SuggestionPriority.Urgent)
                            {
                                urgent++;
                            }
                        }

                        bgd.NumNormal = normal;
                        bgd.NumUrgent = urgent;
                        barGraphDataList.Add(bgd);
                    }
                }

                // Groups beyond the third are merged into one extra bar, giving at most four bars.
                if (RecordTypeToTagMap.Count > 3) 
                {
                    int totalOtherNormal = 0;
                    int totalOtherUrgent = 0;
                    for (int i = 3; i < RecordTypeToTagMap.Count; i++)
                    {
                        foreach (MSuggestionTag tag in RecordTypeToTagMap.ElementAt(i).Value)
                        {
                            if (tag.SuggestionPriority == SuggestionPriority.Normal)
                            {
                                totalOtherNormal++;
                            } else if (tag.SuggestionPriority == SuggestionPriority.Urgent)
                            {
                                totalOtherUrgent++;
                            }
                        }
                    }

                    BarGraphData otherBgd = new();
                    // With exactly four groups the extra bar holds only the fourth group, so it
                    // takes that group's own title rather than the Other label. Example: groups of
                    // 6, 4, 3 and 2 give four named bars; add a fifth group of 1 and the last bar
                    // is Other with 3 tags.
                    if (RecordTypeToTagMap.Count == 4)
                    {
                        if (metadataObject.ApiName == "product__v")
                        {
                            if (products.TryGetValue(RecordTypeToTagMap.ElementAt(3).Key, out MProduct product))
                            {
                                otherBgd.TagTitle = product.name__v;
                            }
                        }
                        else
                        {
                            otherBgd.TagTitle = RecordTypeToTagMap.ElementAt(3).Key;
                        }
                    } 
                    else
                    {
                        // The label comes from the message catalog, with Other as the fallback;
                        // the same lookup is repeated below to pick out this bar.
                        otherBgd.TagTitle = MessageManager.getMessageCatalogWithDefault("SUGGESTION_TAG_OTHER", MessageCatalogConstants.MSG_CAT_COMMON, "Other");
                    }
                    otherBgd.NumNormal = totalOtherNormal;
                    otherBgd.NumUrgent = totalOtherUrgent;
                    barGraphDataList.Add(otherBgd);
                }

                if (barGraphDataList.Count > 0)
                {
                    // A lazy query over the same bar instances, sorted by total. Each ElementAt
                    // call re-runs the sort, and the setters below change the bars in
                    // barGraphDataList directly.
                    IOrderedEnumerable<BarGraphData> copy = barGraphDataList.OrderByDescending(x => x.TotalNum);
                    int maxNum = copy.First().TotalNum;

                    // Widths are scaled against the top total. Example: totals 10, 5 and 2 give
                    // widths 95, 47.5 and 19.
                    int maxWidth = 95;
                    for (int i = 0; i < barGraphDataList.Count; i++) //set total bar width
                    {
                        if (i >= barGraphDataList.Count) 
                        {
                            break;
                        }

                        double percentageOfTotal = (double)copy.ElementAt(i).TotalNum / (double)maxNum;
                        copy.ElementAt(i).TotalBarWidth = (i == 0) ? maxWidth : maxWidth * percentageOfTotal;

                        // Splits the bar between the two priorities as fractions that add up to 1.
                        // Example: 3 normal and 1 urgent give 0.75 and 0.25.
                        double percentageGreen = (double)copy.ElementAt(i).NumNormal / ((double)copy.ElementAt(i).NumNormal + (double)copy.ElementAt(i).NumUrgent);
                        copy.ElementAt(i).NormalPercentageWidth = percentageGreen;
                        double percentageYellow = (double)copy.ElementAt(i).NumUrgent / ((double)copy.ElementAt(i).NumUrgent + (double)copy.ElementAt(i).NumNormal);
                        copy.ElementAt(i).UrgentPercentageWidth = percentageYellow;
                    }

                    // Because copy holds the same instances, the widths are already set. This pass
                    // copies them from the first bar in sorted order with the same title, so bars
                    // that share a title end up with that bar's widths.
                    foreach (BarGraphData bgd in barGraphDataList)
                    {
                        BarGraphData matchingData = copy.FirstOrDefault(x => x.TagTitle == bgd.TagTitle);
                        if (matchingData != null)
                        {
                            bgd.TotalBarWidth = matchingData.TotalBarWidth;
                            bgd.NormalPercentageWidth = matchingData.NormalPercentageWidth;
                            bgd.UrgentPercentageWidth = matchingData.UrgentPercentageWidth;
                        }
                    }

                    int tagIndex = 0;
                    // Named bars come first, ordered by total descending and then by title, and
                    // get PositionIndex 0, 1, 2 and so on. A bar whose title equals the Other
                    // label is held back.
                    foreach (BarGraphData bgd in barGraphDataList.OrderByDescending(x => x.TotalNum).ThenBy(x => x.TagTitle))
                    {
                        if (bgd.TagTitle != MessageManager.getMessageCatalogWithDefault("SUGGESTION_TAG_OTHER", 
                                                                                        MessageCatalogConstants.MSG_CAT_COMMON, "Other"))
                        {
                            bgd.PositionIndex = tagIndex;
                            // Bars are added to the existing Data collection rather than replacing
                            // it, so bound views see each addition.
                            Data.Add(bgd);
                            tagIndex++;
                        }
                    }

                    // The Other bar, if there is one, is appended last with the next index, so it
                    // follows the named bars whatever its size.
                    BarGraphData otherInstance = barGraphDataList.FirstOrDefault(x => x.TagTitle == MessageManager.getMessageCatalogWithDefault("SUGGESTION_TAG_OTHER", 
                                                                                                                                              MessageCatalogConstants.MSG_CAT_COMMON, "Other"));
                    if (otherInstance != null)
                    {
                        otherInstance.PositionIndex = tagIndex;
                        if (otherInstance != null)
                        {
                            Data.Add(otherInstance);
                        }
                    }
                }
            }
        }
    }
}
