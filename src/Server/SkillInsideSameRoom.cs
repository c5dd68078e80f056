/*
 * Before the base sensor setup runs, gives the skill a sensor that covers the tile area of the
 * room the master stands in. If the master is in no room, it asserts and falls back to a
 * PhxCircleSensor built with 1.
 */
namespace Seltalia.Server
{
    public class SkillInsideSameRoom : SkillTargetSensor
    {
        public override void OnMasterInitialized()
        {
            Room insideRoom = Room.Get(Skill.Master.Location.Tile);
            this.Assert(insideRoom != null, "Master {1} of skill {0} must be inside a room", Skill.Master, Skill);
            if (insideRoom == null)
            {
                sensor = new PhxCircleSensor(1);
            }
            else
            {
                PhxTileAreaSensor areaSensor = new PhxTileAreaSensor();
                sensor = areaSensor;
                areaSensor.TileArea = insideRoom.Entity.Area;
            }
            base.OnMasterInitialized();
        }
    }
}
