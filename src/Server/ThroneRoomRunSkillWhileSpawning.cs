/*
 * Runs a child skill only while the owner's ThroneRoomSpawner is spawning. On first creation it
 * subscribes to the spawner's start and finish events. On start it runs the child skill that
 * spawnSkill creates, and on finish it stops that skill.
 */
using UnityEngine;
using Seltalia.Shared;
using SeltaliaAsync;
using Seltalia.Internal;
using Seltalia.Internal.Server;

namespace Seltalia.Server {
public class ThroneRoomRunSkillWhileSpawning : IComponent, IComponentCreationCallback, IValidatableObject { //!value

[OwnChild, EvilRequireComponent(typeof(Skill)), Persist]
EntityTemplate spawnSkill;

/////////////////////////////////////////////////////////////////////////////////////

public Entity Entity { get; private set; }

public void OnEndCreate(bool isNewCreated) {
	// Only new entities subscribe here; when an existing entity is loaded, this method registers
	// nothing.
	if(isNewCreated) {
		var throneRoomSpawner = this.Entity.GetManager<ThroneRoomSpawner>();
		if(throneRoomSpawner != null) {
			throneRoomSpawner.OnStartSpawning.Register(OnStartSpawning);
			throneRoomSpawner.OnFinishedSpawning.Register(OnFinishedSpawning);
		}
	}
}

void OnFinishedSpawning() {
	var c = Entity.Child<Skill>(spawnSkill);
	if(c == null)
		return;
	c.StopSkill();
}

void OnStartSpawning() {
	var c = Entity.Child<Skill>(spawnSkill);
	if(c == null)
		return;
	c.StartSkill(Skill.SkillData.FromMyself(), false, false);
}
}
}
