using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Server
{
	/// <summary>
	/// A skill is a set of components, that are processed on every stage of the skill. It can be compared to a Motor or Assembly from ancient times.
	/// This allows us to specify different skills with a variety of different stats.
	/// The components are seperated by their stages. Every skills has preparing, casting and effect phase, for which every component can hook itself in and do some calculation like 
	/// reducing mana, cost for the casting or explode.
	 /// </summary>
	[EvilRequireComponent(typeof(Skill))]
	public abstract class SkillComponent : Logging, IComponent, IComponentCreationCallback, IValidatableObject
	{
		/// <summary>
		/// This is the skill the component belongs to. Every hook below reads Master, Data and
		/// Thought through it.
		/// </summary>
		[Persist, Hidden]
		internal Skill Skill;

		public Entity Entity  { get; private set; }

		public void OnEndCreate(bool isNewCreated)
		{
		} // func

		/// <summary>
		/// Called once the skill's master exists, so other components can be looked up from here.
		/// </summary>
		public virtual void OnMasterInitialized()
		{
		} // func

		public virtual void OnSaveGameLoaded()
		{
		} // func

		/// <summary>
		/// Called, when the skill was initialized and we start the preparing-stage on the server.
		/// </summary>
		public virtual void OnStartPreparing()
		{
		} // func

		/// <summary>
		/// Called, after all OnStageStarted is called, so the components can get the results of the other components and use them, correctly. Return a <see cref="Seltalia.Shared.BrainInstruction">instruction</see> to pause the skill in a certain stage.
		/// </summary>
		public virtual BrainInstruction OnPreparing()
		{
			return null;
		} // func

		/// <summary>
		/// Called, when the skill starts its casting-stage on the server.
		/// </summary>
		public virtual void OnStartCasting()
		{
		} // func

		/// <summary>
		/// Called, after all OnStageStarted is called, so the components can get the results of the other components and use them, correctly. Return a <see cref="Seltalia.Shared.BrainInstruction">BrainInstruction</see> to pause the skill in a certain stage.
		/// </summary>
		public virtual BrainInstruction OnCasting()
		{
			return null;
		} // func

		/// <summary>
		/// Called, when the skill starts its effect-stage on the server.
		/// </summary>
		public virtual void OnStartEffect()
		{
		} // func

		/// <summary>
		/// Called, after all OnStageStarted is called, so the components can get the results of the other components and use them, correctly. Return a <see cref="Seltalia.Shared.BrainInstruction">BrainInstruction</see> to pause the skill in a certain stage.
		/// </summary>
		public virtual BrainInstruction OnEffect()
		{
			return null;
		} // func

		/// <summary>
		/// Called, when the skill stops executing, either because it was fully executed or it was interrupted.
		/// </summary>
		public virtual void OnEnd()
		{
		} // func

		/// <summary>
		/// A hook-in point for when a skill affects an entity
		/// </summary>
		public virtual void OnEntityAffected(Entity e)
		{
		} // func

		/// <summary>
		/// A hook-in point for when a skill no longer affects an entity
		/// </summary>
		public virtual void OnEntityUnaffected(Entity e)
		{
		} // func

		/// <summary>
		/// Called, when the skill is hitting the target (this might happen multiple times in the effect stage for projectiles)
		/// </summary>
		public virtual void OnHit()
		{
		} // func

		/// <summary>
		/// Messages go through the owning skill's log, so Skill must already be set.
		/// </summary>
		public void Log(string msg, params object[] param)
		{
			Skill.Log(msg, param);
		} // func

		public override string ToString()
		{
			// Every part guards against null, so ToString works on a component not yet attached.
			// The result reads like "Entity.SkillCostMana of Master".
			string entString = Entity == null ? "null" : Entity.ToString();
			string seperator = ".";
			string compString = GetType().Name;
			string masterString = Skill != null && Skill.Master != null ? " of "+Skill.Master : string.Empty;

			return entString + seperator + compString + masterString;
		} // func
	} // class
} // ns
