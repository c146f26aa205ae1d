/*
 * Holds the display state of one sub-activity line: its kind, text style, text, image, link and
 * share channel label, each raising a change only when its value differs.
 * SubActivityTemplateSelector picks one of three templates from the item's kind.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.Account.Overview
{
    public class VMSubActivityDetails : TortenexObservableObject
    {
        SubActivityType _subActivityType;
        bool _displayItalic;
        bool _displayBold;
        string _activityText;
        Microsoft.UI.Xaml.Media.Imaging.BitmapImage _image;
        Uri _activityUri;
        string _shareChannelLabel;

        public SubActivityType SubActivityType
        {
            get { return _subActivityType; }
            set
            {
                if (_subActivityType != value)
                {
                    _subActivityType = value;
                    RaisePropertyChanged("SubActivityType");
                }
            }
        }

        /// <summary>
        /// Text name of the kind, for automation.
        /// </summary>
        public string SubActivityAutomationName
        {
            get { return _subActivityType.ToString(); }
        }

        public bool DisplayItalic
        {
            get { return _displayItalic; }
            set
            {
                if (_displayItalic != value)
                {
                    _displayItalic = value;
                    RaisePropertyChanged("DisplayItalic");
                }
            }
        }

        public bool DisplayBold
        {
            get { return _displayBold; }
            set
            {
                if (_displayBold != value)
                {
                    _displayBold = value;
                    RaisePropertyChanged("DisplayBold");
                }
            }
        }

        public string ActivityText
        {
            get { return _activityText; }
            set
            {
                if (_activityText != value)
                {
                    _activityText = value;
                    RaisePropertyChanged("ActivityText");
                }
            }
        }

        /// <summary>
        /// Compared by reference, so assigning the same bitmap instance again raises nothing.
        /// </summary>
        public Microsoft.UI.Xaml.Media.Imaging.BitmapImage Image
        {
            get { return _image; }
            set
            {
                if (_image != value)
                {
                    _image = value;
                    RaisePropertyChanged("Image");
                }
            }
        }

        public Uri ActivityUri
        {
            get { return _activityUri; }
            set
            {
                if (_activityUri != value)
                {
                    _activityUri = value;
                    RaisePropertyChanged("ActivityUri");
                }
            }
        }

        public string ShareChannelLabel
        {
            get { return _shareChannelLabel; }
            set
            {
                if (_shareChannelLabel != value)
                {
                    _shareChannelLabel = value;
                    RaisePropertyChanged("ShareChannelLabel");
                }
            }
        }
    }

    public class SubActivityTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Assigned in markup; a template left unset makes the selector return null for that kind.
        /// </summary>
        public DataTemplate NotCLM { get; set; }
        public DataTemplate CLM { get; set; }
        public DataTemplate CLMWithImage { get; set; }
        /// <summary>
        /// Casts the item directly, so it must be a VMSubActivityDetails. CLM and CLMWithImage map
        /// to their own templates, and every other kind, including the enum's default value, gets
        /// NotCLM.
        /// </summary>
        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            switch (((VMSubActivityDetails)item).SubActivityType)
            {
                case SubActivityType.CLM:
                    return this.CLM;
                case SubActivityType.CLMWithImage:
                    return this.CLMWithImage;
                default:
                    return this.NotCLM;
            }
        }
    }
}
