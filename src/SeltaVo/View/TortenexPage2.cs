/*
 * Generic base over TortenexPage that exposes the page's DataContext and DescribePage as the typed
 * ViewModel and Configuration properties chosen by the two type parameters.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.Service;
using SeltaVo.ViewModel;
using SeltaVo.Metadata;

// ReSharper disable once StringLiteralTypo
namespace SeltaVo.View
{
    public abstract class TortenexPage2<TDescribePageConfig, TViewModel> : TortenexPage
        where TDescribePageConfig : DescribePageConfigBase
        where TViewModel : VMBase
    {
        public TortenexPage2(DescribePageConfigBase describePageConfigBase) : base(describePageConfigBase)
        {
        }

        /// <summary>
        /// A direct cast: it throws InvalidCastException if DataContext holds another type, while
        /// null passes through as null.
        /// </summary>
        public TViewModel ViewModel => (TViewModel) DataContext;
        public TDescribePageConfig Configuration => (TDescribePageConfig) DescribePage;
    }
}
