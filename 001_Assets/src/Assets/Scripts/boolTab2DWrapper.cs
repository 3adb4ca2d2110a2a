/*
 * A non-generic grid of w by h bool cells, stored as tab2DWrapper stores them.
 */
using System;

[Serializable]
public class boolTab2DWrapper : tab2DWrapper<bool>
{
    public boolTab2DWrapper(int w, int h) : base(w, h) { }
}
