/*
 * Affiliation edit related list that inherits all behaviour from TortenexRelatedListEdit
 * unchanged.
 */
using Microsoft.UI.Xaml;

namespace SeltaVo.View.Affiliation
{
    class AffiliationRelatedListEdit : TortenexRelatedListEdit
    { }
}
