/*
 * Plain data holders for menu pages and their rows, with no behaviour of their own.
 */
using System;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

internal class Row
{
    public string Label, Info, Action;
    public string[] Names;
    public int Index, Default;
}

internal class Page
{
    public string Name, Info, Action;
    public Row[] Rows;
}
