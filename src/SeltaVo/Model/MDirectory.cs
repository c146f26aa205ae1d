/*
 * Models a folder node for a tree view. It keeps the order, level and parent id, a child list, and
 * selection and open state that map onto static brushes taken from application resources. Setting
 * IsSelected swaps the background brush and builds a new icon; setting IsOpen picks the open brush
 * only when at least one child is shown. The icon's foreground is bound to FolderBrush, so brush
 * changes recolour it through property notifications. Static and instance helpers order siblings
 * by display order with a name fallback and walk parent ids through a flat list to find a parent
 * or the root.
 */
using System.Collections.Generic;
using System;

using System.Runtime.Serialization;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.Model
{    
    [DataContract]
    public class MDirectory : SObject
    {
        public StackPanel FolderSp;
        /// <summary>
        /// Shared by all instances and filled lazily. A brush stays null if the resource is missing
        /// or the lookup throws, and the lookup is then retried on the next read.
        /// </summary>
        static SolidColorBrush _openFolderBrush;
        static SolidColorBrush _closedFolderBrush;
        static SolidColorBrush _selectedFolderBackgroundBrush;
        static SolidColorBrush _unSelectedFolderBackgroundBrush;

        /// <summary>
        /// Assigning IsOpen runs its setter. ChildDirectorys is already initialised and empty here,
        /// so every new directory starts with the closed black brush and raises FolderBrush.
        /// </summary>
        public MDirectory()
        {
            IsOpen = false;
            SObjName = "directory__v";
        }

        private static SolidColorBrush OpenFolderBrush
        {
            get
            {
                if (_openFolderBrush == null)
                {
                    try
                    {
                        // The as cast yields null when the resource is not a SolidColorBrush; a
                        // missing key throws, the empty catch swallows it, and null is returned.
                        _openFolderBrush = Microsoft.UI.Xaml.Application.Current.Resources["ColorV"] as SolidColorBrush;
                    }
                    catch (Exception)
                    {
                    }
                }
                return _openFolderBrush;
            }
        }
        private static SolidColorBrush ClosedFolderBrush
        {
            get
            {
                if (_closedFolderBrush == null)
                {
                    try
                    {
                        // Unlike the other three brushes, the closed colour is a fixed black and
                        // does not depend on application resources.
                        _closedFolderBrush = new SolidColorBrush(Colors.Black);
                    }
                    catch (Exception)
                    {
                    }
                }
                return _closedFolderBrush;
            }
        }
        private static SolidColorBrush SelectedFolderBackgroundBrush
        {
            get
            {
                if (_selectedFolderBackgroundBrush == null)
                {
                    try
                    {
                        _selectedFolderBackgroundBrush = Microsoft.UI.Xaml.Application.Current.Resources["ColorD"] as SolidColorBrush;

                    }
                    catch (Exception)
                    {
                    }
                }
                return _selectedFolderBackgroundBrush;
            }
        }
        private static SolidColorBrush UnSelectedFolderBackgroundBrush
        {
            get
            {
                if (_unSelectedFolderBackgroundBrush == null)
                {
                    try
                    {
                        _unSelectedFolderBackgroundBrush = Microsoft.UI.Xaml.Application.Current.Resources["ColorC"] as SolidColorBrush;

                    }
                    catch (Exception)
                    {
                    }
                }
                return _unSelectedFolderBackgroundBrush;
            }
        }
        /// <summary>
        /// These setters raise no notifications. Display order and level default to -1, which
        /// CompareDirectoriesByDisplayOrder treats as undefined, like 0.
        /// </summary>
        public int display_order__v { get { return _display_order__v; } set { _display_order__v = value; } }
        public int level__v { get { return _level__v; } set { _level__v = value; } }
        public string parent_directory__v { get { return _parent_directory__v; } set { _parent_directory__v = value; } }
        public int _display_order__v = -1;
        public int _level__v = -1;
        public string _parent_directory__v;
        bool _isSelected;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                _isSelected = value;
                // There is no equality check, so every assignment, even of the same value, creates
                // a new icon TextBlock and raises FolderImg and FolderBackgroundBrush.
                FolderBackgroundBrush = _isSelected ? SelectedFolderBackgroundBrush : UnSelectedFolderBackgroundBrush;
                FolderImg = GetFolderImg();
            }
        }
        bool _isOpen;
        public bool IsOpen
        {
            get
            {
                return _isOpen;
            }

            set
            {
                _isOpen = value;
                // The open brush requires both the open state and at least one visible child. For
                // example, opening a folder whose two children both have ShouldBeShown false still
                // gives the closed brush.
                if (_isOpen == true && ChildDirectorys.Count > 0)
                {
                    foreach (MDirectory child in ChildDirectorys)
                    {
                        if (child.ShouldBeShown == true)
                        {
                            FolderBrush = OpenFolderBrush;
                            return;
                        }
                    }
                }
                FolderBrush = ClosedFolderBrush;
            }
        }
        Microsoft.UI.Xaml.Controls.TextBlock _folderImg;
        public Microsoft.UI.Xaml.Controls.TextBlock FolderImg
        {
            get
            {
                // Created on first read, so a directory never shown builds no TextBlock.
                if (_folderImg == null)
                {
                    _folderImg = GetFolderImg();
                }
                return _folderImg;
            }

            set
            {
                _folderImg = value;
                this.RaisePropertyChanged("FolderImg");
            }

        }
        SolidColorBrush _folderBrush;
        public SolidColorBrush FolderBrush
        {
            get
            {
                // Falls back to the open brush only when nothing has been assigned, for example
                // when ClosedFolderBrush resolved to null during construction.
                if (_folderBrush == null)
                {
                    _folderBrush = OpenFolderBrush;
                }
                return _folderBrush;
            }

            set
            {
                _folderBrush = value;
                this.RaisePropertyChanged("FolderBrush");
            }
        }
        SolidColorBrush _folderBackgroundBrush;
        public SolidColorBrush FolderBackgroundBrush
        {
            get
            {
                if (_folderBackgroundBrush == null)
                {
                    _folderBackgroundBrush = UnSelectedFolderBackgroundBrush;
                }
                return _folderBackgroundBrush;
            }

            set
            {
                _folderBackgroundBrush = value;
                this.RaisePropertyChanged("FolderBackgroundBrush");
            }
        }
        public TextBlock GetFolderImg()
        {
            // Each call returns a new block whose Foreground is bound to this instance's
            // FolderBrush, so later FolderBrush assignments recolour it through
            // RaisePropertyChanged.
            var block = new TextBlock { Text = "\uE188", FontFamily = new FontFamily("Segoe UI Symbol"), FontSize = 22 };
            block.Margin = new Thickness(5, 5, 5, 5);
            Binding colorBinding = new Binding();
            colorBinding.Source = this;
            colorBinding.Path = new PropertyPath("FolderBrush");
            block.SetBinding(Microsoft.UI.Xaml.Controls.TextBlock.ForegroundProperty, colorBinding);
            return block;
        }
        public bool ShouldBeShown = true;

        /// <summary>
        /// Comparison for sorting siblings: defined orders come first in ascending value, then
        /// undefined ones (-1 or 0) by name. For example, items with orders 3, 0 (named B), 1 and
        /// -1 (named A) sort as 1, 3, A, B.
        /// </summary>
        public static int CompareDirectoriesByDisplayOrder(MDirectory a, MDirectory b)
        {
            // WHEN BOTH UNDEFINED RETURN ALPHABETICAL
            if ((a.display_order__v == -1 || a.display_order__v == 0) && (b.display_order__v == -1 || b.display_order__v == 0))
            {
                return (a.name__v.CompareTo(b.name__v));
            }
            // IF A UNDEFINED LET B COME FIRST
            else if (a.display_order__v == -1 || a.display_order__v == 0)
            {
                return 1;
            }
            // IF B UNDEFINE LET A COME FIRST
            else if (b.display_order__v == -1 || b.display_order__v == 0)
            {
                return -1;
            }
            // BOTH DEFINED RETURN NUMERICAL RATING
            else
            {
                return (a.display_order__v.CompareTo(b.display_order__v));
            }
        }
        public List<MDirectory> ChildDirectorys = new List<MDirectory>();
        /// <summary>
        /// Depth-first pre-order, where each child is followed by all of its descendants. For
        /// example, A with children B (which has child C) and D returns B, C, D.
        /// </summary>
        public List<MDirectory> GetAllChildren()
        {
            List<MDirectory> children = new List<MDirectory>();
            foreach (MDirectory child in ChildDirectorys)
            {
                children.Add(child);
                foreach (MDirectory grandChild in child.GetAllChildren())
                {
                    children.Add(grandChild);
                }
            }
            return children;
        }
        /// <summary>
        /// Linear scan that returns the first folder whose id equals the parent id; it returns null
        /// when there is no parent id or no match.
        /// </summary>
        public MDirectory GetParentDirectory(List<MDirectory> allFolders)
        {
            if (!string.IsNullOrEmpty(parent_directory__v))
            {
                foreach (MDirectory dir in allFolders)
                {
                    if (dir.id.Equals(parent_directory__v))
                    {
                        return dir;
                    }
                }
            }
            return null;
        }
        //gets the top level parent directory of the directory given a list of all directories
        public MDirectory GetTopLevelParentDirectory(List<MDirectory> allFolders)
        {
            // Recurses up the parent chain. For example, C under B under A returns A. A parent id
            // not found in the list returns null rather than the highest folder reached.
            if (string.IsNullOrEmpty(parent_directory__v))
            {
                return this;
            }
            else
            {
                foreach (MDirectory dir in allFolders)
                {
                    if (dir.id.Equals(parent_directory__v))
                    {
                        return dir.GetTopLevelParentDirectory(allFolders);
                    }
                }
            }
            return null;
        }
    }
}
