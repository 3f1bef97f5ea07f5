/*
 * Inspector property attribute that only stores the tooltip string it is given.
 */
using UnityEngine;

public class SingleLineAttribute : PropertyAttribute
{
    public SingleLineAttribute(string tooltip) { Tooltip = tooltip; }
    public string Tooltip { get; private set; }
}
