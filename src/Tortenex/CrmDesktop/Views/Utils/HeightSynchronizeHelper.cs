/*
 * Keeps every element that shares a Group name at one height, which is the tallest member's
 * natural height. Setting the attached Group property adds the element to a static list for that
 * name and hooks its SizeChanged and Unloaded events. Each size change re-measures the whole
 * group. Unloading clears the property, which takes the element out of its list and drops the
 * group once it is empty. A per-group flag stops the resizing done during a sync from starting
 * another sync.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;

namespace Tortenex.CrmDesktop.Views.Utils;

public class HeightSynchronizeHelper
{
    /// <summary>
    /// Static, so elements in different pages or windows that use the same name share one list; an
    /// element stays referenced until it unloads or its group changes.
    /// </summary>
    private static readonly Dictionary<string, List<FrameworkElement>> _groups = new();
    /// <summary>
    /// True only while SyncGroup runs for that group; each entry is created and removed together
    /// with the group's list in _groups.
    /// </summary>
    private static readonly Dictionary<string, bool> _isUpdating = new();

    public static readonly DependencyProperty GroupProperty =
        DependencyProperty.RegisterAttached("Group", typeof(string), typeof(HeightSynchronizeHelper),
            new PropertyMetadata(null, OnGroupChanged));

    public static string GetGroup(DependencyObject obj)
    {
        return (string)obj.GetValue(GroupProperty);
    }

    public static void SetGroup(DependencyObject obj, string value)
    {
        obj.SetValue(GroupProperty, value);
    }

    private static void OnGroupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement element) return;

        string oldGroup = e.OldValue as string;
        string newGroup = e.NewValue as string;

        // Leaving a group unhooks both handlers, so later size changes of this element no longer
        // trigger that group.
        if (!string.IsNullOrEmpty(oldGroup) && _groups.ContainsKey(oldGroup))
        {
            _groups[oldGroup].Remove(element);
            element.SizeChanged -= Element_SizeChanged;
            element.Unloaded -= Element_Unloaded;
        }

        if (!string.IsNullOrEmpty(newGroup))
        {
            if (!_groups.ContainsKey(newGroup))
            {
                _groups[newGroup] = new List<FrameworkElement>();
                _isUpdating[newGroup] = false;
            }

            _groups[newGroup].Add(element);
            element.SizeChanged += Element_SizeChanged;
            element.Unloaded += Element_Unloaded;
        }
    }

    private static void Element_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        var element = sender as FrameworkElement;
        if (element == null) return;

        string group = GetGroup(element);
        // Returns early when the element's group is unknown or already syncing, which is what
        // absorbs the SizeChanged events raised by the sync itself.
        if (string.IsNullOrEmpty(group) || !_isUpdating.TryGetValue(group, out var value) || value) return;

        SyncGroup(group);
    }

    private static void SyncGroup(string groupName)
    {
        if (!_groups.TryGetValue(groupName, out var elements) || !elements.Any()) return;

        var distinctHeights = elements.Select(x => x.MinHeight).ToHashSet();
        // Nothing to do when all members share one MinHeight that is not NaN and each already
        // renders at exactly that height.
        if (distinctHeights.Count == 1 && !distinctHeights.Contains(double.NaN) &&
            elements.All(x => Math.Abs(x.ActualHeight - x.MinHeight) < 1e-6)) return;

        try
        {
            _isUpdating[groupName] = true;
            // MinHeight is reset to 0 and layout forced so ActualHeight reflects each element's
            // own content rather than the old shared minimum; e.g. natural heights 40, 55 and 48
            // give maxHeight 55, which then becomes every member's MinHeight.
            foreach (var el in elements) el.MinHeight = 0;
            foreach (var el in elements) el.UpdateLayout();

            var maxHeight = elements.Max(el => el.ActualHeight);
            foreach (var el in elements) el.MinHeight = maxHeight;
        }
        finally
        {
            _isUpdating[groupName] = false;
        }
    }

    private static void Element_Unloaded(object sender, RoutedEventArgs e)
    {
        var element = sender as FrameworkElement;
        if (element == null) return;

        string group = GetGroup(element);

        // The group is read first because clearing the property runs OnGroupChanged, which removes
        // this element from the list and unhooks its handlers; the group entry and its flag are
        // dropped only when no member is left.
        element.ClearValue(GroupProperty);

        if (!string.IsNullOrEmpty(group) && _groups.ContainsKey(group))
            if (_groups[group].Count == 0)
            {
                _groups.Remove(group);
                _isUpdating.Remove(group);
            }
    }
}
