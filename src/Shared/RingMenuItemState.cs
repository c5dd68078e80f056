namespace Seltalia.Shared
{
    /// <summary>
    /// Display state of a ring menu item.
    /// </summary>
    public enum RingMenuItemState : byte
    {
        Normal, // grey
        Disabled, // red
        Golden, //turns the item golden
        Hidden //hidde the item
    }

}
