/*
 * Holds one saved selection: a slot, its entity ids and a sub-selection.
 */
namespace Seltalia.Shared
{
    public class RTSSelectionEntry
    {
        public int Slot; // NiceKeys slot
        public int[] Entities;
        public string SubSelection;
    }
}
