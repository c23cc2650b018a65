/*
 * Serializable generic holder of two same-typed values, with a non-generic base.
 */
using System;

[Serializable]
public class Pair<T> : _Pair
{
    public T Left;
    public T Right;

    public Pair(T _left, T _right)
    {
        Left = _left;
        Right = _right;
    }
    
}

public class _Pair
{
}
