/*
 * Xamarin.Forms ScrollView subclass exposing an assignable ForceScrollBars callback.
 */
namespace RenneDex.Controls;
using System;
using Xamarin.Forms;

public class ScrollViewWithScrollBars : ScrollView
{
    public ScrollViewWithScrollBars()
    {
    }
    /// <summary>
    /// Null until assigned, so check before invoking.
    /// </summary>
    public Action ForceScrollBars;
}
