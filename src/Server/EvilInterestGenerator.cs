/*
 * Lets an entity take part in evil-interest bidding. EvilHandPickup.RaiseEvilInterest raises
 * DecideEvilInterestFor on every instance, passing the dropped entity and the shared decider, so
 * listeners can Register bids.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class EvilInterestGenerator : IComponent
	{
		public delegate void PutdownDecideEvilInterestForFn(Entity entity, EvilHandPickup.DecideEvilInterest decider);
		public Entity Entity { get; private set; }

		/// <summary>
		/// Static registrar with a null sender, marked obsolete. It is still raised for savegame
		/// compatibility.
		/// </summary>
		[System.Obsolete("Do not use. (savegame compability only due wrong global/local)")]
		public static EventRegistrar<PutdownDecideEvilInterestForFn, Entity, EvilHandPickup.DecideEvilInterest> OnDecideEvilInterestFor	{ get { return new EventRegistrar<PutdownDecideEvilInterestForFn, Entity, EvilHandPickup.DecideEvilInterest>(null, "OnDecideEvilInterestFor"); } }
		public      EventRegistrar<PutdownDecideEvilInterestForFn, Entity, EvilHandPickup.DecideEvilInterest> DecideEvilInterestFor  {	get { return new EventRegistrar<PutdownDecideEvilInterestForFn, Entity, EvilHandPickup.DecideEvilInterest>(this, "DecideEvilInterestFor"); } }
	}
}
