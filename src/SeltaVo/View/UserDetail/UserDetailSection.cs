/*
 * Lays out a user detail section through the section renderer. It resets the renderer, forces the
 * user__v field read-only and puts a photo control across the columns of the first section. It
 * then renders each visible field, either spanning the full section width or as a label and
 * control pair, and finally lets the renderer organize what was placed.
 */
using System.Linq;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.UserDetail;

namespace SeltaVo.View.UserDetail
{
    public class UserDetailSection : TortenexSection
    {
        public UserDetailSection(TortenexPage parentPage, DescribeSectionConfig descr) : base(parentPage, descr)
        {
        }

        /// <summary>
        /// Only the section with index 0 gets the user photo.
        /// </summary>
        public int SectionIndex { get; set; }

        public override bool RenderSection(double sectionWidth, VMBase dataContext)
        {
            if (dataContext != null)
            {
                section.DataContext = dataContext;
            }
            _sectionRender.Reset();

            SetupGridColumns(sectionWidth);
            var userField = PageFields.FirstOrDefault(x => "user__v" == x.GetVMField()?.DescribeControl?.DefnField?.Name);
            if (userField != null)
            {
                // The user__v field is made read-only on every render, whatever its describe says.
                userField.GetVMField().ReadOnly = true;
            }
            if (dataContext is VMUserDetail vm && SectionIndex == 0)
            {
                var photoControl = GetPhotoControl(vm);
                if (photoControl != null)
                {
                    _sectionRender.RenderSpanColumnControl(null, photoControl);
                    // The separator under the photo is drawn only when the renderer is the
                    // view-mode type.
                    if (_sectionRender is TortenexSectionRenderViewMode mode)
                    {
                        mode.DrawSeparatorLine(section,0, 0, 2);
                    }
                }
            }
            
            VMFields.Clear();
            foreach (var pageField in PageFields)
            {
                if (pageField.DisplayNone)
                {
                    continue;
                }

                // Spacer fields
                if (pageField.IsSpacer)
                {
                    _sectionRender.RenderSpacer();
                    continue;
                }

                // A field spanning all columns takes the whole section width, gets no separate
                // label, and is skipped when it yields no control.
                if (pageField.GetDescribe().SpanAllColumns)
                {
                    pageField.ControlWidth = sectionWidth;
                    var control = pageField.CreateControl();
                    if (control == null)
                    {
                        continue;
                    }
                    
                    _sectionRender.RenderSpanColumnControl(pageField, control);
                }
                else
                {
                    pageField.ControlWidth = ControlWidth;
                    pageField.LabelWidth = LabelWidth;
                    var control = pageField.CreateControl();
                    var label = pageField.CreateLabel();
                    // A field is still rendered when only one of label or control exists.
                    if (label == null && control == null)
                    {
                        continue;
                    }

                    _sectionRender.RenderField(pageField, label, control);
                }
            }

            _sectionRender.OrganizeFields();
            return section.Children.Count > 0;
        }

        /// <summary>
        /// Returns null when the photo is hidden, a display control with the stored photo URL in
        /// view mode, and an edit control otherwise.
        /// </summary>
        private UserControl GetPhotoControl(VMUserDetail vm)
        {
            if (!vm.IsPhotoVisible)
            {
                return null;
            }

            if (vm.IsViewMode())
            {
                return new UserPhotoDisplayControl { Photo = vm.DbcPhotoUrl, VM = vm };
            }
            else
            {
                return new UserPhotoEditControl{ VM = vm };
            }
        }
    }
}
