/*
 * Checks VMCLM.BuildCallAddDetailFld, which merges the products of the shown key messages into the
 * call's existing add-detail text. A container holding only a metadata provider is installed as
 * the global service locator before the call.
 */
using System.Collections.ObjectModel;
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using MelneDor.Common.Applications.Models;
using SeltaVo.Model;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.CLM;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoViewModels
{
    /// <summary>
    /// The call's add_detail__v after a CLM presentation: one "product;;edetail__v" entry per
    /// product of the shown key messages, joined by commas onto what the call already had.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class ClmCallDetailTests
    {
        /// <summary>
        /// The key message's product__v, product id and ProductKey all carry the same id, so
        /// whichever of them the builder reads, the entry names that product.
        /// </summary>
        private static CallKeyMessage Shown(string productId) => new CallKeyMessage
        {
            KeyMessage = new LogicalKeyMessage(new MKeyMessage { product__v = productId, Product = new MProduct { id = productId, ProductKey = productId } })
        };

        [Fact]
        public void A_product_already_in_the_call_detail_adds_no_comma()
        {
            DispatcherHelper.Initialize(true);
            var builder = new ContainerBuilder();
            builder.RegisterInstance(Fake<IMetadataProvider>.Create().Service).As<IMetadataProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);

            var shown = new ObservableCollection<CallKeyMessage> { Shown("P1"), Shown("P2") };

            // Starting from "P1;;edetail__v" with P1 and P2 shown, P1 is not repeated and P2 is
            // appended after a single comma, which gives exactly two entries.
            Assert.Equal("P1;;edetail__v,P2;;edetail__v", VMCLM.BuildCallAddDetailFld("P1;;edetail__v", shown));
        }
    }
}
