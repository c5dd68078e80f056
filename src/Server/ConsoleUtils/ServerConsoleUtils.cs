/*
 * Console helpers for a running server: they spawn entities from a template name at the shared
 * Cursor position, grant research, throne room tiers and currency to the single player, and
 * inspect entities for debugging. Find turns a null, an id, a component or an entity into an
 * Entity, and Brain, Log and Jobs start from it. A null argument there means the entity nearest
 * the Cursor, as chosen by Id. The Print overloads join sequences into the strings shown as
 * console output. Field reads members by reflection, including non-public ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Seltalia.Shared;
using Random = UnityEngine.Random;

namespace Seltalia.Server.ConsoleUtils
{
	public static partial class S
	{
		public static Pos Cursor; // is set in RD2Console.Update

		// for results from console
		public static dynamic Result;

		public static Entity Get(int id)
		{
			return World.Get(id);
		}

		public static void Load(string file)
		{
			ConsoleServer.Evaluator.Run(File.ReadAllText(file));
		}

		/// <summary>
		/// The template is resolved in stages. An exact name comes first. Failing that, names that
		/// start with the search text (case-insensitive) are preferred over names that only contain
		/// it. Names with a '.' and scene entities are skipped. Example: "gob" matching exactly one
		/// prefix spawns that template, while two prefix matches print both names and return null.
		/// With no match at all, it throws.
		/// </summary>
		public static Entity Spawn(string template, OwnerEn owner=(OwnerEn)17)
		{
			EntityTemplate tmpl = EntityFactory.Instance.GetEntityTemplate(template);
			if (tmpl == null) { 
				var allMatches = new List<EntityTemplate>();
				var containsMatches = new List<EntityTemplate>();
				foreach (EntityTemplate t in EntityFactory.Instance.NamedTemplates) {
					if (t.Name.Contains(".") || t.SceneEntityId != 0)
						continue;

					if (t.Name.ContainsIgnoreCase(template))
						containsMatches.Add(t);
					if (t.Name.ToLower().StartsWith(template.ToLower()))
						allMatches.Add(t);
				}
				// A single prefix match wins even when there are several substring matches.
				if (allMatches.Count == 1)
					tmpl = allMatches[0];
				else if (allMatches.Count > 1) {
					RD2Console.MessageFromServer(allMatches.Select(p => p.Name).Print(), 1);
					return null;
				} else if (containsMatches.Count == 1) {
					tmpl = containsMatches[0];
				} else if (containsMatches.Count > 1) {
					RD2Console.MessageFromServer(containsMatches.Select(p => p.Name).Print(), 1);
					return null;
				}
			}
			if (tmpl == null)
				throw new Exception("Could not find template '" + template + "'");

			var ent = World.BeginCreate(tmpl);

			// The default owner value is a sentinel meaning no owner was passed. Hero-derived
			// templates without HiringInfo go to the first AI player found, and everything else
			// stays single player.
			if (owner == (OwnerEn)17) {
				owner = OwnerEn.SinglePlayer;

				if (ent.Has<HiringInfo>()) {
					// hirable will stay at SP
					owner = OwnerEn.SinglePlayer;
				} else {
					// heroes for AI, not only SP
					EntityTemplate hero = EntityFactory.Instance.GetEntityTemplate("Hero");
					if (hero != null && tmpl.IsA(hero)) {
						var plr = World.CmpList<PlayerStats>().FirstOrDefault(p => p.Entity.Owner.IsAI());
						if(plr != null)
							owner = plr.Entity.Owner;
					} // else traps, dungeon stuff
				}
			}
			ent.Owner = owner;

			// The position is set before EndCreate, so the entity is finished at the cursor.
			if (ent.Location != null)
				ent.Location.Position = Cursor;

			World.EndCreate(ent);

			return ent;
		}

		/// <summary>
		/// Applies only to the single player. A buff research is completed by calling
		/// FinishResearchLevel until it returns false, so every level is taken. Other research is
		/// just flagged.
		/// </summary>
		public static void Megacheat()
		{
			OwnerEn owner = OwnerEn.SinglePlayer;
			foreach (var research in World.CmpList<ResearchItem>(owner))
			{
				if (research.Entity.Has<ResearchItemBuff>()) {
					while (research.Entity.Cmp<ResearchItemBuff>().FinishResearchLevel()) {}
				} else {
					research.IsResearched = true;
				}
			}

			var tr = World.CmpList<ThroneRoom>(owner).FirstOrDefault();
			// The two tier checks run in order, so the second one reads Tier again after the first
			// upgrade.
			if (tr.Tier == 1)
				tr.Upgrade("Tier2");
			if (tr.Tier == 2)
				tr.Upgrade("Tier3");

			var plrStats = PlayerStats.GetInstance(owner);
			// Currency goes to rooms named per faction. A faction not listed here gets none.
			switch (plrStats.CurrentFaction)
			{
				case PlayerFaction.Horde:
					AddCurrency<SpellManager>(owner, "LibraryRoom", 2000);
					AddCurrency<TreasureManager>(owner, "TreasuryRoom", 15000);
					AddCurrency<WorkshopManager>(owner, "WorkshopRoom", 100);
					AddCurrency<BeerManager>(owner, "BreweryRoom", 40);
					break;
				case PlayerFaction.Demon:
					AddCurrency<SpellManager>(owner, "ShadowChamber", 2000);
					AddCurrency<TreasureManager>(owner, "DemonTreasureChamber", 15000);
					AddCurrency<WorkshopManager>(owner, "SpiderLairRoom", 100);
					break;
				case PlayerFaction.Undead:
					AddCurrency<SpellManager>(owner, "ud_ManaTomb", 2000);
					AddCurrency<TreasureManager>(owner, "ud_TreasuryRoom", 15000);
					AddCurrency<WorkshopManager>(owner, "ud_AlchemyRoom", 100);
					break;
			}

			Constants.Instance.WallHealth = 1f;
		}

		public static string Research(string search)
		{
			string found = ListResearch(search);

			// ListResearch joins matches with newlines, so a newline means more than one research
			// matched.
			if (found.Contains("\n"))
				return  "Multiple Researches found:\n" + found;
			
			var research = (ResearchItem)RingMenuManager.GetInstance(OwnerEn.SinglePlayer).GetItem(EntityFactory.Instance.GetEntityTemplate(found));

			if (research.IsResearched)
				return "'" + found + "' already researched.";
			
			if (research.Entity.Has<ResearchItemBuff>()) {
				while (research.Entity.Cmp<ResearchItemBuff>().FinishResearchLevel()) {}
			} else {
				research.IsResearched = true;
			}
			return "'" + found + "' is now researched.";
		}

		/// <summary>
		/// A null or empty search lists every research item. Names are sorted case-insensitively
		/// and joined one per line.
		/// </summary>
		public static string ListResearch(string search=null)
		{
			return RingMenuManager.GetInstance(OwnerEn.SinglePlayer)
				.Items
				.Where(r => r is ResearchItem)
				.Where(r => string.IsNullOrEmpty(search) || r.Entity.Template.Name.ContainsIgnoreCase(search))
				.OrderBy(r => r.Entity.Template.Name.ToLower())
				.Select(r => r.Entity.Template.Name)
				.Print();
		}

		// returns the closest entity's id - idea is that you can move your cursor on the entity and not hit it by chance
		public static int Id()
		{
			var result = World.CmpList<Location>().MinItemAndDistance(l => l.Position.DistanceSq(Cursor));
			// The threshold compares the squared distance, so only a location within about 3.16
			// units counts. Otherwise 0 is returned.
			return result.First != null && result.Second < 10 ? result.First.Entity.Id : 0;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Potential Code Quality Issues", "RECS0017:Possible compare of value type with 'null'")]
		public static string Print<T>(this IEnumerable<T> list, string delim="\n")
		{
			// Null elements print as "<null>" instead of throwing.
			return Print(list, (T a) => a != null ? a.ToString() : "<null>", delim);
		}

		public static string Print<T>(this IEnumerable<T> list, Func<T, string> toString, string delim="\n")
		{
			return string.Join(delim, list.Select(a => toString(a)).ToArray());
		}

		public static dynamic Field(this object self, string name)
		{
			return Field<object>(self, name);
		}
		
		/// <summary>
		/// Walks from the runtime type up through its base types. At each level a field is tried
		/// before a property, public or not. It returns default when self is null or nothing
		/// matches, and the cast throws on a type mismatch.
		/// </summary>
		public static T Field<T>(this object self, string name)
		{
			if (self== null)
				return default(T);

			for (Type t = self.GetType(); t != null; t=t.BaseType) {
				var field = t.GetField(name, BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance);
				if (field != null)
					return (T)field.GetValue(self);
				var prop = t.GetProperty(name, BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance);
				if (prop != null)
					return (T)prop.GetValue(self, null);
			}
			return default(T);
		}

		/// <summary>
		/// Each step converts the value further: null becomes the nearest id, an int is looked up
		/// in World, and a component becomes its entity. Anything that ends up not being an Entity
		/// yields null.
		/// </summary>
		public static Entity Find(object id = null)
		{
			if (id == null)
				id = Id();
			if (id is int)
				id = World.Get((int)id);
			if (id is IComponent)
				id = ((IComponent)id).Entity;
			return id as Entity;
		}

		public static string Brain(object id = null)
		{
			Entity e = Find(id);
			// Reads the brain's non-public "impl" field to list its current activities.
			return e == null ? null : Field<BrainImpl>(e.Brain, "impl")._editor_currentActivities.Print("\n");
		}

		public static string Log(int lines = 0, object id = null)
		{
			Entity e = Find(id);
			if (e == null)
				return null;
			IEnumerable<EvilLog.LogEntry> list =  EvilLog.Entries.Where(en => en.ownerId == e.Id);
			if(lines > 0) {
				var array = list.ToArray();
				list = array.Skip(array.Length-lines);
			}
			return list.Where(en => en.ownerId == e.Id).Select(en => string.Format("{0}: {1}", en.frame, string.Format(en.fmt, en.parameter))).Print("\n");
		}

		public static string Jobs(object id = null)
		{
			Entity e = Find(id);
			StringBuilder sb = new StringBuilder();
			// An entity with a JobManager prints only its own jobs. A worker without one prints
			// its current job data. No entity, or one with neither component, prints every
			// JobManager under its owner.
			if (e == null || e.Has<JobManager>() || !e.Has<WorkerBrain>()) {
				bool isHumans = e == null || !e.Has<JobManager>();
				IEnumerable<JobManager> jms = isHumans ? (IEnumerable<JobManager>)World.CmpList<JobManager>() : Enumerable.Repeat(e.Cmp<JobManager>(), 1);
				foreach (var jm in jms) {
					if (isHumans)
						sb.AppendLine(jm.Entity.Owner.ToString());
					// The job lists are read from the manager's non-public "jobs" field.
					var jobs = jm.Field<List<Job>[]>("jobs");
					for (int i=0; i<jobs.Length; ++i) {
						foreach (var job in jobs[i]) {
							sb.Append( "  " + job);
							if (job.RejectedWorker != null && job.RejectedWorker.Count > 0)
								sb.Append(" rejected by " + job.RejectedWorker.Zip(job.RejectedWorkerTimeouts).Print(p => p.First + " for " + (p.Second - AI.Time), ", "));
						}
					}
				}
			} else {
				var workerBrain = e.Cmp<WorkerBrain>().Data;
				if (workerBrain == null)
					return e + " has no job";
				sb.AppendLine(workerBrain.ToString());
			}
			return sb.ToString();
		}

        /// <summary>
        /// Returns all digging-enabled guys - output in one line separated with comma
        /// </summary>
        /// <typeparam name="T">e.g. TreasureManager</typeparam>
        /// <returns>comma-separated list</returns>
        public static string Diggers<T>() where T : CurrencyManagerBase
        {
            // For each manager of type T, it takes the tiles of its area that can ever be digging.
            // It then reports each of their four neighbours that is cloak-digged, by name and
            // offset from the tile.
            var managers =  from r in World.CmpList<T>()
                            from tile in r.Entity.Cmp<TileArea>().Tiles
                            where !tile.CanNeverBeDigging(tile.GetTileField())
                            from nb in tile.FourNeighbours()
                            where nb.IsCloakDigged()
                            select nb.GetName() + ' ' + (nb - tile);
            
            return managers.Print(s => s, ", ");
        }
	}
}
