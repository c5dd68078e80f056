/*
 * A mission select button for siege maps that opens the Horde and Demon factions only once their
 * prerequisite missions are completed. When enabled, it checks each requirement button and treats
 * a missing one as met, then picks an icon to match which factions are open. Selecting the mission
 * tells the preview whether both factions are available and preselects the first open faction,
 * Horde before Demon. With Demon selected, the title and description come from the demon-specific
 * localized fields instead of the base ones.
 */
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client {

    public class SiegeMissionSelectButton : MissionSelectButton {

        [SerializeField]
        UnityEngine.UI.Image icon;

        [SerializeField]
        Sprite hordeIcon;

        [SerializeField]
        Sprite demonIcon;

        [SerializeField]
        Sprite defaultIcon;
        
        [SerializeField]
        MissionSelectButton hordeRequirement;

        [SerializeField]
        MissionSelectButton demonRequirement;
                
        bool hordeAvailable;
        bool demonAvailable;

        override public LocaSerializable MapTitle(PlayerFaction selectedFaction)
        {
            if(selectedFaction == PlayerFaction.Demon)
                return demonMissionTitle;

            return base.MapTitle(selectedFaction);
        }
        override public LocaSerializable MapDescription(PlayerFaction selectedFaction)
        {
            if(selectedFaction == PlayerFaction.Demon)
                return demonMissionDescription;

            return base.MapDescription(selectedFaction);
        }



        override protected void OnEvilEnable()
        {
            base.OnEvilEnable();

            hordeAvailable = hordeRequirement == null || hordeRequirement.IsMissionCompleted();
            demonAvailable = demonRequirement == null || demonRequirement.IsMissionCompleted();

            // Both open shows the default icon and one open shows that faction's icon; if neither
            // is open, the sprite is left unchanged.
            if(hordeAvailable && demonAvailable) icon.sprite = defaultIcon;
            else if(hordeAvailable) icon.sprite = hordeIcon;
            else if(demonAvailable) icon.sprite = demonIcon;
        }

        [SerializeField]
        LocaSerializable demonMissionTitle;

        [SerializeField]
        LocaSerializable demonMissionDescription;


        public override void SelectMission()
        {
            MissionPreview.SelectMission(this, hordeAvailable && demonAvailable);
            // Horde is checked first, so when both are open the preview starts on Horde.
            if(hordeAvailable) MissionPreview.SelectFaction(PlayerFaction.Horde);
            else if(demonAvailable) MissionPreview.SelectFaction(PlayerFaction.Demon);
        }
    }
}
