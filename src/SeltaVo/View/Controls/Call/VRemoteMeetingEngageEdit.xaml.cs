/*
 * Once loaded, walks up the visual tree to the nearest enclosing GenericPagePopup and sets the
 * corner radius of its element named MainBorder to 7. If there is no such popup, or its MainBorder
 * is missing or not a Border, nothing changes. The search waits for Loaded because the control has
 * no visual parent before it is placed in the tree.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Runtime.InteropServices.WindowsRuntime;
using SeltaVo.View.EM.General;
using SeltaVo.ViewModel.Call;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.WebUI;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VRemoteMeetingEngageEdit : UserControl
    {
        public VRemoteMeetingEngageEdit()
        {
            InitializeComponent();

            Loaded += VRemoteMeetingEngageEdit_Loaded;
        }

        private void VRemoteMeetingEngageEdit_Loaded(object sender, RoutedEventArgs e)
        {
            var parent = FindParent<GenericPagePopup>(this);

            if (parent != null)
            {
                var mainBorder = parent.FindName("MainBorder") as Border;

                if (mainBorder != null)
                {
                    mainBorder.CornerRadius = new CornerRadius(7);
                }
            }
        }

        /// <summary>
        /// Starts from the child's parent, so the child itself never matches; recursion goes one
        /// level per call and returns null after reaching the root without a match.
        /// </summary>
        private T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            //get parent item
            DependencyObject parentObject = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(child);

            //we've reached the end of the tree
            if (parentObject == null)
                return null;

            //check if the parent matches the type we're looking for
            T parent = parentObject as T;
            if (parent != null)
            {
                return parent;
            }
            else
            {
                //use recursion to proceed with next level
                return FindParent<T>(parentObject);
            }
        }
    }
}
