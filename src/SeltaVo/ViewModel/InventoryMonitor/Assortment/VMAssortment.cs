/*
 * Groups the parent VMInvMon's lines into assortment sections and keeps a flat Items list for
 * display, in which each section is followed by its own lines. When the parent raises a
 * SelectedAssortment change, ReBuildEverything reuses or creates the sections, adds a catch-all
 * section at the end, puts every line back into a section and rebuilds Items. AddLineToSection and
 * RemoveLineFromSection change sections and Items one line at a time, and both refresh a private
 * flat list of lines. FindPreviousLine and FindNextLine walk that list to move the related-list
 * selection across open sections. IsCollapsed and CheckCollapseAll keep a collapse-all flag in
 * step with the sections' open states.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using SeltaVo.ViewModel.InventoryMonitor;

namespace SeltaVo.ViewModel.InventoryMonitor.Assortment
{
    public class VMAssortment : TortenexObservableObject
    {
        /// <summary>
        /// Links to no parent, so members that read _invMon need the other constructor.
        /// </summary>
        public VMAssortment() { }

        /// <summary>
        /// Subscribes to the parent's PropertyChanged, so Cleanup must run to detach this object
        /// from the parent.
        /// </summary>
        public VMAssortment(VMInvMon InvMon)
        {
            _invMon = InvMon;
            _invMon.PropertyChanged += new PropertyChangedEventHandler(_order_PropertyChanged);
        }

        private VMInvMon _invMon;
        public ObservableCollection<VMAssortmentSection> Sections { get { return _sections; } }
        public ObservableCollection<TortenexObservableObject> Items { get { return _items; } }

        /// <summary>
        /// True when at least one section has elements, and false when Sections is empty.
        /// </summary>
        public bool ShowCollapseAll { get { return Sections.Any(x => x.HasElements); } }

        private void _order_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedAssortment")
            {
                ReBuildEverything();
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();
            // A new delegate for the same target and method compares equal to the one added in the
            // constructor, so this removes the subscription.
            _invMon.PropertyChanged -= new PropertyChangedEventHandler(_order_PropertyChanged);
        }

        #region CollapseAll
        private RelayCommand _ToggleCollapseAllCommand;
        private bool _IsCollapsed = false;

        public RelayCommand ToggleCollapseAllCommand
        {
            get
            {
                if (_ToggleCollapseAllCommand == null)
                {
                    _ToggleCollapseAllCommand = new RelayCommand(ToggleCollapseAll);
                }
                return _ToggleCollapseAllCommand;
            }
        }

        public bool IsCollapsed
        {
            get
            {
                return _IsCollapsed;
            }

            // While the new value is pushed to every section, _inCollapseAll makes
            // CheckCollapseAll return at once. Collapsing also clears the parent's SelectedLine
            // and RLSelectedLine.
            set
            {
                if (_IsCollapsed != value)
                {
                    _inCollapseAll = true;
                    _IsCollapsed = value;
                    RaisePropertyChanged("IsCollapsed");
                    foreach (var sec in Sections)
                    {
                        sec.IsOpen = !_IsCollapsed;
                    }
                    if (_IsCollapsed)
                    {
                        _invMon.SelectedLine = null;
                        _invMon.RLSelectedLine = null;
                    }
                    _inCollapseAll = false;
                }
            }
        }

        #endregion

        /// <summary>
        /// Rebuilds only when the assortment differs from the last build, or when a non-null sort
        /// parameter differs from the stored one. &amp;&amp; binds before ||, so a null sort
        /// parameter with an unchanged assortment skips the rebuild. CheckCollapseAll still runs in
        /// every case.
        /// </summary>
        public void ReBuildEverything()
        {
            if (_invMon.SelectedAssortment != null && _invMon.SelectedAssortment != IMAssortment.AssortmentNone)
            {
                // optimize the build, only rebuild everthing if the Assortment really changed OR The sorting Changed.
                if (_invMon.RelatedlistSortCmdParam != null && !_invMon.RelatedlistSortCmdParam.Equals(_builtSort) || _builtAssortment != _invMon.SelectedAssortment.Assortment)
                {

                    // In Update first remove all sections not used anymore.
                    // Insert new sections and update Order
                    List<VMAssortmentSection> newSecList = new List<VMAssortmentSection>();
                    // An existing section is matched by reference to its model section. A reused
                    // section gets its Lines cleared, so every line is placed again further down.
                    foreach (var sec in _invMon.SelectedAssortment.Sections)
                    {
                        VMAssortmentSection sectionExists = Sections.FirstOrDefault(x => x.Section == sec);
                        if (sectionExists == null)
                        {
                            VMAssortmentSection section = new VMAssortmentSection(sec, _invMon);
                            newSecList.Add(section);
                        }
                        else
                        {
                            sectionExists.Lines.Clear();
                            newSecList.Add(sectionExists);
                        }
                    }

                    // Sorting happens before the catch-all section is appended, so that section
                    // always comes last. FindSection and RemoveLineFromSection depend on
                    // Sections.Last() being that section.
                    newSecList.Sort();
                    newSecList.Add(new VMAssortmentSection(Model.MAssortmentLine.SectionOther, _invMon));

                    // Add all the sections in sorted order
                    Sections.Clear();
                    foreach (var sec in newSecList)
                    {
                        Sections.Add(sec);
                    }

                    // Add Lines to sections
                    foreach (var line in _invMon.InvMonLines)
                    {
                        // Items is refilled from scratch by RebuildItems right after this loop, so
                        // whatever AddLineToSection inserts into the old Items here is replaced.
                        AddLineToSection(line);
                    }

                    RebuildItems();
                }
            }
            else
            {
                // With no assortment, no sections are shown, and every line is marked open so none
                // stays hidden by a section that no longer exists.
                Sections.Clear();
                Items.Clear();
                foreach (var line in _invMon.InvMonLines)
                {
                    line.IsSectionOpen = true;
                }
            }

            CheckCollapseAll();

            // Records what was built, for the skip test on the next call. _builtSort keeps its
            // last value when the sort parameter is null.
            _builtAssortment = _invMon.SelectedAssortment?.Assortment;
            if (_invMon.RelatedlistSortCmdParam != null)
            {
                _builtSort = _invMon.RelatedlistSortCmdParam.Clone();
            }
        }

        /// <summary>
        /// Sets the backing field directly rather than through IsCollapsed, so the sections aren't
        /// pushed open or shut. If every section with elements is open, or no section has elements,
        /// the flag becomes false. If all are closed, it becomes true and both selections are
        /// cleared. In a mix, it copies the first such section's IsOpen. For example, with A open
        /// and B closed the flag becomes true. IsCollapsed is raised even when the value is
        /// unchanged.
        /// </summary>
        public void CheckCollapseAll()
        {
            if (_inCollapseAll)
            {
                return;
            }

            if (Sections.Where(x => x.HasElements).All(x => x.IsOpen))
            {
                _IsCollapsed = false;
            }
            else if (Sections.Where(x => x.HasElements).All(x => !x.IsOpen))
            {
                _IsCollapsed = true;
                _invMon.SelectedLine = null;
                _invMon.RLSelectedLine = null;
            }
            else
            {
                VMAssortmentSection sec = Sections.FirstOrDefault(x => x.HasElements);
                if (sec != null)
                {
                    _IsCollapsed = sec.IsOpen;
                }
            }
            RaisePropertyChanged("IsCollapsed");
        }

        /// <summary>
        /// Walks Items backwards so each removal doesn't shift the indexes still to be visited.
        /// Section entries stay in Items while every line is taken out of Items and out of the
        /// sections.
        /// </summary>
        public void SmartEditClear()
        {
            for (int i = Items.Count - 1; i >= 0; i--)
            {
                TortenexObservableObject item = Items[i];
                if (item is VMInvMonLine)
                {
                    Items.Remove(item);
                }
            }
            foreach (VMAssortmentSection section in Sections)
            {
                section.Lines.Clear();
                section.RaiseLinePropertyChanges();
            }
        }


        /// <summary>
        /// Rebuilds the order that AddLineToSection relies on: each section, then its lines in the
        /// section's own order.
        /// </summary>
        private void RebuildItems()
        {
            Items.Clear();

            foreach (var sec in Sections)
            {
                Items.Add(sec);
                foreach (var line in sec.Lines)
                {
                    Items.Add(line);
                }
            }
        }
        public void ResetSectionsToDefault()
        {
            foreach (VMAssortmentSection section in Sections)
            {
                section.ResetSectionToDefaultState();
            }
        }

        private void ToggleCollapseAll()
        {
            IsCollapsed = !IsCollapsed;
        }

        /// <summary>
        /// Clears the line's assortment link before anything else, even when no assortment is
        /// selected. It then finds the section with the same rules as FindSection and removes the
        /// line only if that section holds it.
        /// </summary>
        public void RemoveLineFromSection(VMInvMonLine line)
        {
            line.InvMonLine.AssortmentLine = null;
            if (_invMon.SelectedAssortment == null || _invMon.SelectedAssortment == IMAssortment.AssortmentNone)
            {
                return;
            }
            IMAssortment a = _invMon.SelectedAssortment;
            string prodId = line.Product.id;
            if (a.ProductSectionLookup.ContainsKey(prodId))
            {
                string sectionId = a.ProductSectionLookup[prodId];

                // unassigned Section Id is ""
                if (String.IsNullOrEmpty(sectionId))
                {
                    VMAssortmentSection section = Sections.Last();
                    if (section.Lines.Contains(line))
                    {
                        section.RemoveLine(line);
                    }
                }
                else
                {
                    VMAssortmentSection vmSec = Sections.FirstOrDefault(x => x.Section.id == sectionId);
                    if (vmSec != null)
                    {
                        if (vmSec.Lines.Contains(line))
                        {
                            vmSec.RemoveLine(line);
                        }
                    }
                    else
                    {
                        VMAssortmentSection section = Sections.Last();
                        if (section.Lines.Contains(line))
                        {
                            section.RemoveLine(line);
                        }
                    }
                }
            }
            else
            {
                VMAssortmentSection section = Sections.Last();
                if (section.Lines.Contains(line))
                {
                    section.RemoveLine(line);
                }
            }

            // Items and the move list are updated after the section, so that navigation stops at
            // once to reach a removed line.
            if (Items.Contains(line))
            {
                Items.Remove(line);
            }

            RebuildMoveUpDownList();

            RaisePropertyChanged("ShowCollapseAll");
        }

        /// <summary>
        /// The line is linked to the assortment line for its product, or null if none exists, and
        /// then placed in its section. It is inserted into Items just after the section entry,
        /// offset by the line's position in the section. For example, a section at Items index 3
        /// with the line at Lines index 1 gives idx 2 and an insert at 5. If that index runs past
        /// the end of Items, the line is appended instead.
        /// </summary>
        public void AddLineToSection(VMInvMonLine line)
        {
            if (_invMon.SelectedAssortment == null || _invMon.SelectedAssortment == IMAssortment.AssortmentNone)
            {
                return;
            }

            var prod = line.Product;
            line.InvMonLine.AssortmentLine = _invMon.SelectedAssortment.Lines.FirstOrDefault(x => x.product__v == prod.id);
            VMAssortmentSection vmSec = FindSection(line);
            if (vmSec != null)
            {
                vmSec.AddLine(line);
                int idx = vmSec.Lines.IndexOf(line) + 1;
                int secIndex = Items.IndexOf(vmSec);
                int absIdx = idx + secIndex;
                if (absIdx < Items.Count)
                {
                    Items.Insert(idx + secIndex, line);
                }
                else
                {
                    Items.Add(line);
                }
            }

            RebuildMoveUpDownList();
            RaisePropertyChanged("ShowCollapseAll");
        }

        /// <summary>
        /// Flat list of the lines of all sections, used to find the previous and next line
        /// </summary>
        List<VMInvMonLine> _AbsoluteList = new List<VMInvMonLine>();
        /// <summary>
        /// Lists every section's lines in the order of Sections, which is the order
        /// FindPreviousLine and FindNextLine step through.
        /// </summary>
        void RebuildMoveUpDownList()
        {
            _AbsoluteList.Clear();

            foreach (VMAssortmentSection sec in Sections)
            {
                foreach (VMInvMonLine line in sec.Lines)
                {
                    _AbsoluteList.Add(line);
                }
            }
        }

        /// <summary>
        /// A product missing from the lookup, one mapped to an empty id, and one mapped to an id
        /// with no matching section all fall to the last section.
        /// </summary>
        VMAssortmentSection FindSection(VMInvMonLine line)
        {
            if (_invMon.SelectedAssortment == null || _invMon.SelectedAssortment == IMAssortment.AssortmentNone)
            {
                return null;
            }
            IMAssortment a = _invMon.SelectedAssortment;
            Model.MProduct Product = line.Product;
            if (a.ProductSectionLookup.ContainsKey(Product.id))
            {
                string sectionId = a.ProductSectionLookup[Product.id];

                // unassigned Section Id is ""
                if (String.IsNullOrEmpty(sectionId))
                {
                    return Sections.Last();
                }

                VMAssortmentSection vmSec = Sections.FirstOrDefault(x => x.Section.id == sectionId);
                if (vmSec != null)
                {
                    return vmSec;
                }
                else
                {
                    return Sections.Last();
                }
            }
            else
            {
                return Sections.Last();
            }
        }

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
        /// Steps back from the parent's RLSelectedLine and skips lines whose section is closed. If
        /// the selection isn't in the list, IndexOf gives -1, the start is -2 and the result is
        /// null.
        /// </summary>
        public VMInvMonLine FindPreviousLine(VMInvMonLine line)
        {
            int idx = _AbsoluteList.IndexOf(_invMon.RLSelectedLine) - 1;
            VMInvMonLine previousLine = null;

            while (idx >= 0 && previousLine == null)
            {
                VMInvMonLine previous = _AbsoluteList[idx];
                if (FindSection(previous).IsOpen)
                {
                    previousLine = previous;
                }
                idx--;
            }

            return previousLine;
        }

        /// <summary>
        /// Steps forward from the parent's RLSelectedLine and skips lines in closed sections. If
        /// the selection isn't in the list, the start index is 0, so the search begins at the first
        /// line.
        /// </summary>
        public VMInvMonLine FindNextLine(VMInvMonLine line)
        {
            int idx = _AbsoluteList.IndexOf(_invMon.RLSelectedLine) + 1;
            VMInvMonLine nextLine = null;

            while (idx < _AbsoluteList.Count && nextLine == null)
            {
                VMInvMonLine next = _AbsoluteList[idx];
                if (FindSection(next).IsOpen)
                {
                    nextLine = next;
                }
                idx++;
            }

            return nextLine;
        }

        public bool CanMoveUp()
        {
            if (_invMon.RLSelectedLine == null)
                return false;

            return FindPreviousLine(_invMon.RLSelectedLine) != null;
        }

        public bool CanMoveDown()
        {
            if (_invMon.RLSelectedLine == null)
                return false;

            return FindNextLine(_invMon.RLSelectedLine) != null;
        }

        /// <summary>
        /// The section is selected before the line, so handlers of the line change already see the
        /// matching SelectedSection. Returns true only when the selection moved.
        /// </summary>
        public bool MoveUp()
        {
            if (CanMoveUp())
            {
                var line = FindPreviousLine(_invMon.RLSelectedLine);
                if (line == null)
                {
                    return false;
                }
                else
                {
                    SelectedSection = FindSection(line);
                    _invMon.RLSelectedLine = line;
                    return true;
                }
            }
            return false;
        }

        public bool MoveDown()
        {
            if (CanMoveDown())
            {
                var line = FindNextLine(_invMon.RLSelectedLine);
                if (line == null)
                {
                    return false;
                }
                else
                {
                    SelectedSection = FindSection(line);
                    _invMon.RLSelectedLine = line;
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Holds the sections shown for the current assortment. The catch-all section is last after
        /// each rebuild.
        /// </summary>
        ObservableCollection<VMAssortmentSection> _sections = new ObservableCollection<VMAssortmentSection>();
        ObservableCollection<TortenexObservableObject> _items = new ObservableCollection<TortenexObservableObject>();
        Model.MAssortment _builtAssortment;
        RelatedlistSortCmdParam _builtSort;
        VMAssortmentSection _selectedSection;
        /// <summary>
        /// Set only inside the IsCollapsed setter, to keep CheckCollapseAll from recomputing the
        /// flag while sections are being changed.
        /// </summary>
        bool _inCollapseAll = false;
    }
}
