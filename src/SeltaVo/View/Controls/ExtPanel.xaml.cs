/*
 * Lays out a column of data-entry rows in a scrolling grid and, for whichever field has focus,
 * shows a matching editor (numeric keypad, date popup, picklist or text editor) in one of two side
 * borders. Rows are registered with Add or Insert before the control loads; ProcessControlInfo
 * walks each row down to its editable descendants and records them in two maps. NavigateNextFocus
 * reads those maps to move focus when Enter is pressed in a TextBox, when a CheckBox toggles, or
 * when another caller advances it. Split mode limits navigation to a supplied field list and ends
 * through the SplitModeFinished or SplitModeCanceled events. The scroll viewer is also resized
 * while the on-screen keyboard is showing, and the up and down buttons raise EventNavigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Settings;
using Windows.System;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using SeltaVo.Utils;
using Windows.Storage;
using Windows.UI.WindowManagement;
using Windows.UI.WindowManagement.Preview;
using Microsoft.UI.Xaml.Hosting;
using System.Threading.Tasks;
using SeltaVo.View.OrderManagement;
using Windows.Foundation.Numerics;
using SeltaVo.ViewModel;
using Application = Microsoft.UI.Xaml.Application;

namespace SeltaVo.View.Controls;

public sealed partial class ExtPanel : UserControl
{
    /// <summary>
    /// Defaults to false; the constructor that takes an IMassDataEntry sets it from CanMoveUp.
    /// </summary>
    public static readonly DependencyProperty MoveUpProperty =
        DependencyProperty.Register(nameof(MoveUp), typeof(bool), typeof(ExtPanel),
            new PropertyMetadata(false));

    /// <summary>
    /// Defaults to false; the constructor that takes an IMassDataEntry sets it from CanMoveDown.
    /// </summary>
    public static readonly DependencyProperty MoveDownProperty =
        DependencyProperty.Register(nameof(MoveDown), typeof(bool), typeof(ExtPanel),
            new PropertyMetadata(false));

    /// <summary>
    /// The ExtField whose DataSetting.HasFocus was last set to true, so it can be reset to false
    /// when focus moves to a different field.
    /// </summary>
    private ExtField lastFocusedExtField;
    /// <summary>
    /// Ordered fields for split mode; while split mode is on, navigation and the back button walk
    /// this list instead of ListControls.
    /// </summary>
    private List<ExtField> _SplitFields;
    private bool _InSplitMode;
    /// <summary>
    /// Set once navigation moves on from the first split field; it makes a later cancel report
    /// SplitModeFinished instead of SplitModeCanceled.
    /// </summary>
    private bool _FirstSplitSelected;
    /// <summary>
    /// The last element passed to ProcessExtFieldFocus; the back button looks up its position in
    /// the split list.
    /// </summary>
    private UIElement _currentControl;
    /// <summary>
    /// Set when navigation wraps past the last row, so that MakeControlVisible first scrolls back
    /// to the top.
    /// </summary>
    private bool resetVerticalScrollPosition;
    /// <summary>
    /// Each label reads the order-management message catalog and falls back to the English text
    /// given here.
    /// </summary>
    public string NextProductLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_OM_NEXT_PRODUCT, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Next Product");

    public string PreviousProductLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_OM_PREVIOUS_PRODUCT, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Previous Product");
    public string AddAndCloseLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_OM_AUTO_CLOSE_ENTRY_PANEL, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Add & Close");

    public bool MoveUp
    {
        get { return (bool)GetValue(MoveUpProperty); }
        set { SetValue(MoveUpProperty, value); }
    }

    public bool MoveDown
    {
        get { return (bool)GetValue(MoveDownProperty); }
        set { SetValue(MoveDownProperty, value); }
    }

    internal IMassDataEntry MassDataEntry { get; set; }

    /// <summary>
    /// Removes gridMain's side margins, splits the rest by the star weights of the data and editor
    /// columns, floors the result, then removes the scroll viewer's side margins. Example: width
    /// 1000 with margins 10 and 10 leaves 980; weights 2 and 1 give floor(2/3 × 980) = 653; scroll
    /// viewer margins 5 and 5 return 643.
    /// </summary>
    public double DataSectionWidth(double panelWidth)
    {
        panelWidth -= gridMain.Margin.Left;
        panelWidth -= gridMain.Margin.Right;

        double dataWeight = colData.Width.Value;
        double extcontrolWeight = colExtcontrol.Width.Value;
        double sumWeight = dataWeight + extcontrolWeight;
        double dataWidth = System.Math.Floor(dataWeight / sumWeight * panelWidth);

        return dataWidth - myScrollViewer.Margin.Left - myScrollViewer.Margin.Right;
    }

    public event System.EventHandler SplitModeFinished;
    public event System.EventHandler SplitModeCanceled;
    /// <summary>
    /// Clears the split-mode UI before raising the event, so handlers already see InSplitMode as
    /// false.
    /// </summary>
    private void RaiseSplitModeFinished()
    {
        CleanSplitMode();
        if (SplitModeFinished != null)
            SplitModeFinished(this, null);
    }

    /// <summary>
    /// Once the first split field has been passed, leaving split mode counts as finishing, so
    /// SplitModeFinished is raised instead of SplitModeCanceled.
    /// </summary>
    public void RaiseSplitModeCanceled()
    {
        CleanSplitMode();
        if (_FirstSplitSelected)
        {
            // It was not a true cancel. FirstSplitSheetSelected
            if (SplitModeFinished != null)
                SplitModeFinished(this, null);
        }
        else
        {
            if (SplitModeCanceled != null)
                SplitModeCanceled(this, null);
        }
    }

    /// <summary>
    /// Only the split-mode UI and flag are reset; _SplitFields keeps its list until the next
    /// ActivateSplitMode.
    /// </summary>
    private void CleanSplitMode()
    {
        headBackButton.Visibility = Visibility.Collapsed;
        borderExtControl0.Background = null;
        borderExtControl1.Background = null;
        _InSplitMode = false;
    }

    public List<ExtField> SplitFields
    {
        get
        {
            return _SplitFields;
        }
    }

    public bool InSplitMode
    {
        get
        {
            return _InSplitMode;
        }
    }

    /// <summary>
    /// A null or empty list is ignored. Otherwise split mode starts on the first field, and
    /// ProcessExtFieldFocus keeps the back button hidden because that field is at index 0.
    /// </summary>
    public void ActivateSplitMode(List<ExtField> fields)
    {
        if (fields != null)
        {
            if (fields.Count > 0)
            {
                headBackButton.Visibility = Visibility.Collapsed;
                _SplitFields = fields;
                _InSplitMode = true;
                _FirstSplitSelected = false;
                ProcessExtFieldFocus(_SplitFields[0]);
            }
        }
    }

    public event EventHandler<EventArgsGeneric> EventNavigation;
    public void RaiseEventNavigation(EventArgsGeneric arg)
    {
        // A negative paramInt marks the product search as moving up, and any other value as moving
        // down. The flag is set to null again after the handlers have run, so it is only non-null
        // while EventNavigation is being raised.
        if (MassDataEntry is ViewOrderLine)
        {
            ViewOrderLine vOrderLine = (ViewOrderLine)MassDataEntry;
            if (arg.paramInt < 0)
                vOrderLine.VMOrder.ProductSearch.IsInMoveUp = true;
            else
                vOrderLine.VMOrder.ProductSearch.IsInMoveUp = false;
        }
            

        // Commits a pending keypad entry and leaves split mode before listeners navigate away from
        // the current product.
        AcceptNumberValue();
        if (_InSplitMode)
            RaiseSplitModeCanceled();
        if (EventNavigation != null)
            EventNavigation(this, arg);
        if(this.MassDataEntry is ViewOrderLine)
            ((ViewOrderLine)this.MassDataEntry).VMOrder.ProductSearch.IsInMoveUp = null;
    }

    /// <summary>
    /// Only the visible border is checked, border 0 first. The entry is committed only when that
    /// border holds a numeric keypad whose entry differs from the stored value.
    /// </summary>
    public void AcceptNumberValue()
    {
        if (borderExtControl0.Visibility == Visibility.Visible)
        {
            ExtCtrNumber xControl = borderExtControl0.Child as ExtCtrNumber;
            if (xControl != null && xControl.hasDifferentEntry()) xControl.MoveButtonClicked();
        }
        else if (borderExtControl1.Visibility == Visibility.Visible)
        {
            ExtCtrNumber xControl = borderExtControl1.Child as ExtCtrNumber;
            if (xControl != null && xControl.hasDifferentEntry()) xControl.MoveButtonClicked();
        }
    }

    /// <summary>
    /// Top-level rows in display order; rootPanel_Loaded copies them into panelFields.
    /// </summary>
    private List<UIElement> ListControls = new List<UIElement>();
    /// <summary>
    /// Maps each row to its editable descendants, in the depth-first order that ProcessControlInfo
    /// found them.
    /// </summary>
    public Dictionary<UIElement, List<UIElement>> mapParentChild = new Dictionary<UIElement,List<UIElement>>();
    /// <summary>
    /// Reverse lookup from an editable descendant to the row that owns it.
    /// </summary>
    public Dictionary<UIElement, UIElement> mapChildParent = new Dictionary<UIElement,UIElement>();
    /// <summary>
    /// Scratch list filled by ProcessControlInfo. Add and Insert store the list itself in
    /// mapParentChild, so each top-level call starts a new list to keep rows from sharing one.
    /// </summary>
    public List<UIElement> mapChild = new List<UIElement>();

    public ExtPanel()
    {
        Clear();
        this.InitializeComponent();
    }

    /// <summary>
    /// The argument is dereferenced at once, so it must not be null. MoveUp and MoveDown are read
    /// only here.
    /// </summary>
    public ExtPanel(IMassDataEntry massDataEntry)
    {
        MassDataEntry = massDataEntry;
        MoveUp = MassDataEntry.CanMoveUp();
        MoveDown = MassDataEntry.CanMoveDown();
        Clear();
        this.InitializeComponent();
    }

    /// <summary>
    /// Subscribes to the window's input pane, then rebuilds panelFields from ListControls with one
    /// auto-height grid row per control. Rows registered after loading do not appear until the next
    /// Loaded.
    /// </summary>
    private void rootPanel_Loaded(object sender, RoutedEventArgs e)
    {
        Windows.UI.ViewManagement.InputPaneInterop.GetForWindow(App.WindowHandle).Showing += InputPane_Showing;
        Windows.UI.ViewManagement.InputPaneInterop.GetForWindow(App.WindowHandle).Hiding += InputPane_Hiding;
        panelFields.Children.Clear();

        int i = 0;
        foreach (UIElement control in ListControls)
        {
            panelFields.Children.Add(control);
            panelFields.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetRow(control as FrameworkElement, i++);
        }

        // When the order line names a column to start on, that field is looked up by the element
        // name "Exf-" plus the column. The three payment columns fall back to the "-Picklist"
        // variant of the name when the plain field is collapsed.
        if (this.MassDataEntry is ViewOrderLine && !string.IsNullOrEmpty(((ViewOrderLine)this.MassDataEntry).SelectedColumnField))
        {
            ExtField childControl = null;
            String selected = ((ViewOrderLine)this.MassDataEntry).SelectedColumnField;
                    
            if ("payment__v" == selected || "payment_group__v" == selected || "payment_brand__v" == selected)
            {
                childControl = FindName("Exf-" + selected) as ExtField;
                if(childControl != null && (childControl.Visibility == Visibility.Collapsed))
                    childControl = FindName("Exf-" + selected + "-Picklist") as ExtField;
            }
            else
            {
                childControl = FindName("Exf-" + selected) as ExtField;
            }
            ((ViewOrderLine)this.MassDataEntry).SelectedColumnField = null; //clear selected value so that user can redirect from there
            // If no field carries that name, focus goes to the first focusable row, the same as
            // when no column was selected.
            if(childControl == null)
            {
                NavigateNextFocus(null);
            }
            else
            {
                childControl.SetFocus();

                // The scroll into view is deferred through ThreadingUtil.ForceOnUILow instead of
                // being run inline.
                ThreadingUtil.ForceOnUILow(() => { MakeControlVisible(childControl); });
            }                
        }
        else
            NavigateNextFocus(null);
    }

    /// <summary>
    /// Undoes what InputPane_Showing changed, so the scroll viewer stretches again with no height
    /// limit.
    /// </summary>
    private void InputPane_Hiding(Windows.UI.ViewManagement.InputPane sender, Windows.UI.ViewManagement.InputPaneVisibilityEventArgs args)
    {
        args.EnsuredFocusedElementInView = true;
        myScrollViewer.VerticalAlignment = VerticalAlignment.Stretch;
        myScrollViewer.MaxHeight = double.PositiveInfinity;
    }

    /// <summary>
    /// Limits the scroll viewer's height to the space left above the keyboard, keeping a 70-pixel
    /// gap. Example: height 600 and keyboard 300 give 230. If that is negative, the window height
    /// is used with a further 266 removed, so window 1000 and keyboard 300 give 364. If that is
    /// still negative, no limit is set. Nothing changes when no element has focus.
    /// </summary>
    private void InputPane_Showing(Windows.UI.ViewManagement.InputPane sender, Windows.UI.ViewManagement.InputPaneVisibilityEventArgs args)
    {
        var focusedElement = Microsoft.UI.Xaml.Input.FocusManager.GetFocusedElement() as FrameworkElement;
        if (focusedElement == null)
        {
            return;
        }

        var keyboardHeight = args.OccludedRect.Height;
        args.EnsuredFocusedElementInView = true;

        var actualHeight = myScrollViewer.ActualHeight;
        // Top alignment makes a smaller MaxHeight shorten the viewer from the bottom rather than
        // centring it.
        myScrollViewer.VerticalAlignment = VerticalAlignment.Top;

        var maxHeight = actualHeight - keyboardHeight - 70d;

        if (maxHeight < 0)
        {
            maxHeight = App.Window.Bounds.Height - keyboardHeight - 70d - 266d;
        }

        if (maxHeight < 0)
        {
            maxHeight = double.PositiveInfinity;
        }

        myScrollViewer.MaxHeight = maxHeight;
    }

    /// <summary>
    /// Scrolls so that the bottom of the focused element, plus 10 pixels, sits at the bottom of the
    /// viewport. This also happens when the element is already visible. Example: element bottom at
    /// 800 with viewport 500 gives offset 310; element bottom at 200 gives -290, which is clamped
    /// to 0.
    /// </summary>
    private void myScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        var focusedElement = Microsoft.UI.Xaml.Input.FocusManager.GetFocusedElement() as FrameworkElement;

        if (focusedElement != null)
        {
            var focusedElementTransform = focusedElement.TransformToVisual(this.panelFields);
            var focusedElementCenter = focusedElementTransform.TransformPoint(new Point());
            var focusedElementPoint = new Windows.Foundation.Rect(focusedElementCenter,
                new Windows.Foundation.Size(focusedElement.ActualWidth, focusedElement.ActualHeight));

            var h = myScrollViewer.ViewportHeight;
            var bottomV = focusedElementPoint.Bottom + 10d - h;

            if (bottomV < 0)
            {
                bottomV = 0;
            }

            // The last argument turns off animation, so the jump happens at once.
            myScrollViewer.ChangeView(null, bottomV, null, true);
        }
    }

    /// <summary>
    /// Both editor borders are emptied first, so the previous editor is dropped even when the new
    /// element is not an ExtField.
    /// </summary>
    public void ProcessExtFieldFocus(UIElement sender)
    {
        borderExtControl0.Child = null;
        borderExtControl1.Child = null;
        _currentControl = sender;
        ExtField extField = sender as ExtField;
        if (_InSplitMode)
        {
            // Focus on a field outside the split list ends split mode, which clears _InSplitMode.
            // The next line then hides the back button because of that change.
            if (!_SplitFields.Contains(extField))
                this.RaiseSplitModeCanceled();
            
            ExtraEditButton.Visibility = Visibility.Collapsed;
            headBackButton.Visibility = (!_InSplitMode || _SplitFields.IndexOf(extField) == 0) ? Visibility.Collapsed : Visibility.Visible;
        }
        
        if (lastFocusedExtField != null && lastFocusedExtField != extField)
        {
            lastFocusedExtField.DataSetting.HasFocus = false;
        }

        // TextBox and CheckBox rows reach this point from panelFields_GotFocus. They clear the
        // header and get no editor, and the borders' visibility stays as it was.
        if (extField == null)
        {
            headerTitle.Text = string.Empty;
            lastFocusedExtField = null;
            ExtraEditButton.Visibility = Visibility.Collapsed;
            return;
        }

        headerTitle.Text = extField.Label;
        extField.DataSetting.HasFocus = true;
        lastFocusedExtField = extField;
        // The extra edit button needs both an action and a parameter; ExtraEditButton_Tapped
        // checks the same pair.
        if (extField.EditAction != null && extField.EditParameter != null)
        {
            ExtraEditButton.Visibility = Visibility.Visible;
        }
        else
        {
            ExtraEditButton.Visibility = Visibility.Collapsed;
        }
        // Field metadata may be missing anywhere along the chain; the keypads then fall back to a
        // maximum of 18 digits.
        global::Metadata.SeltaVo.Metadata.VaultObject.Field field = extField?.ProxyTortenexPageField?.VMField?.DescribeControl?.DefnField;
        switch (extField.FieldType)
        {
            case ExtFieldType.Integer:
                var tcIt = new ExtCtrNumber()
                {
                    ProxyExtField = extField,
                    KeypadType = ExtCtrNumber.ExtCtrNumberType.Integer,
                    AllowNegativeNumber = extField.ProxyTortenexPageField.VMField.DescribeControl.AllowNegativeNumber,
                    ValueNumber = extField.ValueInteger,
                    IsDeliverySplit = (this.MassDataEntry is DeliverySplitPage),
                    MaxDigits = field?.Precision ?? 18
                };
                borderExtControl0.Child = tcIt;
                this.ActivatePanel0();
                break;

            // A scale of 0 switches to the integer keypad. For percent fields the keypad scale is
            // the field scale less 2, but never below 0: scale 4 gives 2, and scale 1 gives 0.
            case ExtFieldType.Decimal:
                var tcDec = new ExtCtrNumber()
                {
                    ProxyExtField = extField,
                    KeypadType = extField.Scale == 0 ? ExtCtrNumber.ExtCtrNumberType.Integer : ExtCtrNumber.ExtCtrNumberType.Decimal,
                    AllowNegativeNumber = extField.ProxyTortenexPageField.VMField.DescribeControl.AllowNegativeNumber,
                    ValueNumber = extField.ValueDecimal,
                    Scale = field?.IsPercent == true ? Math.Max(0, extField.Scale - 2) : extField.Scale,
                    IsDeliverySplit = (this.MassDataEntry is DeliverySplitPage),
                    RespectScaleWhenInput = true,
                    MaxDigits = field?.Precision ?? 18
                };
                borderExtControl0.Child = tcDec;
                this.ActivatePanel0();
                break;

            case ExtFieldType.Currency:
                var tcCur = new ExtCtrNumber()
                {
                    ProxyExtField = extField,
                    KeypadType = ExtCtrNumber.ExtCtrNumberType.Currency,
                    AllowNegativeNumber = extField.ProxyTortenexPageField.VMField.DescribeControl.AllowNegativeNumber,
                    ValueNumber = extField.ValueDecimal,
                    Scale = extField.Scale,
                    IsDeliverySplit = (this.MassDataEntry is DeliverySplitPage),
                    RespectScaleWhenInput = true,
                    MaxDigits = field?.Precision ?? 18
                };
                borderExtControl0.Child = tcCur;
                this.ActivatePanel0();
                break;

            // With a positive boxes-per-case count, the keypad enters cases and boxes, and
            // BoxPerCase fills the secondary label's format string. Otherwise the field falls back
            // to a plain integer keypad, which sets no MaxDigits.
            case ExtFieldType.CaseBox:
                if (extField.BoxPerCase > 0)
                {
                    var tcCbBox = new ExtCtrNumber()
                    {
                        ProxyExtField = extField,
                        KeypadType = ExtCtrNumber.ExtCtrNumberType.CaseBox,
                        AllowNegativeNumber = extField.ProxyTortenexPageField.VMField.DescribeControl.AllowNegativeNumber,
                        ValueNumber = extField.ValueInteger,
                        LabelBox = extField.LabelBoxes,
                        LabelCase = extField.LabelCases,
                        LabelCaseSecondary = string.Format(extField.LabelCasesPerCase, extField.BoxPerCase),
                        ValueBoxPerCase = extField.BoxPerCase,
                        IsDeliverySplit = (this.MassDataEntry is DeliverySplitPage),
                        MaxDigits = field?.Precision ?? 18
                    };
                    borderExtControl0.Child = tcCbBox;
                    this.ActivatePanel0();
                }
                else
                {
                    var tcCbInt = new ExtCtrNumber()
                    {
                        ProxyExtField = extField,
                        KeypadType = ExtCtrNumber.ExtCtrNumberType.Integer,
                        AllowNegativeNumber = extField.ProxyTortenexPageField.VMField.DescribeControl.AllowNegativeNumber,
                        ValueNumber = extField.ValueInteger,
                        IsDeliverySplit = (this.MassDataEntry is DeliverySplitPage),
                    };
                    borderExtControl0.Child = tcCbInt;
                    this.ActivatePanel0();
                }
                break;

            // The time part is dropped and a missing value defaults to today. The last constructor
            // argument is true unless the field is known to be required, and that includes the
            // case where the metadata chain is null.
            case ExtFieldType.Date:
                DateTime date = (extField.ValueDateTime.HasValue) ? extField.ValueDateTime.Value.Date : DateTime.Today;
                // The Viewbox scales the date popup uniformly to fit the border.
                var hostDate = new Viewbox() { Stretch = Stretch.Uniform, VerticalAlignment = VerticalAlignment.Top };
                var eDate = new TortenexDateTimePopup(date, Tortenex.CrmDesktop.Views.Controls.DateTimeEntryMode.Day, extField?.ProxyTortenexPageField?.VMField?.IsRequired != true)
                {
                    ProxyExtField = extField,
                    ShowHeader = true
                };
                hostDate.Child = eDate;
                borderExtControl0.Child = hostDate;
                this.ActivatePanel0();
                break;
            // Keeps the time, defaults to the current moment, and edits to the minute.
            case ExtFieldType.DateTime:
                DateTime dateTime = (extField.ValueDateTime.HasValue) ? extField.ValueDateTime.Value : DateTime.Now;
                var hostDateTime = new Viewbox() { Stretch = Stretch.Uniform, VerticalAlignment = VerticalAlignment.Top };
                var eDateTime = new TortenexDateTimePopup(dateTime, Tortenex.CrmDesktop.Views.Controls.DateTimeEntryMode.Minute, extField?.ProxyTortenexPageField?.VMField?.IsRequired != true)
                {
                    ProxyExtField = extField,
                    ShowHeader = true
                };
                hostDateTime.Child = eDateTime;
                borderExtControl0.Child = hostDateTime;
                this.ActivatePanel0();
                break;

            // List and text editors go into border 1. Numeric and date editors use border 0.
            case ExtFieldType.Picklist:
                var tcPl = new ExtCtrPicklist(extField);
                borderExtControl1.Child = tcPl;
                this.ActivatePanel1();
                break;

            case ExtFieldType.SplitPickList:
                var tcSplitPl = new ExtCtrSplitPickList(extField);
                borderExtControl1.Child = tcSplitPl;
                this.ActivatePanel1();
                break;

            case ExtFieldType.MultiPicklist:
                var tcMeP = new ExtCtrMultiPicklist(extField);
                borderExtControl1.Child = tcMeP;
                this.ActivatePanel1();
                break;

            case ExtFieldType.TextArea:
                var tcTxA = new ExtCtrText(extField);
                borderExtControl1.Child = tcTxA;
                this.ActivatePanel1();
                break;

            // Other field types show no editor. Both borders were already emptied above, and their
            // visibility is left unchanged.
            default:
                break;
        }
    }

    /// <summary>
    /// SetDeliveryWizardMode reads border 0's child, so it has to run after the child is assigned,
    /// which every caller does.
    /// </summary>
    private void ActivatePanel0()
    {
        borderExtControl0.Visibility = Visibility.Visible;
        this.SetDeliveryWizardMode();
        borderExtControl1.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Border 0's child is null by this point, so SetDeliveryWizardMode returns without doing
    /// anything.
    /// </summary>
    private void ActivatePanel1()
    {
        borderExtControl0.Visibility = Visibility.Collapsed;
        this.SetDeliveryWizardMode();
        borderExtControl1.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Wizard mode follows the back button: it is on only when the back button is showing, that is,
    /// in split mode after the first field.
    /// </summary>
    private void SetDeliveryWizardMode()
    {
        ExtCtrNumber tcCb0 = borderExtControl0.Child as ExtCtrNumber;
        if (tcCb0 == null) return;

        if (headBackButton.Visibility == Visibility.Visible) tcCb0.IsDeliveryWizardMode = true;
        else tcCb0.IsDeliveryWizardMode = false;
    }

    /// <summary>
    /// panelFields and mapChild are not touched; the displayed rows change only on the next Loaded.
    /// </summary>
    public void Clear()
    {
        ListControls.Clear();
        mapChildParent.Clear();
        mapParentChild.Clear();
    }

    /// <summary>
    /// Null is ignored. Adding a row that is already registered, or one whose editable child is
    /// already mapped, throws from Dictionary.Add.
    /// </summary>
    public void Add(UIElement control)
    {
        if (control == null) return;
        this.ProcessControlInfo(control, true);
        ListControls.Add(control);
        mapParentChild.Add(control, mapChild);
        foreach (UIElement uE in mapChild)
        {
            mapChildParent.Add(uE, control);
        }
    }

    /// <summary>
    /// Same as Add except for the position; the index must lie between 0 and the current row count.
    /// </summary>
    public void Insert(int index, UIElement control)
    {
        if (control == null) return;
        this.ProcessControlInfo(control, true);
        ListControls.Insert(index, control);
        mapParentChild.Add(control, mapChild);
        foreach (UIElement uE in mapChild)
        {
            mapChildParent.Add(uE, control);
        }
    }

    /// <summary>
    /// Unregistered controls are ignored. The row stays in panelFields until the panel loads again.
    /// </summary>
    public void Remove(UIElement control)
    {
        if (control == null) return;

        if (ListControls.Contains(control))
        {
            ListControls.Remove(control);
        }

        if (mapParentChild.ContainsKey(control))
        {
            foreach (UIElement uE in mapParentChild[control])
            {
                if (mapChildParent.ContainsKey(uE))
                {
                    mapChildParent.Remove(uE);
                }
            }
            mapParentChild.Remove(control);
        }
    }

    /// <summary>
    /// Recursively collects a row's editable controls into mapChild in visual order. An editable
    /// ExtField is recorded, given this panel as ParentPanel, and not searched further; a read-only
    /// one is skipped. TextBoxes are recorded only when writable, while CheckBox, ComboBox and
    /// ListBox are always recorded. Panels recurse into their children in order and Borders into
    /// their single child; a null child matches no branch.
    /// </summary>
    public void ProcessControlInfo(UIElement control, bool baseCall)
    {
        if (baseCall)
        {
            this.mapChild = new List<UIElement>();
        }
        if (control is ExtField)
        {
            if (!(control as ExtField).IsReadOnly)
            {
                (control as ExtField).ParentPanel = this;
                this.mapChild.Add(control);
                return;
            }
        }
        else if (control is TextBox || control is CheckBox || control is ComboBox || control is ListBox)
        {
            var tb = control as TextBox;
            if (tb == null)
            {
                this.mapChild.Add(control);
                return;
            }
            else
            {
                if (!tb.IsReadOnly)
                {
                    this.mapChild.Add(control);
                    return;
                }
            }
        }
        else if (control is Panel)
        {
            foreach (UIElement childControl in (control as Panel).Children)
            {
                this.ProcessControlInfo(childControl, false);
            }
        }
        else if (control is Border)
        {
            this.ProcessControlInfo((control as Border).Child, false);
        }
    }

    private UIElement GetParentControl(UIElement ctrlChild)
    {
        UIElement ctrlParent = null;
        mapChildParent.TryGetValue(ctrlChild, out ctrlParent);
        return ctrlParent;
    }

    private List<UIElement> GetChildList(UIElement ctrlParent)
    {
        List<UIElement> childList = null;
        mapParentChild.TryGetValue(ctrlParent, out childList);
        return childList;
    }

    /// <summary>
    /// Returns the first child of the row that is focusable right now, or null when the row has
    /// none or is unregistered.
    /// </summary>
    private UIElement GetFocusableControl(UIElement ctrlParent)
    {
        UIElement ctrlChildOut = null;
        List<UIElement> children = GetChildList(ctrlParent);
        if (children != null)
        {
            if (children.Count() > 0)
            {
                foreach (UIElement ctrlChild in children)
                {
                    if (this.IsUIElementFocusable(ctrlChild))
                    {
                        ctrlChildOut = ctrlChild;
                        break;
                    }
                }
            }
        }
        return ctrlChildOut;
    }

    /// <summary>
    /// An element counts only if it is visible and enabled; TextBoxes must also be writable, and
    /// any other type never counts. Only the element's own Visibility is checked, not its
    /// ancestors'.
    /// </summary>
    private bool IsUIElementFocusable(UIElement control)
    {
        bool focusable = (control.Visibility == Visibility.Visible);
        if (focusable)
        {
            if (control is ExtField)
            {
                if (!(control as ExtField).IsEnabled)
                {
                    focusable = false;
                }
            }
            else if (control is TextBox)
            {
                var tb = control as TextBox;
                if (tb.IsReadOnly || !tb.IsEnabled)
                {
                    focusable = false;
                }
            }
            else if (control is CheckBox)
            {
                if (!(control as CheckBox).IsEnabled)
                {
                    focusable = false;
                }
            }
            else if (control is ComboBox)
            {
                if (!(control as ComboBox).IsEnabled)
                {
                    focusable = false;
                }
            }
            else if (control is ListBox)
            {
                if (!(control as ListBox).IsEnabled)
                {
                    focusable = false;
                }
            }
            else
            {
                focusable = false;
            }
        }
        return focusable;
    }

    private void ExtField_ValueChanged(object sender, EventArgsExtField e)
    {
    }

    /// <summary>
    /// Moves focus to the control after senderControl. Outside split mode, the sender's row is
    /// found through mapChildParent and the next child in that row is tried first; after that, rows
    /// are scanned from the next one for a focusable child. A null sender starts the scan at the
    /// first row itself. Example: with rows A (a1, a2) and B (b1), a1 goes to a2 and a2 goes to b1.
    /// From b1 nothing is found, so the top is flagged and a null-sender call is queued, which
    /// lands on a1.
    /// </summary>
    public void NavigateNextFocus(UIElement senderControl)
    {
        UIElement ctrlChildOut = null;
        UIElement ctrlParent = null;
        List<UIElement> parentList = null;
        if (_InSplitMode)
        {
            parentList = _SplitFields.Cast<UIElement>().ToList();
        }
        else
        {
            parentList = ListControls;
        }

        if (senderControl == null)
        {
            // In split mode, a null sender means the list has been exhausted, so split mode is
            // finished and nothing more is focused.
            if (_InSplitMode)
            {
                RaiseSplitModeFinished();
            }
            else if (parentList.Count() > 0)
            {
                ctrlParent = parentList[0];
            }
        }
        else
        {
            if (_InSplitMode)
            {
                ctrlParent = senderControl;
            }
            else
            {
                ctrlParent = GetParentControl(senderControl);
            }
        }

        if (ctrlParent != null)
        {
            if (!_InSplitMode)
            {
                var childList = mapParentChild[ctrlParent];
                if (childList.Count() > 1)
                {
                    int ctrlPos = childList.IndexOf(senderControl);
                    if (ctrlPos >= 0 && ctrlPos < (childList.Count() - 1))
                    {
                        ctrlChildOut = childList[ctrlPos + 1];
                    }
                }
            }

            if (ctrlChildOut == null)
            {
                // We have to Look for the next focusable control in the global panel.
                int nextPanelIndex = parentList.IndexOf(ctrlParent);
                if (nextPanelIndex >= 0)
                {
                    // A non-null sender starts the scan one row past its own; a null sender starts
                    // on the first row.
                    for (int i = nextPanelIndex + ((senderControl != null) ? 1 : 0); i < parentList.Count; i++)
                    {
                        // Split fields are taken in order without a focusability check. Leaving
                        // the first field marks the split as started, so a later cancel is
                        // reported as finished.
                        if (_InSplitMode)
                        {
                            if (ctrlParent == _SplitFields[0])
                                _FirstSplitSelected = true;
                            ctrlChildOut = parentList[i];
                        }
                        else
                        {
                            ctrlChildOut = GetFocusableControl(parentList[i]);
                        }

                        if (ctrlChildOut != null) break;
                    }
                }
            }
        }

        if (ctrlChildOut != null)
        {
            if (_InSplitMode)
            {
                // Each split field after the first shows the back button and receives its editor
                // directly rather than input focus.
                headBackButton.Visibility = Visibility.Visible;
                ProcessExtFieldFocus(ctrlChildOut);
            }
            else
            {
                SetChildControlFocus(ctrlChildOut);
            }
        }
        else if(senderControl != null)
        {
            resetVerticalScrollPosition = true;

            // The wrap to the first row is deferred. In split mode it reaches the null-sender
            // branch above and ends split mode.
            ThreadingUtil.ForceOnUILow(() => { NavigateNextFocus(null); });
        }
    }

    /// <summary>
    /// An ExtField focuses itself. Other controls are focused programmatically through a deferred
    /// call, and scrolling happens at once either way.
    /// </summary>
    private void SetChildControlFocus(UIElement control)
    {
        if (control is ExtField)
        {
            ((ExtField)control).SetFocus();
        }
        else if (control is Microsoft.UI.Xaml.Controls.Control)
        {
            ThreadingUtil.ForceOnUILow(() => {
                ((Microsoft.UI.Xaml.Controls.Control)control).Focus(FocusState.Programmatic);
            });
        }
        this.MakeControlVisible(control);
    }

    /// <summary>
    /// Scrolls the least amount needed to bring the control's row fully into view. Example: offset
    /// 100 and viewport 400 show 100 to 500; a row at 520 to 580 gives offset 180, and a row at 50
    /// to 110 gives offset 50. A control with no registered row leaves top and bottom at 0, so the
    /// view scrolls to the top whenever it is not already there.
    /// </summary>
    private void MakeControlVisible(UIElement control)
    {
        var parent = GetParentControl(control);
        double controlT = myScrollViewer.VerticalOffset;
        if (resetVerticalScrollPosition)
        {
            // After a wrap, the view scrolls to the top and the offset is treated as 0 instead of
            // rereading VerticalOffset, which may not yet reflect the request.
            myScrollViewer.ChangeView(null, 0, null, false);
            controlT = 0;
            resetVerticalScrollPosition = false;
        }
        double controlH = myScrollViewer.ViewportHeight;
        double controlB = controlT + controlH;
        double objT = 0;
        double objB = 0;
        var parentFrameworkElement = parent as FrameworkElement;
        if (parentFrameworkElement != null)
        {
            // Inside the row named MainSplitStack, the control's own position within the row is
            // used, so only that child is brought into view rather than the whole row.
            if (parentFrameworkElement.Name == "MainSplitStack")
            {
                var tranformPoint = parentFrameworkElement.TransformToVisual(panelFields).TransformPoint(new Point(0, 0));
                FrameworkElement fControl = control as FrameworkElement;
                if (fControl != null)
                {
                    var tranformControl = control.TransformToVisual(parentFrameworkElement).TransformPoint(new Point(0, 0));
                    objT = tranformPoint.Y + tranformControl.Y;
                    objB = objT + fControl.ActualHeight;
                }
                else
                {
                    objT = tranformPoint.Y;
                    objB = tranformPoint.Y + parentFrameworkElement.ActualHeight;
                }
            }
            else
            {
                var point = parentFrameworkElement.TransformToVisual(panelFields).TransformPoint(new Point(0, 0));
                objT = point.Y;
                objB = point.Y + parentFrameworkElement.ActualHeight;
            }
        }            

        double newVerOffset = -1;
        if (controlT > objT)
        {
            newVerOffset = objT;
        }
        else if (controlB < objB)
        {
            newVerOffset = objB - controlH;
        }

        if (newVerOffset >= 0)
        {
            myScrollViewer.ChangeView(null, newVerOffset, null);
        }
    }

    /// <summary>
    /// -1 marks upward navigation in RaiseEventNavigation.
    /// </summary>
    private void btnNavigateUp_Click(object sender, RoutedEventArgs e)
    {
        EventArgsGeneric args = new EventArgsGeneric { paramInt = -1 };
        RaiseEventNavigation(args);
    }

    /// <summary>
    /// +1 marks downward navigation.
    /// </summary>
    private void btnNavigateDown_Click(object sender, RoutedEventArgs e)
    {
        EventArgsGeneric args = new EventArgsGeneric { paramInt = 1 };
        RaiseEventNavigation(args);
    }

    /// <summary>
    /// Key and focus handlers are attached only while an editable TextBox or enabled CheckBox has
    /// focus, and the matching LostFocus handler detaches them again, so they do not pile up over
    /// repeated visits.
    /// </summary>
    private void panelFields_GotFocus(object sender, RoutedEventArgs e)
    {
        TextBox tb = e.OriginalSource as TextBox;
        if (tb != null)
        {
            if (tb.IsEnabled && !tb.IsReadOnly)
            {
                tb.KeyUp += tb_KeyUp;
                tb.LostFocus += tb_LostFocus;
                ProcessExtFieldFocus(tb);
            }
        }
        else
        {
            CheckBox cb = e.OriginalSource as CheckBox;
            if (cb != null)
            {
                // This CheckBox belongs to an ExtField, which handles its own focus.
                if (cb.Name == ExtField.nameExtFieldCheckBox) return;
                if (cb.IsEnabled)
                {
                    cb.LostFocus += cb_LostFocus;
                    cb.Checked += cb_Checked;
                    // Both checking and unchecking advance focus to the next control.
                    cb.Unchecked += cb_Checked;
                    ProcessExtFieldFocus(cb);
                }
            }
        }
    }

    /// <summary>
    /// Detaches the three handlers added in panelFields_GotFocus.
    /// </summary>
    private void cb_LostFocus(object sender, RoutedEventArgs e)
    {
        CheckBox cb = sender as CheckBox;

        if (cb != null)
        {
            cb.LostFocus -= cb_LostFocus;
            cb.Checked -= cb_Checked;
            cb.Unchecked -= cb_Checked;
        }
    }

    private void cb_Checked(object sender, RoutedEventArgs e)
    {
        CheckBox cb = sender as CheckBox;

        if (cb != null)
        {
            NavigateNextFocus(cb);
        }
    }

    /// <summary>
    /// Detaches the handlers added in panelFields_GotFocus.
    /// </summary>
    private void tb_LostFocus(object sender, RoutedEventArgs e)
    {
        var tb = sender as TextBox;
        if (tb != null)
        {
            tb.LostFocus -= tb_LostFocus;
            tb.KeyUp -= tb_KeyUp;
        }
    }

    /// <summary>
    /// Only Enter moves on to the next control; other keys are left to the TextBox.
    /// </summary>
    private void tb_KeyUp(object sender, KeyRoutedEventArgs e)
    {
        TextBox tb = sender as TextBox;
        if (tb != null)
        {
            if (e.Key == VirtualKey.Enter)
            {
                NavigateNextFocus(tb);
            }
        }
    }

    /// <summary>
    /// Leaving split mode here still notifies listeners with either finished or canceled. The input
    /// pane handlers added in rootPanel_Loaded are also removed.
    /// </summary>
    private void rootPanel_Unloaded(object sender, RoutedEventArgs e)
    {
        if (_InSplitMode)
            RaiseSplitModeCanceled();
        Windows.UI.ViewManagement.InputPaneInterop.GetForWindow(App.WindowHandle).Showing -= InputPane_Showing;
        Windows.UI.ViewManagement.InputPaneInterop.GetForWindow(App.WindowHandle).Hiding -= InputPane_Hiding;
    }

    /// <summary>
    /// Steps back to the previous split field. Nothing happens at the first field or when the
    /// current element is not in the list, and _FirstSplitSelected stays set.
    /// </summary>
    private void headBackButton_Click(object sender, RoutedEventArgs e)
    {
        var parentList = _SplitFields.Cast<UIElement>().ToList();
        int pos = parentList.IndexOf(_currentControl);
        if (pos > 0)
        {
            ProcessExtFieldFocus(parentList[pos - 1]);
        }
    }

    /// <summary>
    /// Runs the focused field's extra edit action with its parameter, only when the field, the
    /// action and the parameter are all present.
    /// </summary>
    private void ExtraEditButton_Tapped(object sender, TappedRoutedEventArgs e)
    {
        if (lastFocusedExtField == null || lastFocusedExtField.EditAction == null || lastFocusedExtField.EditParameter == null)
        {
            return;
        }
        lastFocusedExtField.EditAction(lastFocusedExtField.EditParameter);
    }

    /// <summary>
    /// Shows visible press feedback when a keyboard shortcut invokes a button, holding the Pressed
    /// state for 50 milliseconds before returning to Normal.
    /// </summary>
    private async void KeyboardAccelerator_OnInvoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        var e = args.Element;

        if (e is Button button)
        {
            VisualStateManager.GoToState(button, "Pressed", false);
            await Task.Delay(50);
            VisualStateManager.GoToState(button, "Normal", false);
        }
    }

    /// <summary>
    /// Limits the extra-info panel to a third of the main grid's height, for example 300 for a
    /// 900-pixel grid. Heights under 15 are ignored so that a collapsing grid does not set a
    /// near-zero limit.
    /// </summary>
    private void GridMain_OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (this.gridMain.ActualHeight < 15d)
        {
            return;
        }

        var maxH = this.gridMain.ActualHeight / 3;
        this.panelExtraInfo.MaxHeight = maxH;
    }
}
