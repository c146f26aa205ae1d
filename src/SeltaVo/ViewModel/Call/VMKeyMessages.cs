/*
 * Holds the key message choices for one detail product and toggles their selection when the user
 * clicks a list item. VMKeyMessages pairs a product with its VMKeyMessage list and exposes a
 * lazily created command for item clicks. VMKeyMessage wraps a LogicalKeyMessage with a Selected
 * flag that notifies on change, and it orders itself by the wrapped message's own comparison.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using MelneDor.Common.Applications.Models;
using SeltaVo.Model;

namespace SeltaVo.ViewModel.Call
{
    internal class VMKeyMessages : TortenexObservableObject
    {
        public VMKeyMessages()
        {
        }
        public VMKeyMessages(MProduct detail, List<VMKeyMessage> msgs)
        {
            DetailProduct = detail;
            KeyMessages = msgs;
        }
        public MProduct DetailProduct { get; set; }
        public List<VMKeyMessage> KeyMessages { get; set; }

        private RelayCommand<ItemClickEventArgs> _onKeyMessageItemClicked;
        public RelayCommand<ItemClickEventArgs> OnKeyMessageItemClickedCommand
        {
            get
            {
                // Created on the first read and reused, so the view always binds to the same
                // command instance.
                _onKeyMessageItemClicked ??= new RelayCommand<ItemClickEventArgs>(OnKeyMessageItemClicked);
                return _onKeyMessageItemClicked;
            }
        }

        /// <summary>
        /// Ignores null arguments and clicked items of any other type; clicking a VMKeyMessage
        /// flips its Selected flag, which raises a change notification.
        /// </summary>
        private void OnKeyMessageItemClicked(ItemClickEventArgs args)
        {
            if (args != null && args.ClickedItem != null)
            {
                if (args.ClickedItem is VMKeyMessage)
                {
                    VMKeyMessage keyMsg = args.ClickedItem as VMKeyMessage;
                    keyMsg.Selected = !keyMsg.Selected;
                }
            }
        }
    }

    public class VMKeyMessage : TortenexObservableObject, IComparable<VMKeyMessage>
    {
        public VMKeyMessage()
        {
        }
        public VMKeyMessage(LogicalKeyMessage keyMessage, bool selected)
        {
            KeyMessage = keyMessage;
            Selected = selected;
        }
        public LogicalKeyMessage KeyMessage { get; set; }
        private bool _selected;
        /// <summary>
        /// Declared with new, so it hides any inherited Selected; code that holds the object as the
        /// base type reaches the base member instead of this one.
        /// </summary>
        public new bool Selected
        {
            get { return _selected; }
            set
            {
                if (_selected != value)
                {
                    _selected = value;
                    RaisePropertyChanged("Selected");
                }
            }
        }
        /// <summary>
        /// Delegates to the wrapped messages' comparison, so both this KeyMessage and other must be
        /// non-null.
        /// </summary>
        public int CompareTo(VMKeyMessage other)
        {
            return KeyMessage.CompareTo(other.KeyMessage);
        }
    }
}
