/*
 * Stores a width by height grid in one row-major array: cell (x, y) sits at y * width + x, so (2,
 * 1) with width 4 is index 6.
 */
using System;

[Serializable]
public class tab2DWrapper<T>
{
    public int width;
    public int height;
    public T[] tab;

    public tab2DWrapper(int w, int h)
    {
        width = w;
        height = h;
        tab = new T[w * h];
    }

    public T this[int x, int y]
    {
        get { return tab[y * width + x]; }
        set { tab[y * width + x] = value; }
    }
}
