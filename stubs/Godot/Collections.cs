// Stand-in for the Godot engine's collections: Array holds variants, Array<T> typed values.
using System.Collections;

namespace Godot.Collections;

public sealed class Array : IEnumerable<Variant>
{
    private readonly List<Variant> m_Items = [];

    public int Count => m_Items.Count;

    public Variant this[int index]
    {
        get => m_Items[index];
        set => m_Items[index] = value;
    }

    public Error Resize(int newSize)
    {
        while (m_Items.Count < newSize)
            m_Items.Add(default);
        m_Items.RemoveRange(newSize, m_Items.Count - newSize);
        return Error.Ok;
    }

    public IEnumerator<Variant> GetEnumerator() => m_Items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public sealed class Array<T> : IEnumerable<T>
{
    private readonly List<T> m_Items = [];

    public int Count => m_Items.Count;

    public T this[int index]
    {
        get => m_Items[index];
        set => m_Items[index] = value;
    }

    public void Add(T item) => m_Items.Add(item);

    public IEnumerator<T> GetEnumerator() => m_Items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
