/*
 * Groups an order's lines into assortment sections and keeps a flat Items list, in which each
 * section row is followed by its own lines, for display. The list is rebuilt when the order's
 * SelectedAssortment changes. ReBuildEverything reuses existing section objects, sorts them,
 * appends a fresh "Other" section last, and routes each eligible line through AddLineToSection,
 * which uses FindSection to pick the section. A line whose product has no mapped or existing
 * section falls into the last section. _absoluteList holds the lines in section order for up/down
 * moves that skip closed sections, and sections call back into CheckCollapseAll so IsCollapsed
 * follows their open states.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using SeltaVo.Model;
using SeltaVo.Core;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using SeltaVo.ViewModel.OrderManagement;
using System.ComponentModel;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using Tortenex.CrmDesktop.Universal;

namespace SeltaVo.ViewModel.OrderManagement.Assortment
{
    public class VMAssortment : TortenexObservableObject
    {
        /// <summary>
        /// The order whose lines, selected assortment, product search and selected lines are read
        /// and written here; it is set only by the VMOrder constructor, which subscribes to its
        /// PropertyChanged.
        /// </summary>
        VMOrder _order;

        private ObservableCollection<VMAssortmentSection> _sections = [];
        /// <summary>
        /// Flat display list mixing VMAssortmentSection rows and VMOrderLine rows, with each
        /// section placed directly before its own lines.
        /// </summary>
        private ObservableCollection<TortenexObservableObject> _items = [];
        private RelayCommand _toggleCollapseAllCommand;
        private bool _isCollapsed = false;
        /// <summary>
        /// True while the IsCollapsed setter opens or closes every section, so the CheckCollapseAll
        /// calls those sections make return early instead of recomputing from half-updated states.
        /// </summary>
        private bool _inCollapseAll = false;
        /// <summary>
        /// Snapshot of the assortment and sort used by the last build; ReBuildEverything compares
        /// against them to skip a rebuild when nothing relevant changed.
        /// </summary>
        private MAssortment _builtAssortment;
        private RelatedlistSortCmdParam _builtSort;
        /// <summary>
        /// Every line of every section in section order, including lines in closed sections; it is
        /// refreshed by RebuildMoveUpDownList after each add or remove and walked by
        /// FindPreviousLine and FindNextLine.
        /// </summary>
        private List<VMOrderLine> _absoluteList = [];
        private VMAssortmentSection _selectedSection;

        public VMAssortment() { }

        public VMAssortment(VMOrder order)
        {
            _order = order;
            _order.PropertyChanged += _order_PropertyChanged;
        }

        public ObservableCollection<VMAssortmentSection> Sections
        {
            get { return _sections; }
        }

        public ObservableCollection<TortenexObservableObject> Items
        {
            get { return _items; }
        }

        public bool ShowCollapseAll
        {
            get
            {
                // False when there are no sections or every section is empty.
                return Sections.Any(x => x.HasElements);
            }
        }

        private void _order_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedAssortment")
            {
                ReBuildEverything();
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();
            _order.PropertyChanged -= _order_PropertyChanged;
        }

        public RelayCommand ToggleCollapseAllCommand
        {
            get
            {
                _toggleCollapseAllCommand ??= new RelayCommand(ToggleCollapseAll);

                return _toggleCollapseAllCommand;
            }
        }

        public bool IsCollapsed
        {
            get
            {
                return _isCollapsed;
            }

            set
            {
                if (_isCollapsed != value)
                {
                    // Must be set before the loop so each section's IsOpen change does not
                    // re-derive IsCollapsed midway.
                    _inCollapseAll = true;
                    _isCollapsed = value;
                    RaisePropertyChanged("IsCollapsed");

                    foreach (VMAssortmentSection section in Sections)
                    {
                        // Each section's IsOpen setter updates its lines' IsSectionOpen and may
                        // move the selection off a line being hidden.
                        section.IsOpen = !_isCollapsed;
                    }

                    if (_isCollapsed)
                    {
                        // Collapsing everything hides every line, so neither selection may stay on
                        // one.
                        _order.SelectedLine = null;
                        _order.RLSelectedLine = null;
                    }

                    _inCollapseAll = false;
                }
            }
        }

        internal void ReBuildEverything()
        {
            // An assortment is selected and it is not the None sentinel.
            if (_order.SelectedAssortment != null && _order.SelectedAssortment != OrderAssortment.AssortmentNone)
            {
                // Only build if the sort changed
                if ((_order.RelatedlistSortCmdParam != null && !_order.RelatedlistSortCmdParam.Equals(_builtSort)) ||
                    _order.ForSign || _builtAssortment != _order.SelectedAssortment.Assortment ||
                    (_order.ProductSearch != null && _order.ProductSearch.ProductSearchChanged))
                {
                    // Reached when the order's sort differs from the last built one, the order is
                    // ForSign, the assortment changed, or the product search changed; for example,
                    // with the same assortment, an equal sort, no search change and ForSign false,
                    // the rebuild is skipped and only CheckCollapseAll runs.
                    List<VMAssortmentSection> newSections = [];
                    foreach (MAssortmentLine sec in _order.SelectedAssortment.Sections)
                    {
                        // An existing section object is matched by model reference and reused, so
                        // its open state survives the rebuild; its lines are cleared so they can
                        // be redistributed, while new sections take their starting state from
                        // collapse_by_default__v.
                        VMAssortmentSection vmSec = Sections.FirstOrDefault(x => x.Section == sec)!;

                        if (vmSec == null)
                        {
                            VMAssortmentSection newVMSec = new(sec, _order);
                            newSections.Add(newVMSec);
                        }
                        else
                        {
                            vmSec.Lines.Clear();
                            newSections.Add(vmSec);
                        }
                    }
                    // Sorting uses VMAssortmentSection.CompareTo; "Other" is added after the sort
                    // so it is always last, which FindSection and RemoveLineFromSection rely on
                    // through _sections.Last().
                    newSections.Sort();
                    VMAssortmentSection vmOther = new(MAssortmentLine.SectionOther, _order);
                    newSections.Add(vmOther);

                    // Check the Other element's open status if it's the empty
                    // product search element before clearing
                    bool toggleOtherOnProductSearch = false;
                    // The old "Other" section is discarded and replaced by a new one each build,
                    // so its open state has to be read from the current Sections before they are
                    // cleared.
                    if (_order.ProductSearch != null && _order.ProductSearch.ProductSearchChanged)
                    {
                        VMAssortmentSection? otherElement = Sections.FirstOrDefault(x => x.Section == MAssortmentLine.SectionOther);
                        if (otherElement != null && otherElement.IsOpen)
                        {
                            toggleOtherOnProductSearch = otherElement.IsOpen;
                        }
                    }

                    // Put the new sections in
                    Sections.Clear();
                    // Items still holds the previous rows while lines are added below, so the
                    // Items insertions made by AddLineToSection during this loop are replaced
                    // wholesale by RebuildItems at the end.
                    foreach (VMAssortmentSection vmSec in newSections)
                    {
                        Sections.Add(vmSec);
                    }


                    // Now send lines to sections.
                    foreach (VMOrderLine line in _order.OrderLines)
                    {
                        // do not add bundle pack items to assortment.
                        if (line.IsBundlePack)
                            continue;

                        // A line is placed when there is no product search or the search accepts
                        // it; when ForSign is set, lines for which DiscardBeforeSave returns true
                        // are left out as well.
                        if (_order.ProductSearch == null || _order.ProductSearch.ShouldShowOrderLine(line))
                        {
                            if (_order.ForSign)
                            {
                                if (!line.OrderLine.DiscardBeforeSave())
                                {
                                    AddLineToSection(line);
                                }
                            }
                            else
                            {
                                AddLineToSection(line);
                            }
                        }
                    }

                    // If the Other element was open, the focus was in the Product Search fltr,
                    // and there are elements in the Other section, open the section
                    if (toggleOtherOnProductSearch)
                    {
                        // The new "Other" section is opened only if the old one was open during a
                        // search change and filtering left it with at least one line.
                        if (vmOther.Lines.Count > 0)
                        {
                            vmOther.IsOpen = true;
                        }
                    }

                    // Regenerates Items from the final section order so each section row precedes
                    // its lines.
                    RebuildItems();
                }
            }
            else
            {
                // Clear out the sections
                Sections.Clear();
                // With no assortment nothing can hide a line, so both lists are emptied and each
                // non-bundle line gets IsSectionOpen set to true.
                Items.Clear();

                // Mark them all as open
                foreach (VMOrderLine line in _order.OrderLines)
                {
                    // do not add bundle pack items to assortment.
                    if (line.IsBundlePack)
                        continue;

                    line.IsSectionOpen = true;
                }
            }

            // Runs on every path, including the skipped-rebuild case, so IsCollapsed always
            // reflects the current sections.
            CheckCollapseAll();

            // The snapshot is taken after building; it becomes null when no assortment is
            // selected, and the sort snapshot is left unchanged when the order has no sort
            // parameter.
            _builtAssortment = _order.SelectedAssortment?.Assortment;
            if (_order.RelatedlistSortCmdParam != null) _builtSort = _order.RelatedlistSortCmdParam.Clone();
        }

        /// <summary>
        /// Derives IsCollapsed from the sections that have lines, writing the field directly so the
        /// setter's open/close loop does not run. With three non-empty sections all open it becomes
        /// false; with all closed it becomes true and both selections are cleared; in a mixed state
        /// it takes the first non-empty section's IsOpen. When no section has lines, All over the
        /// empty set is true, so it becomes false.
        /// </summary>
        internal void CheckCollapseAll()
        {
            if (_inCollapseAll)
            {
                return;
            }

            // Check if all of the sections are closed -- if so, change to Show All
            if (Sections.Where(x => x.HasElements).All(x => x.IsOpen))
            {
                _isCollapsed = false;
            }
            else if (Sections.Where(x => x.HasElements).All(x => !x.IsOpen))
            {
                _isCollapsed = true;

                // Ensure that no line is selected when the assortment view
                // is collapsed
                _order.SelectedLine = null;
                _order.RLSelectedLine = null;
            }
            else
            {
                VMAssortmentSection? firstElementSection = Sections.FirstOrDefault(x => x.HasElements);
                if (firstElementSection != null)
                {
                    _isCollapsed = firstElementSection.IsOpen;
                }
            }

            RaisePropertyChanged("IsCollapsed");
        }

        internal void SmartEditClear()
        {
            // Iterates backwards so removing a row does not shift the indices still to be visited;
            // only line rows are removed and section rows stay.
            for (int i = Items.Count - 1; i >= 0; i--)
            {
                TortenexObservableObject item = Items[i];
                if (item is VMOrderLine)
                {
                    Items.Remove(item);
                }
            }

            foreach (VMAssortmentSection section in Sections)
            {
                // Each section is emptied and then refreshes its Name count and HasElements.
                section.Lines.Clear();
                section.RaiseLinePropertyChanges();
            }
        }

        #region Private Methods

        /// <summary>
        /// Produces the layout section, its lines, next section, its lines, and so on, in the
        /// current Sections order.
        /// </summary>
        private void RebuildItems()
        {
            Items.Clear();
            foreach (VMAssortmentSection section in Sections)
            {
                Items.Add(section);
                foreach (VMOrderLine line in section.Lines)
                {
                    Items.Add(line);
                }
            }
        }

        private void ToggleCollapseAll()
        {
            // Goes through the property so the setter's open/close loop and selection clearing
            // run.
            IsCollapsed = !IsCollapsed;
        }

        /// <summary>
        /// Removes a line from whichever section FindSection-style lookup maps it to, then drops
        /// its Items row and rebuilds _absoluteList. The line's AssortmentLine link is cleared
        /// first, even when no assortment is selected.
        /// </summary>
        internal void RemoveLineFromSection(VMOrderLine line)
        {
            line.OrderLine.AssortmentLine = null;

            if (_order.SelectedAssortment == null || _order.SelectedAssortment == OrderAssortment.AssortmentNone)
            {
                return;
            }
            else
            {
                OrderAssortment assortment = _order.SelectedAssortment;

                string prodId = line.Product.Product.id;
                if (line.Product.IsKitItem)
                {
                    // A kit item line is looked up under its kit's product id.
                    prodId = (line.Product as KitItemOrderProduct).Kit.Product.id;
                }

                // ProductSectionLookup maps a product id to a section id; for example, with {P1:
                // "S1", P2: ""}, P1 goes to section S1 if that section exists and to "Other"
                // otherwise, while P2 and an unmapped P3 both go to "Other", the last section.
                if (assortment.ProductSectionLookup.ContainsKey(prodId))
                {
                    string sectionId = assortment.ProductSectionLookup[prodId];

                    if (string.IsNullOrEmpty(sectionId))
                    {
                        //Other
                        VMAssortmentSection section = _sections.Last();
                        if (section.Lines.Contains(line))
                        {
                            section.RemoveLine(line);
                        }
                    }
                    else
                    {
                        VMAssortmentSection? section = Sections.FirstOrDefault(x => x.Section.id == sectionId);

                        if (section != null)
                        {
                            if (section.Lines.Contains(line))
                            {
                                section.RemoveLine(line);
                            }
                        }
                        else
                        {
                            //Other
                            VMAssortmentSection otherSection = _sections.Last();
                            if (otherSection.Lines.Contains(line))
                            {
                                otherSection.RemoveLine(line);
                            }
                        }
                    }
                }
                else
                {
                    //Other
                    VMAssortmentSection section = _sections.Last();
                    if (section.Lines.Contains(line))
                    {
                        section.RemoveLine(line);
                    }
                }
                // The line's row is also removed from Items, and ShowCollapseAll is re-raised
                // because the section may now be empty.
                if (Items.Contains(line))
                {
                    Items.Remove(line);
                }

                RebuildMoveUpDownList();
                RaisePropertyChanged("ShowCollapseAll");
            }
        }

        /// <summary>
        /// Links the line to its assortment line, adds it to its section in order, and inserts its
        /// row into Items right after that section's earlier lines.
        /// </summary>
        internal void AddLineToSection(VMOrderLine line)
        {
            if (_order.SelectedAssortment == null || _order.SelectedAssortment == OrderAssortment.AssortmentNone)
            {
                return;
            }
            else
            {
                MProduct assortmentProd = line.Product.Product;
                // Use the kit -- this is to handle that kit item lines will not have a product/line attached to them
                // They're attached to the kit line.
                if (assortmentProd.product_type__v == "kit_item__v")
                {
                    // Kit item lines carry no product of their own in the assortment, so the
                    // parent kit product is used both for the assortment line match and in
                    // FindSection.
                    assortmentProd = assortmentProd.GetParentProduct();
                }

                // Becomes null when the assortment has no line for this product.
                line.OrderLine.AssortmentLine = _order.SelectedAssortment.Lines.FirstOrDefault(x => x.product__v == assortmentProd.id);

                VMAssortmentSection? section = FindSection(line);

                if (section != null)
                {
                    section.AddLine(line);

                    // AddLine inserts by order, so the line's position inside its section fixes
                    // its Items position; for example, a section at Items index 4 whose new line
                    // lands at section index 2 gives 3 + 4 = 7, the row after the section and its
                    // first two lines.
                    int index = section.Lines.IndexOf(line) + 1;
                    int indexInEverything = Items.IndexOf(section);
                    int calculatedIndex = index + indexInEverything;
                    // A position at or past the end of Items is appended instead of inserted.
                    if (calculatedIndex < Items.Count)
                    {
                        Items.Insert(calculatedIndex, line);
                    }
                    else
                    {
                        Items.Add(line);
                    }
                }

                // Keeps up/down navigation in step with the new section contents.
                RebuildMoveUpDownList();
                RaisePropertyChanged("ShowCollapseAll");
            }
        }

        private void RebuildMoveUpDownList()
        {
            _absoluteList.Clear();
            foreach (VMAssortmentSection section in Sections)
            {
                foreach (VMOrderLine line in section.Lines)
                {
                    _absoluteList.Add(line);
                }
            }
        }

        /// <summary>
        /// Returns null only when no assortment is selected; otherwise the mapped section, falling
        /// back to the last ("Other") section for an empty, unknown or unmatched section id. Last()
        /// throws on an empty collection, so Sections must be non-empty, which a completed
        /// ReBuildEverything provides through the "Other" section.
        /// </summary>
        private VMAssortmentSection? FindSection(VMOrderLine line)
        {
            if (_order.SelectedAssortment == null || _order.SelectedAssortment == OrderAssortment.AssortmentNone)
            {
                return null;
            }
            else
            {
                OrderAssortment assortment = _order.SelectedAssortment;

                // Use the kit -- this is to handle that kit item lines will not have a product/line attached to them
                // They're attached to the kit line.
                MProduct lineProduct = line.Product.Product;
                if (lineProduct.product_type__v == "kit_item__v")
                {
                    lineProduct = lineProduct.GetParentProduct();
                }

                if (assortment.ProductSectionLookup.ContainsKey(lineProduct.id))
                {
                    string sectionId = assortment.ProductSectionLookup[lineProduct.id];
                    if (string.IsNullOrEmpty(sectionId))
                    {
                        return _sections.Last();
                    }
                    else
                    {
                        VMAssortmentSection? section = Sections.FirstOrDefault(x => x.Section.id == sectionId);
                        if (section != null)
                        {
                            return section;
                        }
                        else
                        {
                            return _sections.Last();
                        }
                    }
                }
                else
                {
                    return _sections.Last();
                }

            }
        }

        /// <summary>
        /// Set by MoveUp and MoveDown to the section of the newly selected line.
        /// </summary>
        public VMAssortmentSection SelectedSection
        {
            get
            {
                return _selectedSection;
            }
            set
            {
                if (_selectedSection != value)
                {
                    _selectedSection = value;
                    RaisePropertyChanged("SelectedSection");

                }
            }
        }

        /// <summary>
        /// Walks backwards from the order's RLSelectedLine in _absoluteList, skipping lines whose
        /// section is closed, and returns null when none is found. For example, with [A open, B
        /// closed, C open] and C selected it returns A; if the selected line is not in the list,
        /// IndexOf gives -1, the start index is -2, and the result is null.
        /// </summary>
        public VMOrderLine FindPreviousLine(VMOrderLine line)
        {
            int index = _absoluteList.IndexOf(_order.RLSelectedLine) - 1;
            VMOrderLine ret = null;
            while (index >= 0 && ret == null)
            {
                VMOrderLine currentLine = _absoluteList[index];
                VMAssortmentSection sect = FindSection(currentLine);
                if (sect.IsOpen)
                {
                    ret = currentLine;
                }
                index--;
            }
            return ret;
        }

        /// <summary>
        /// Walks forwards from RLSelectedLine the same way; with [A open, B closed, C open] and A
        /// selected, B is skipped and C is returned. If the selected line is not in the list, the
        /// start index is 0, so the search begins at the first line.
        /// </summary>
        public VMOrderLine FindNextLine(VMOrderLine line)
        {
            int index = _absoluteList.IndexOf(_order.RLSelectedLine) + 1;
            VMOrderLine ret = null;
            while (index < _absoluteList.Count && ret == null)
            {
                VMOrderLine currentLine = _absoluteList[index];
                VMAssortmentSection sect = FindSection(currentLine);
                if (sect.IsOpen)
                {
                    ret = currentLine;
                }
                index++;
            }
            return ret;
        }

        /// <summary>
        /// True only when a line is selected and an earlier line sits in an open section.
        /// </summary>
        public bool CanMoveUp()
        {
            // Find the line before this in the list
            if (_order.RLSelectedLine == null)
            {
                return false;
            }

            // We should be able to look up the previous line in the absoluteList
            VMOrderLine otherLine = FindPreviousLine(_order.RLSelectedLine);

            return otherLine != null;
        }

        /// <summary>
        /// True only when a line is selected and a later line sits in an open section.
        /// </summary>
        public bool CanMoveDown()
        {
            // Find the line after this in the list
            if (_order.RLSelectedLine == null)
            {
                return false;
            }

            // We should be able to look up the next line in the absoluteList
            VMOrderLine otherLine = FindNextLine(_order.RLSelectedLine);

            return otherLine != null;
        }

        /// <summary>
        /// SelectedSection is updated before RLSelectedLine so the section matches the line that
        /// becomes selected; returns false and changes nothing when no earlier visible line exists.
        /// </summary>
        public bool MoveUp()
        {
            if (CanMoveUp())
            {
                // We should be able to look up the previous line in the absoluteList
                VMOrderLine? otherLine = FindPreviousLine(_order.RLSelectedLine);

                if (otherLine == null)
                {
                    return false;
                }

                // We'll need to reassign the selected section
                SelectedSection = FindSection(otherLine)!;
                _order.RLSelectedLine = otherLine;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Mirrors MoveUp in the forward direction, returning false and changing nothing when no
        /// later visible line exists.
        /// </summary>
        public bool MoveDown()
        {
            if (CanMoveDown())
            {
                // We should be able to look up the next line in the absoluteList
                VMOrderLine? otherLine = FindNextLine(_order.RLSelectedLine);

                if (otherLine == null)
                {
                    return false;
                }

                // We'll need to reassign the selected section
                SelectedSection = FindSection(otherLine)!;
                _order.RLSelectedLine = otherLine;
                return true;
            }

            return false;
        }
        #endregion

    }
}
