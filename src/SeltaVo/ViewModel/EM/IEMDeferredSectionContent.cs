/*
 * Section content that is loaded later: LoadAsync fetches it, CreateUI builds the element, and the
 * entry also offers a header title, row count and relationship name.
 */
using System.Threading.Tasks;
using Microsoft.UI.Xaml;

namespace SeltaVo.ViewModel.EM;

public interface IEMDeferredSectionContent
{
    FrameworkElement CreateUI();

    string HeaderTitle { get; }

    int RowCount { get; }

    string RelationshipName { get; }

    Task LoadAsync();
}
