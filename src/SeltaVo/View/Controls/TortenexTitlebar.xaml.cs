/*
 * Hosts a title bar with a left grid, a right grid and a right-side button control, which pages
 * reach through the exposed properties and fill with their own content. A page places the control
 * into a row of its own Grid with AddTitlebar, which also hands the page's view model to a
 * VMTortenexTitlebar data context. The page clears what it added through CleanTitlebar.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Linq;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls
{
    public sealed partial class TortenexTitlebar : UserControl
    {
        public TortenexTitlebar()
        {
            this.InitializeComponent();
        }

        public Grid LeftPanel
        {
            get { return leftPanel; }
        }

        public Grid RightPanel
        {
            get { return rightPanel; }
        }
        
        public TitlebarRightPanelButtonsCtrl RightPlanelBtnsCtrl
        {
            get { return rightPanelBtns; }
        }

        public void CleanTitlebar()
        {
			leftPanel.Children.Clear();
            rightPanelBtns.DataContext = null;
			ClearButonsFromRightPlanel();
        }

		public void ClearButonsFromRightPlanel()
		{
            // Runs only when the right panel has at least two children. Removal matches the exact
            // types Button and ListView, so subclasses of either stay, and ToList copies the
            // matches before the collection changes.
            if (rightPanel.Children != null && rightPanel.Children.Count > 1)
                {
                var elementsToRemove = rightPanel.Children.Where(i => i.GetType() == typeof(Button) || i.GetType()==typeof(ListView)).ToList();
                if (elementsToRemove != null && elementsToRemove.Count > 0)
                {
                    foreach (var item in elementsToRemove)
                    {
                        rightPanel.Children.Remove(item);
                    }
                }
            }
		}

        public bool IsTitlebarVisible
        {
            get { return Titlebar.Visibility == Visibility.Visible; }
            // Collapsed removes the bar from layout, so it takes no space while not visible.
            set { Titlebar.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public string SObjectId { get; set; }
        /// <summary>
        /// Call this from your own page to add the TortenexTitlebar to it 
        ///
        /// Parameter grid is where the TortenexTitlebar will be added to a row
        /// </summary>
        public void AddTitlebar(TortenexObservableObject parentVM, Grid grid, int row = 0)
        {
            if (parentVM == null || grid == null || row < 0)
                return;

            // Removing first makes the Contains check below false for this grid, so each call
            // re-adds the control and resets its row. The control must not still sit in a
            // different panel, since a XAML element can have only one parent.
            RemoveTitlebar(grid);

            if (DataContext != null && DataContext is VMTortenexTitlebar)
            {
                (DataContext as VMTortenexTitlebar).ParentVM = parentVM;
            }
            if (!grid.Children.Contains(this))
            {
                grid.Children.Add(this);
                Grid.SetRow(this, row);
            }
        }

        public void RemoveTitlebar(Grid grid)
        {
            if (grid != null && grid.Children != null && grid.Children.Contains(this))
            {
                grid.Children.Remove(this);
            }
        }

        /// <summary>
        /// Removes every TortenexTitlebar in the grid, not only this instance; the list is copied
        /// first so removing items does not change the collection being walked.
        /// </summary>
        public void ClearTitlebars(Grid grid)
        {
            var children = grid.Children.OfType<TortenexTitlebar>().ToList();
            foreach (var item in children)
            {
                grid.Children.Remove(item);
            }
        }

        public void SetBackground(Brush brush)
        {
            Titlebar.Background = brush;
        }
    }
}
