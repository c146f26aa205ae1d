/*
 * Builds a vertical section page from the view model passed as the navigation parameter, and tears
 * it down when leaving. NavigateToPage builds the page, sets its width on the UI thread, and
 * collects VMFields from visible sections keyed by field name. It hands these to the view model
 * and then runs the field-initialized, default pick list and post-navigation steps before
 * initializing visible related lists. NavigateFromPage cleans up the page and view model held by a
 * VerticalSectionPageResult.
 */
using System.Threading.Tasks;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.Utils;
using SeltaVo.View;
using SeltaVo.View.Utility;
using System.Collections.Generic;

namespace SeltaVo.Service.InitializationHelpers
{
    public class VerticalSectionPageInitializer: IPageInitializer
    {
        public async Task NavigateFromPage(BaseInitializationResult result)
        {
            if(result == null)
            {
                return;
            }

            if (!(result is VerticalSectionPageResult))
            {
                return;
            }

            VerticalSectionPageResult sectionResult = (VerticalSectionPageResult)result;
            if (sectionResult.TortenexPage != null)
            {
                sectionResult.TortenexPage.Cleanup();
            }
            if (sectionResult.VMBase != null)
            {
                sectionResult.VMBase.Cleanup();
            }
        }


        public async Task<BaseInitializationResult> NavigateToPage(System.Type pageType, object parameter)
        {
            // build TortenexPage
            VerticalSectionPageResult result = new VerticalSectionPageResult();

            // The parameter must be a VMBase. Otherwise the as cast gives null and the next line
            // throws NullReferenceException.
            result.VMBase = parameter as VMBase;
            result.VMBase.InitOverlay();

            result.TortenexPage = TortenexPageBuilder.CreateTortenexPage(result.VMBase);

            // An order view model with no Account returns a result with no page, even though the
            // page was already built and the overlay initialized.
            if (result.VMBase is VMOrder && (result.VMBase as VMOrder).Account == null)
            {
                result.TortenexPage = null;
                return result;
            }            

            if (result.TortenexPage != null)
            {
                // The width is set on the UI thread and awaited before the field steps run.
                await ThreadingUtil.RunOnUIAsync(() => 
                {
                    result.TortenexPage.PageWidth = ViewUtils.GetVerticalPageWidth();
                });                

                result.VMBase.GetSubTitle();                

                Dictionary<string, VMField> fields = new Dictionary<string, VMField>();

                foreach (TortenexSection section in result.TortenexPage.VSections)
                {
                    // Collapsed sections are skipped, so their fields are never given to the view
                    // model.
                    if (section.ToRender() != Microsoft.UI.Xaml.Visibility.Collapsed)
                    {
                        foreach (TortenexBasePageField field in section.PageFields)
                        {
                            List<VMField> vmFields = field.GetVMFields();
                            if (vmFields != null)
                            {
                                foreach (VMField vmField in vmFields)
                                {
                                    // The map is keyed by field name, so a later field with the
                                    // same name replaces an earlier one. For example, an
                                    // AddedVMFields entry overrides a page field of the same name.
                                    fields[vmField.DescribeControl.DefnField.Name] = vmField;
                                }
                            }
                        }
                        foreach (VMField vmField in section.AddedVMFields)
                        {
                            fields[vmField.DescribeControl.DefnField.Name] = vmField;
                        }
                    }

                }
                // The steps below run only after the view model holds the collected fields.
                result.VMBase.SetVMFields(fields);
                result.TortenexPage.OnVMFieldsInitialized();
                result.VMBase.UpdateDefaultPickList();
                result.VMBase.PostNavigationInit();
                foreach (View.TortenexRelatedList relatedList in result.TortenexPage.VRelatedLists)
                {
                    if (relatedList.ToRender() != Microsoft.UI.Xaml.Visibility.Collapsed)
                    {
                        relatedList.Init(result.TortenexPage);
                    }
                }
            }
            return result;
        }
    }
}
