/*
 * Checks the Hierarchy and Cluster that OrderRule.InitRule sets for two discount rules on a fresh
 * VMOrder. A container with metadata, navigation, auth and metadata-database services is installed
 * as the global locator before VMOrder is constructed.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Service;
using SeltaVo.ViewModel.OrderManagement;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoViewModels
{
    /// <summary>
    /// A pricing rule's rank as the order's rule loader sets it (OrderRule.InitRule): only the
    /// account, account group, campaign and contract that the rule names weigh in.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class OrderRuleRankTests
    {
        [Fact]
        public void A_rule_that_names_no_account_group_campaign_or_contract_ranks_as_a_standard_rule()
        {
            DispatcherHelper.Initialize(true);
            var metadata = Fake<IMetadataProvider>.Create(
                ("GetObjectTypeById", a => new ObjectType { Id = (string)a[0], ApiName = "discount_rule__v" })).Service;
            var builder = new ContainerBuilder();
            builder.RegisterInstance(metadata).As<IMetadataProvider>();
            builder.RegisterInstance(Fake<INavigationService>.Create().Service).As<INavigationService>();
            builder.RegisterInstance(Fake<IAuthProvider>.Create().Service).As<IAuthProvider>();
            builder.RegisterInstance(Fake<IMetadataDbService>.Create().Service).As<IMetadataDbService>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            var order = new VMOrder();

            // The two rules differ only in account__v, which isolates the account's weight in the
            // rank.
            var unscoped = new OrderRule { object_type__v = "discount" };
            unscoped.InitRule(order);
            var forAccount = new OrderRule { object_type__v = "discount", account__v = "account1" };
            forAccount.InitRule(order);

            // Worked example: naming no account, group, campaign or contract gives Hierarchy 0 and
            // the Standard cluster. Naming only account1 makes Hierarchy exactly WEIGHT_ACCT.
            Assert.Equal(0, unscoped.Hierarchy);
            Assert.Equal(OrderRuleCluster.Standard, unscoped.Cluster);
            Assert.Equal(OrderRule.WEIGHT_ACCT, forAccount.Hierarchy);
        }
    }
}
