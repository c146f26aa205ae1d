/*
 * Kinds of column header: name, text, link, icon or checkbox.
 */
namespace SeltaVo.ViewModel;

public enum ColumnHeaderType
{
    Name,
    Text,
    Link,
    Icon,
    CheckBox
}
