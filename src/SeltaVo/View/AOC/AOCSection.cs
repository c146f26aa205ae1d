using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.Common;
using SeltaVo.Metadata;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.AOC;

#if FOR_OEM
using TortenexOEM.Resources;
#else
using SeltaVo.Resources;
#endif

namespace SeltaVo.View.AOC
{
    #region Classes
    internal class AOCSection : TortenexSection
    {
        #region Constructor

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="parentPage"></param>
        /// <param name="descr"></param>
        public AOCSection(TortenexPage parentPage, DescribeSectionConfig descr) : base(parentPage, descr)
        {

        } // End Constructor
        #endregion // Constructor

        #region Protected Methods
        protected override TortenexPageField CreateTortenexPageField(DescribeFieldConfig descrField)
        {
            var viewModel = this.ParentPage.DataContext as VMAOC;
            switch (descrField.DescribeField.DefnField.Name)
            {
                case "received_by__v":
                case "received_by_firstname__v":
                case "received_by_lastname__v":
                case "received_by_middle__v":
                case "received_title__v":
                    var cell = base.CreateTortenexPageField(descrField);
                    if (cell is not null)
                    {
                        if (viewModel.AOC.signature_date__v.HasValue)
                        {
                            cell.VMField.ReadOnly = true;
                        }
                    }
                    return cell;
                case "signature_date__v":
                    var signatureCell = base.CreateTortenexPageField(descrField);
                    if (signatureCell is not null)
                    {
                        signatureCell.VMField.ReadOnly = true;
                    }
                    return signatureCell;
                default:
                    return base.CreateTortenexPageField(descrField);

            }
        }
        #endregion // Protected Methods
    } // End Class
    #endregion // Classes
} // End Namespace
