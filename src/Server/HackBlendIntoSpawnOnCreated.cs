using Seltalia.Shared;

namespace Seltalia.Server
{
	/// <summary>
	/// Ja, das ist schon sehr hardcodeed und sollte überarbeitet werden. Ich schäme mich... so sehr...
	/// Aber das spart grade Zeit, da alle Units diesen Hack gemeinsam nutzen können.
	/// </summary>
	public class HackBlendIntoSpawnOnCreated : IMonsterUpgraded, IComponent, IComponentCreationCallback
	{
		private const float ANIM_DURATION = 3f;
        [Persist, Hidden]
		public bool AllowBlendIntoSpawnOnStart = true;

	    public Entity Entity { get; private set; }

	    public void OnEndCreate(bool isNewCreated)
	    {
            // Only freshly created units blend in; loaded or upgraded ones skip it, and the flag
            // is cleared afterwards so it runs at most once.
            if (isNewCreated && AllowBlendIntoSpawnOnStart)
	        {
                RMonsterSage_GameController.HackBlendIntoSpawn(Entity);
				// The skill starts a frame later, presumably so the rest of the entity's
				// components have finished creating.
				AI.Updater.AddNextFrame(StartSpawnSkill);
				Entity.ServerAnimation.SetSpecialAnimation("spawn", true);
				// Clears the special "spawn" animation after ANIM_DURATION seconds.
				AI.Updater.AddTimedEvent(ResetSpawnAnimation, ANIM_DURATION);
	        }

            AllowBlendIntoSpawnOnStart = false;
	    }

	    private void ResetSpawnAnimation()
	    {
		    Entity.ServerAnimation.SetSpecialAnimation(null, true);
	    }

	    private void StartSpawnSkill()
	    {
		    var skill = Entity.Child<Skill>("Spawn");
		    skill?.StartSkillOnMyself();
	    }

	    /// <summary>
	    /// The upgraded entity replaces this one rather than being new, so it must not play the
	    /// spawn blend again.
	    /// </summary>
	    public void UpgradeMonsterTo(Entity e)
	    {
		    var upgraded = e.Cmp<HackBlendIntoSpawnOnCreated>();
		    if (upgraded != null)
			    upgraded.AllowBlendIntoSpawnOnStart = false;
	    }
	}
}
