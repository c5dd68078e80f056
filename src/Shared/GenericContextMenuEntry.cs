/*
 * Context menu item: label, checked state, and the action run on click.
 */
using Seltalia.Shared;
using System;

namespace Seltalia.Shared{


public struct GenericContextMenuEntry {
	public string Label;
	public bool IsChecked;
	public Action OnClick;
}
}
