/*
 * Section page result tagged as the vertical section page type, with all content inherited.
 */
using SeltaVo.View;
using SeltaVo.ViewModel;

namespace SeltaVo.Service.InitializationHelpers
{
    public class VerticalSectionPageResult: GenericSectionPageResult
    {
        public override PageTypeEnum PageType
        {
            get { return PageTypeEnum.VerticalSectionPage; }
        }

    }
}
