using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Metadata;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.View.Metadata;
using SeltaVo.View.Controls;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Account;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View;

[DebuggerDisplay("TortenexButton - Name: {DescribeLayoutAction?.Name}, Label: {DescribeLayoutAction?.Label}")]
public class TortenexButton
{
    public TortenexButton()
    {
       
    }
    /// <summary>
    /// This constructor is used when building from layout metadata, and the public parameterless
    /// one leaves DescribeLayoutAction null.
    /// </summary>
    internal TortenexButton(global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction describeLayoutAction)
    {
        DescribeLayoutAction = describeLayoutAction;
    }

    public global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction DescribeLayoutAction { get; set; }

    /// <summary>
    /// This can provide a Command binding for any button other than a CalL Page Action
    /// </summary>
    internal Binding CommandBinding { get; set; }

    /// <summary>
    /// A CreateNewObject page action is always set as follows
    /// parameters: null
    /// text: The describe action label -- overriding any specialized labels
    /// dataContext: Instantiated new object, e.g. a new MAccount, and inherited properties are set.
    /// 
    /// This does not apply to a parent object reference. A new object of the parent type is created but properties are not inherited.
    /// </summary>
    internal bool CreateNewObject { get; set; }
    /// <summary>
    /// Specifies the object type to create, for example "product_metrics__v" even when the current page type is an Account.
    /// </summary>
    internal string ObjectName { get; set; }
}

/// <summary>
/// Page field for Component 
/// </summary>
public class TortenexComponentPageField : TortenexBasePageField
{
    internal DescribeComponentConfig Descr;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="descr"></param>
    public TortenexComponentPageField(DescribeComponentConfig descr)
    {
        Descr = descr;
    }

    public override FrameworkElement CreateControl()
    {
        // Section headers render a single space as their control and an empty label, component
        // text is resolved against the data context, and other control types return null.
        switch (Descr.DescrCtrl.CtrlType)
        {
            case ControlType.SectionHeader:
                return new TextBlock { Text = " " };
            case ControlType.ComponentText:
                return new TextBlock {Text = Descr.DescrCtrl.GetText(GetDataContext())};
            default:
                return null;
        }
    }

    public override FrameworkElement CreateLabel()
    {
        TextBlock text = new()
        {
            Style = Application.Current.Resources["FieldLabel"] as Style,
        };
        // Only the label's text depends on the control type, so every label keeps the FieldLabel
        // style.
        if (Descr.DescrCtrl.CtrlType != ControlType.SectionHeader)
        {
            text.Text = Descr.Label;
        }
        else
        {
            text.Text = string.Empty;
        }

        return text;
    }

    /// <summary>
    /// Gets the viewmodel field
    /// </summary>
    /// <returns></returns>
    internal override VMField GetVMField()
    {
        return null;
    }

    /// <summary>
    /// Gets the viewmodel fields
    /// </summary>
    /// <returns></returns>
    internal override List<VMField> GetVMFields()
    {
        return new List<VMField>();
    }

    /// <summary>
    /// Gets the describe config associated with this field
    /// </summary>
    /// <returns></returns>
    internal override DescribeBaseConfig GetDescribe()
    {
        return Descr;
    }
}

/// <summary>
/// The base class for all Page Fields
/// </summary>
public abstract class TortenexBasePageField
{
    /// <summary>
    /// Parent must be set before GetDataContext runs, which dereferences it without a null check.
    /// </summary>
    public TortenexSection Parent;
    /// <summary>
    /// Hack. CreateControl changes the width when platform = Metro/NonMetro
    /// GetDataGridEditCheckBoxColumn does not know the width it is assigned. This is a work around to store value.
    /// </summary>
    public double ControlWidth; //CreateControl and CreateLabel

    /// <summary>
    /// Hack. See ControlWidth
    /// </summary>
    public double LabelWidth
    {
        get;
        set;
    }

    internal bool DisplayNone;

    /// <summary>
    /// Span field label and control within a grid that has auto (fit to content) and fill columns.
    /// When true, the content in CreateLabel and CreateControl will be wrapped together within a StackPanel to span from empty column to empty column (left and right).
    /// CreateLabel and CreateControl each also undergo FormatControlAndLabel.
    /// </summary>
    internal bool SpanLabelAndControl;

