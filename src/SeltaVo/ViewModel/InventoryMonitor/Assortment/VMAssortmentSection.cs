/*
 * Presents one assortment section of the inventory monitor: it holds the section's line view
 * models, shows the section label with the line count, and opens or collapses the section. It
 * works closely with the owning VMInvMon and its VMAssortment. Opening or closing pushes the new
 * state into every line, asks the owner to reload entry buttons, rechecks the collapse-all state,
 * and moves the selection off a line that becomes hidden. Sections sort by their underlying
 * MAssortmentLine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Localization;
using CommunityToolkit.Mvvm.Input;
using Tortenex.CrmDesktop.Universal;
using System.Collections.ObjectModel;
using Prism.Commands;

namespace SeltaVo.ViewModel.InventoryMonitor.Assortment
{
    public class VMAssortmentSection : TortenexObservableObject, IComparable<VMAssortmentSection>
    {
        private MAssortmentLine _section;
        private VMInvMon _invMon;
        private RelayCommand _ToggleSection;
        private bool _isOpen = true;

        private ObservableCollection<VMInvMonLine> _Lines = new ObservableCollection<VMInvMonLine>();

        /// <summary>
        /// Leaves the section and the owner unset. Name, a change of IsOpen, AddLine, RemoveLine
        /// and CompareTo all read them, so these need the other constructor.
        /// </summary>
        public VMAssortmentSection ()
        {

        }

        public VMAssortmentSection(MAssortmentLine section, VMInvMon order)
        {
            _section = section;
            _ToggleSection = new RelayCommand(ToggleIsOpen);
            _invMon = order;
            // _invMon is assigned before this check because setting IsOpen to false goes through
            // the setter, which calls into _invMon.VMAssortment.
            if (_section.collapse_by_default__v)
            {
                IsOpen = false;
            }
        }

        public MAssortmentLine Section { get { return _section; } }

        /// <summary>
        /// Example: a label of "Frozen" with three lines gives "Frozen (3)".
        /// </summary>
        public string Name { get { return _section.section_label__v + string.Format(LocalizationUtils.Culture, " ({0})", Lines.Count); } }
        
        public bool IsOpen 
        {
            get { return _isOpen; }
            
            set
            {
                if(_isOpen != value) 
                {
                    _isOpen = value;
                    foreach(var l in Lines) 
                    {
                        l.IsSectionOpen = IsOpen;
                    }

                    _invMon.ReloadEntryButtons = true;

                    RaisePropertyChanged("IsOpen");
                    _invMon.VMAssortment.CheckCollapseAll();
                    // When a section closes over the selected line, the selection moves to the
                    // next line if possible, or else to the previous one. The returns skip the
                    // clearing after a move, so the selection is cleared only when neither move is
                    // possible.
                    if (!_isOpen)
                    {
                        if (Lines.Contains(_invMon.RLSelectedLine))
                        {
                            if (_invMon.VMAssortment.CanMoveDown())
                            {
                                _invMon.VMAssortment.MoveDown();
                                return;
                            }
                            if (_invMon.VMAssortment.CanMoveUp())
                            {
                                _invMon.VMAssortment.MoveUp();
                                return;
                            }
                            _invMon.SelectedLine = null;
                            _invMon.RLSelectedLine = null;
                        }
                    }
                }
            }
        }

        public bool HasElements 
        {
            get { return Lines.Count > 0; }
        }

        public RelayCommand ToggleSection 
        {
            get { return _ToggleSection; }
        }

        private void ToggleIsOpen() 
        {
            IsOpen = !IsOpen;
        }

        public ObservableCollection<VMInvMonLine> Lines { get { return _Lines; } }

        public void AddLine(VMInvMonLine line) 
        {
            if (!_Lines.Contains(line))
            {
                _Lines.InsertByOrder(line);
            }
            // Runs even when the line was already present, so a re-added line still matches the
            // section's open state.
            line.IsSectionOpen = IsOpen;
            _invMon.VMAssortment.CheckCollapseAll();
            RaiseLinePropertyChanges();
        }

        public void RemoveLine(VMInvMonLine line) 
        {
            if(_Lines.Contains(line)) 
            {
                _Lines.Remove(line);
            }
            _invMon.VMAssortment.CheckCollapseAll();
            RaiseLinePropertyChanges();
        }

        /// <summary>
        /// Lines raises only its own collection events, while Name and HasElements depend on its
        /// count, so code that changes Lines must call this.
        /// </summary>
        public void RaiseLinePropertyChanges() 
        {
            // Raises a change for the count-based HasElements property.
            RaisePropertyChanged("HasElements");
            RaisePropertyChanged("Name");
        }

        public void ResetSectionToDefaultState() 
        {
            // Goes through the setter, so the side effects on lines and selection run only if the
            // state actually changes.
            IsOpen = !_section.collapse_by_default__v;
        }

        public int CompareTo(VMAssortmentSection other)
        {
            return _section.CompareTo(other.Section);
        }
    }
}
