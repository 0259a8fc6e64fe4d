/*
 * List that numbers each instance from a shared static counter; its Add, Remove and Clear hide the
 * base methods and just forward to them.
 */
#nullable disable

using System.Collections.Generic;

namespace Owlboy;

public class DebugList<T> : List<T>
{
    private static int idCounter;
    private int id;

    public DebugList()
    {
        id = idCounter++;
    }

    public new void Add(T item)
    {
        base.Add(item);
    }


    public new void Remove(T item)
    {
        base.Remove(item);
    }

    public new void Clear()
    {
        base.Clear();
    }
}