    /// <summary>
    /// Whether the page field is a spacer.
    /// </summary>
    internal virtual bool IsSpacer => false;

    /// <summary>
    /// Creates the edit control
    /// </summary>
    /// <returns></returns>
    public abstract FrameworkElement CreateControl();

    /// <summary>
    /// Creates the label
    /// </summary>
    /// <returns></returns>
    public abstract FrameworkElement CreateLabel();

    /// <summary>
    /// Page fields that host a custom field, e.g. VPageField are created instances for each custom field.
    /// This methods initializes those fields.  Override this method when instantiating page fields.
    /// VPageField is an example.
    /// </summary>
    /// <param name="section"></param>
    internal virtual void InitPageField(TortenexSection section)
    {

    }

    /// <summary>
    /// Gets the viewmodelfield
    /// </summary>
    /// <returns></returns>
    internal abstract VMField GetVMField();

    /// <summary>
    /// Gets the viewmodel fields
    /// </summary>
    /// <returns></returns>
    internal abstract List<VMField> GetVMFields();

    internal abstract DescribeBaseConfig GetDescribe();

    /// <summary>
    /// Gets the data context
    /// </summary>
    /// <returns></returns>
    public virtual VMBase GetDataContext()
    {
        // A section's own data context takes precedence over the page's, so sections can bind to a
        // child object.
        if (Parent.DataContext != null)
        {
            return Parent.DataContext;
        }
        return Parent.ParentPage.DataContext;
    }

    /// <summary>
    /// Cleanup
    /// </summary>
    public virtual void Cleanup()
    {

    }

    /// <summary>
    /// Creates the DCR Info
    /// </summary>
    /// <returns></returns>
    internal virtual DCRInfo CreateDCRInfo()
    {
        return null;
    }

    internal virtual DCRInfo CreatePendingDCRInfo()
    {
        return null;
    }

    internal virtual string? GetHelpText()
    {
        return null;
    }

    /// <summary>
    /// Gets the dependent text, which is returned from Page Layout Medatadata and processed during CreateLabel
    /// as the third Text Block below the label.  
    /// </summary>
    /// <returns>The dependent text</returns>
    internal virtual string? GetDependentText()
    {
        return null;
    }

    /// <summary>
    /// Gets a readonly text box style. The style differs depending on whether the platform is in view or edit mode. 
    /// </summary>
    /// <returns></returns>
    internal virtual Style? GetReadonlyTextBoxStyle()
    {
        // Without a parent section or page, view mode is assumed.
        if (Parent != null && Parent.ParentPage != null && Parent.ParentPage.IsEditMode)
        {
            return Application.Current.Resources["TortenexValueTextBoxStyle"] as Style;
        }
        else
        {
            return Application.Current.Resources["TortenexReadonlyTextBoxViewModeStyle"] as Style;
        }
    }

    /// <summary>
    /// If in edit mode, gets a readonly text box control using the readonly text box style. If in view mode, gets a text block control. Either the textBinding or text is used as the content of the control.
    /// </summary>
    /// <param name="textBinding"></param>
    /// <param name="text"></param>
    /// <returns></returns>
    internal virtual FrameworkElement GetReadonlyTextControl(Binding textBinding = null, string text = null)
    {
        // Edit mode uses a styled read-only text box and view mode uses a body text block; the
        // binding wins over the text when both are given, and with neither the control is left
        // empty.
        if (Parent != null && Parent.ParentPage != null && Parent.ParentPage.IsEditMode)
        {
            //readonly text box may contain text or dynamic content
            TextBox txtBox = new()
            {
                Style = GetReadonlyTextBoxStyle(),
            };

            if (textBinding != null)
            {
                txtBox.SetBinding(TextBox.TextProperty, textBinding);
            }
            else if (text != null)
            {
                txtBox.Text = text;
            }

            return txtBox;
        }
        else
        {
            TextBlock textBlock = new()
            {
                Style = ResourceLookup.GetTypographyStyle(TypographyThemeResourceKey.DSTBody1),
                VerticalAlignment = VerticalAlignment.Top,
            };
            if (textBinding != null)
            {
                textBlock.SetBinding(TextBlock.TextProperty, textBinding);
            }
            else if (text != null)
            {
                textBlock.Text = text;
            }

            return textBlock;
        }
    }
}
