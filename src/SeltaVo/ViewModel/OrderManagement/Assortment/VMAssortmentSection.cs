/*
 * Represents one assortment section with its ordered order lines and an open/closed state. Opening
 * or closing pushes IsSectionOpen to each line, flags the order to reload entry buttons, and asks
 * the order's VMAssortment to recompute its collapse-all state. If a section holding the selected
 * line closes, the selection moves down, else up, else is cleared. AddLine and RemoveLine change
 * the line list and refresh the Name count and HasElements.
 */
using System.Collections.ObjectModel;
using SeltaVo.Model;
using SeltaVo.Localization;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using Tortenex.CrmDesktop.Universal;

namespace SeltaVo.ViewModel.OrderManagement.Assortment
{
    public class VMAssortmentSection : TortenexObservableObject, System.IComparable<VMAssortmentSection>
    {
        private MAssortmentLine _section;
        private VMOrder _order;
        private RelayCommand _toggleSection;
        private bool _isOpen = true;
        private ObservableCollection<VMOrderLine> _lines = [];

        public VMAssortmentSection() { }

        public VMAssortmentSection(MAssortmentLine section, VMOrder order)
        {
            _section = section;
            _toggleSection = new RelayCommand(ToggleIsOpen);
            _order = order;

            // _order is assigned first because the IsOpen setter uses _order.ReloadEntryButtons
            // and _order.VMAssortment.
            if (_section.collapse_by_default__v)
            {
                IsOpen = false;
            }
        }

        public MAssortmentLine Section
        {
            get { return _section; }
        }

        public string Name
        {
            get
            {
                // Appends the line count, so a label "X" with 3 lines gives "X (3)".
                return _section.section_label__v + string.Format(LocalizationUtils.Culture, " ({0})", Lines.Count);
            }
        }

        public bool IsOpen
        {
            get
            {
                return _isOpen;
            }
            set
            {
                if (_isOpen != value)
                {
                    _isOpen = value;

                    foreach (VMOrderLine line in Lines)
                    {
                        line.IsSectionOpen = IsOpen;
                    }

                    _order.ReloadEntryButtons = true;
                    RaisePropertyChanged("IsOpen");
                    // This returns early while VMAssortment's IsCollapsed setter is looping over
                    // all sections.
                    _order.VMAssortment.CheckCollapseAll();

                    // Move the selection away from a line in a section that is being closed
                    if (Lines.Contains(_order.RLSelectedLine) && !_isOpen)
                    {
                        // Tries moving down first, then up, and clears both selections only when
                        // no visible line remains in either direction.
                        if (_order.VMAssortment.CanMoveDown())
                        {
                            _order.VMAssortment.MoveDown();
                            return;
                        }

                        if (_order.VMAssortment.CanMoveUp())
                        {
                            _order.VMAssortment.MoveUp();
                            return;
                        }

                        _order.RLSelectedLine = null;
                        _order.SelectedLine = null;
                    }
                }
            }
        }

        public bool HasElements
        {
            get
            {
                return Lines.Count > 0;
            }
        }

        public RelayCommand ToggleSection
        {
            get { return _toggleSection; }
        }

        private void ToggleIsOpen()
        {
            IsOpen = !IsOpen;
        }

        public ObservableCollection<VMOrderLine> Lines
        {
            get { return _lines; }
        }

        public void AddLine(VMOrderLine line)
        {
            // An empty collapse-by-default section closes again when its first line arrives, even
            // if it had been opened while empty.
            if (Lines.Count == 0 && _section.collapse_by_default__v)
            {
                IsOpen = false;
            }

            if (!_lines.Contains(line))
            {
                // InsertByOrder keeps the lines ordered, and a line already present is not added
                // twice.
                _lines.InsertByOrder(line);
            }

            // The line's visibility always follows the section, whether or not it was newly
            // inserted.
            line.IsSectionOpen = IsOpen;
            _order.VMAssortment.CheckCollapseAll();
            RaiseLinePropertyChanges();
        }

        public void RemoveLine(VMOrderLine line)
        {
            if (_lines.Contains(line))
            {
                _lines.Remove(line);
            }

            _order.VMAssortment.CheckCollapseAll();
            RaiseLinePropertyChanges();
        }

        internal void RaiseLinePropertyChanges()
        {
            RaisePropertyChanged("HasElements");
            RaisePropertyChanged("Name");
        }

        /// <summary>
        /// Delegates to the model section's ordering; List.Sort in VMAssortment.ReBuildEverything
        /// relies on it.
        /// </summary>
        public int CompareTo(VMAssortmentSection other)
        {
            return _section.CompareTo(other.Section);
        }
    }
}
