/*
 * Lists every value of an enum type and flips a direction.
 */
using System;
using System.Collections.Generic;

namespace Tortenex.CrmDesktop.Common.Features;

public static class EnumExt
{
    public static IEnumerable<T> GetAllItems<T>() where T : struct
    {
        foreach (var item in Enum.GetValues(typeof(T)))
        {
            yield return (T)item;
        }
    }

    public static Direction Invert(this Direction direction)
    {
        // Anything other than Up, including Down, maps to Up.
        return direction == Direction.Up ? Direction.Down : Direction.Up;
    }
}
