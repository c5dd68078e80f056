/*
 * Fires its script whenever any of the configured sectors changes owner. The sector is passed as a
 * variable named TriggeringSector, and the new owner is not passed on.
 */
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Sectors")]
    public class SectorOwnerChanged : ScriptTrigger
    {
        [Persist, Constant, NoAllowNull]
        SectorVariable[] sectors;

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);
            foreach (SectorVariable targetSector in sectors)
            {
                // Each variable is resolved to a sector through RegionSectors here and again in
                // DeInit. Unsubscribing therefore reaches the same sector only if the variable
                // still resolves to it.
                Sector s = RegionSectors.GetSector(targetSector.GetValue(Parent.VariableContainer));
                s.OwnerChanged += OnOwnerChanged;
            }
        }

        public override void DeInit()
        {
            foreach (SectorVariable targetSector in sectors)
            {
                Sector s = RegionSectors.GetSector(targetSector.GetValue(Parent.VariableContainer));
                s.OwnerChanged -= OnOwnerChanged;
            }
            base.DeInit();
        }

        private void OnOwnerChanged(Sector sector, OwnerEn newOwner)
        {
            SectorVariable scriptedVariable = new SectorVariable("TriggeringSector", sector.id);
            DoTrigger(scriptedVariable);
        }
    }
}
