using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Linq;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.Metadata;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.AOC;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.AOC;
using CommonServiceLocator;

#if FOR_OEM
using TortenexOEM.Resources;
#else
using SeltaVo.Resources;
#endif

namespace SeltaVo.View.AOC
{
    #region Classes

    /// <summary>
    /// aoc items
    /// </summary>
    internal class AOCItemsSection : TortenexSection
    {
        #region Private Fields

        private VMAOC _vm;

        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        #endregion // Private Fields

        #region Constructor
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="parentPage"></param>
        public AOCItemsSection(TortenexPage parentPage)
            : base(parentPage, null)
        {
            _vm = this.ParentPage.DataContext as VMAOC;
        } // End Constructor
        #endregion // Constructors

        #region Methods

        #region Internal Methods
        internal override void InitControls()
        {
        }

        internal override Microsoft.UI.Xaml.Visibility ToRender()
        {

            if (this.ParentPage is not null && this.ParentPage.VMState == eObjectState.Read && this.AOCItems is not null && this.AOCItems.Count > 0)
            {
                return Microsoft.UI.Xaml.Visibility.Visible;
            }
            return Microsoft.UI.Xaml.Visibility.Collapsed;
        }

        internal FrameworkElement Render()
        {
            TortenexRelatedList aocItems = (this.ParentPage as VAOCPage).VRelatedLists.FirstOrDefault(x => x.DescribeControl.ObjectName == "content_acknowledgement_item__v");
            if (aocItems != null && aocItems is AOCItemLine)
            {
                return new AOCItemsEditCtrl((aocItems as AOCItemLine)) { DataContext = this.AOCItems };
            }

            return null;
        }
        #endregion // Internal Methods

        #region Public Methods

        /// <summary>
        /// toggle style section
        /// </summary>
        /// <returns></returns>
        public override FrameworkElement BuildToggleSection(Thickness margin, VMBase dataContext = null, bool showBorders = true, TypographyThemeResourceKey headerTypographyKey = TypographyThemeResourceKey.TertiaryParagraph)
        {
            this.section.Margin = margin;
            this.section.Children.Clear();
            this.section.Children.Add(this.Render());
            var label = "";
            var describeObjectResult = _metadataProvider.GetDescribeObjectResult("content_acknowledgement_item__v", null);
            if (describeObjectResult is not null)
            {
                label = describeObjectResult.LabelPlural;
            }
            return new SeltaVo.View.Controls.Expander(label, this.section, null, null, showBorders, headerTypographyKey);
        }
        #endregion // Public Methods

        #endregion // Methods

        #region Public Properties
        public virtual ObservableCollection<VMAOCItem> AOCItems
        {
            get
            {
                if (_vm is not null)
                {
                    return _vm.AOCItems;
                }
                return null;
            }
        }
        #endregion // Public Properties
    } // End Class
    #endregion // Classes
} // End Namespace
