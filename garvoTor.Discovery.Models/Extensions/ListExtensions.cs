using System;
using System.Collections.Generic;
using System.Linq;

namespace garvoTor.Discovery.Extensions;

public static class ListExtensions
{
    /// <summary>
    /// A new list holding a clone of each item.
    /// </summary>
    public static List<T> ToDeepClonedList<T>(this List<T> list) =>
        list.Select(item => (T)((ICloneable)item!).Clone()).ToList();
}
