namespace SeltaVo.View.Controls;

/// <summary>
/// Marks the data-entry field control (ExtField); no caller reaches the field through this interface.
/// </summary>
public interface IExtField
{
}
