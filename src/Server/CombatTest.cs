/*
 * Runs automated fights between two spawned teams and records each outcome. Each newly created
 * instance chains itself to the previous instance by entity id, so tests run one after another,
 * and the first one starts on the next frame. Start spawns the winner list for one AI player and
 * the loser list for another, Update polls until one side is entirely dead, and Finish records a
 * Result in a static list shared by all instances, fires OnFinished and destroys what was spawned.
 * Only the instance that no later test has hooked onto builds the CSV report and copies it to the
 * clipboard.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using System;
using Seltalia.Shared;
namespace Seltalia.Server
{
    public class CombatTest : Logging, IComponent, IComponentCreationCallback, IComponentUpdate
    {
        #region Public

        /// <summary>
        /// Templates expected to win, spawned for AIPlayer5; looser is spawned for AIPlayer6.
        /// </summary>
        [EvilRequireComponent(typeof(Combat)), Persist]
        EntityTemplate[] winner;
        [EvilRequireComponent(typeof(Combat)), Persist]
        EntityTemplate[] looser;
        /// <summary>
        /// Optional buffs per unit, matched to the templates by index.
        /// </summary>
        [EvilRequireComponent(typeof(Buff))][AllowNew(AssetFolder = "Assets/Templates/Test/CombatTest", AssetNameHint = "Buff_CombatTest_"), Persist][AllowInplace(typeof(Buff))]
        EntityTemplate[] winnerBuffs;
        [EvilRequireComponent(typeof(Buff))]
        [AllowInplace(typeof(Buff), HideLabel=true)]
        [AllowNew(AssetFolder="Assets/Templates/Test/CombatTest", AssetNameHint="Buff_CombatTest_")][Persist]
        EntityTemplate[] looserBuffs;

        public Entity Entity { get; private set; }

        [Hidden]
        [Persist]
        public bool Finished = false;
        [Hidden]
        [Persist]
        public bool Success = false;
        [Hidden]
        [Persist]
        public bool Running = false;

        /// <summary>
        /// Spawned units per side and the buffs created for them; Finish destroys all of them.
        /// </summary>
        [Persist][Hidden]
        List<Entity> winnerEntities = new List<Entity>();
        [Persist]
        [Hidden]
        List<Entity> looserEntities = new List<Entity>();
        [Hidden]
        [Persist]
        List<Entity> createdBuffs = new List<Entity>();

        /// <summary>
        /// Returns a new registrar on each access, tied to the name "OnFinished" that Finish
        /// raises.
        /// </summary>
        public EventRegistrar OnFinished
        {
            get { return new EventRegistrar(this, "OnFinished"); }
        }

        #endregion

        #region IComponent

        /// <summary>
        /// Starts true and is cleared when a later test chains onto this one; it is not serialized.
        /// </summary>
        [NonSerialized]
        public bool IAmTheLastOne = true;

        public void OnEndCreate(bool isNewCreated)
        {
            // Runs only on fresh creation. Choosing the minimum of the negated ids picks the
            // highest id below this one; for example, with tests 3, 7 and 9 and this one at 10,
            // test 9 is picked.
            if(isNewCreated)
            {
                //get the previous one and hook into finish
                //since it is difficult to guarantee that this is the last entity created
                CombatTest lastCombatTestCmp = World.CmpList<CombatTest>().
                    Where(c => c.Entity.Id < this.Entity.Id).
                    MinItem(c=> -c.Entity.Id);
                // With no earlier test, this one starts the chain.
                if (lastCombatTestCmp == null)
                {
                    StartNextFrame();
                }
                else
                {
                    lastCombatTestCmp.OnFinished.Register0(StartNextFrame);
                    lastCombatTestCmp.IAmTheLastOne = false;
                }
            }
        }
        #endregion

        private void StartNextFrame()
        {
            // Deferred to the next frame, so a test chained through OnFinished starts after the
            // previous Finish has completed.
            AI.Updater.AddNextFrame(Start);
        }

        float startTime;

        private void Start(float timeLeft, Updater.TimedEvent timedEvent)
        {
            // Each call adds its team's max health to the matching total, which later serves as
            // the base for the HP percentage.
            Spawn(OwnerEn.AIPlayer5, winner, winnerBuffs, winnerEntities, ref totalHPAtStartOfFightWinner);
            Spawn(OwnerEn.AIPlayer6, looser, looserBuffs, looserEntities, ref totalHPAtStartOfFightLooser);

            Running = true;
            startTime = AI.Time;
        }

        float totalHPAtStartOfFightWinner;
        float totalHPAtStartOfFightLooser;
        private void Spawn(OwnerEn owner, EntityTemplate[] list, EntityTemplate[] buffs, List<Entity> entityList, ref float totalHP)
        {
            Waypoint spawnZero = World.CmpList<Waypoint>(owner).First();
            PosHead zeroPos = spawnZero.Entity.Location.location;
            for (int i = 0; i < list.Length; i++)
            {
                EntityTemplate template = list[i];
                // Settings are applied between BeginCreate and EndCreate, and the unit's buff is
                // fully created before the unit's own EndCreate.
                Entity entity = World.BeginCreate(template);
                entity.Owner = owner;
                

                // Raises aggro and fog-uncover radius to 200 for each spawned unit.
                if (entity.Combat != null)
                    entity.Combat.AggroRadius = 200;
                if (entity.Has<FogOfWarUncover>())
                    entity.Cmp<FogOfWarUncover>().Radius = 200;
                // Active skills are blocked by incrementing a prevention counter.
                if (!CombatTestGlobalSettings.AllowActiveSkills && entity.Has<SkillMaster>())
                    entity.Cmp<SkillMaster>().PreventActiveSkills.Increment();

                PosHead spawnPoint = zeroPos;
                // Each unit is placed at a random offset of up to 3 on each axis around the
                // owner's first waypoint.
                spawnPoint.Position += new Pos(RandomUtil.NextFloat(-3, 3), RandomUtil.NextFloat(-3, 3));
                entity.Location.location = spawnPoint;
                entityList.Add(entity);
                // Only units with Combat add to the starting health total.
                if (entity.Combat != null) totalHP += entity.Combat.MaxHealth;


                //Only spawn for each template a buff or none if buffs are null
                if (buffs != null && i < buffs.Length && buffs[i] != null)
                {
                    // buffs[i] belongs to list[i]; a missing or null entry means that unit gets no
                    // buff. The buff is cast by the unit and targets the unit itself.
                    Entity buffEntity = World.BeginCreate(buffs[i]);
                    Buff buffCmp = buffEntity.Cmp<Buff>();
                    buffCmp.Caster = entity;
                    buffCmp.AddTarget(entity);
                    createdBuffs.Add(buffEntity);
                    World.EndCreate(buffEntity);
                }

                World.EndCreate(entity);
            }
        }

        public void Update()
        {
            if (!Running)
                return;

            // The loser side is checked first, so if both sides die in the same frame, the test
            // counts as a success.
            if (AllDead(looserEntities))
            {
                Success = true;
                Finish();
            }
            else if (AllDead(winnerEntities))
            {
                //something gone wrong
                Success = false;
                this.Warn("Unsuccessfull:");
                Finish();
            }
        }

        private void Finish()
        {
            Running = false;
            Finished = true;
            // Raised before the result is stored; the next test starts on a later frame.
            OnFinished.Raise();


            // The name is the template name with the "-Id" suffix removed; for example, "Fight-12"
            // on entity 12 becomes "Fight".
            Result actual = new Result
            {
                Name = Entity.Template.Name.StripEnd("-" + Entity.Id),
                Seconds = AI.Time - startTime,
                Success = Success,
                Survivor = new List<Pair<string, float>>()
            };
            //sum up hp of survivors and build result
            foreach (Entity entity in Success ? winnerEntities : looserEntities)
            {
                // Every unit of the winning side, or of the loser side on failure, is listed with
                // its current health, including dead units.
                actual.Survivor.Add(Pair.Create(entity.Template.Name, entity.Combat.Health));
                actual.HP += entity.Combat.Health;
            }
            float totalHp = !Success ? totalHPAtStartOfFightLooser : totalHPAtStartOfFightWinner;
            // Remaining health as a percentage of that side's starting max health; for example,
            // 150 of 600 gives 25.
            actual.HP = actual.HP*100/totalHp;
            results.Add(actual);
            // Entities that are no longer valid are skipped.
            foreach (Entity e in winnerEntities.Concat(looserEntities).Concat(createdBuffs))
            {
                if (e.IsValid())
                    World.Destroy(e);
            }
            if (CombatTestGlobalSettings.ShowResultStatsAfterEachFight)
                Info(BuildLine(actual));
            //Create the result of this test only on the last instance
            if (IAmTheLastOne)
            {
                // The report includes every result gathered in the static list so far.
                string result = BuildResult();
                Info("Results are copied into clipboard:\n" + result);
                RDungeonInitializer._EditorCopyToClipboard(result);
            }

        }

        /// <summary>
        /// Shared by all instances and never cleared here.
        /// </summary>
        static List<Result> results = new List<Result>();
        private string BuildResult()
        {
            List<Result> actual = results;
            // The largest survivor count sets how many Name/HP column pairs the header gets;
            // Finish always adds a result first, so the list is not empty.
            int maxSurvivors = actual.Max(r=>r.Survivor.Count);
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Time," + DateTime.Now);
            sb.AppendLine("Skills," + (!CombatTestGlobalSettings.AllowActiveSkills ? "disabled" : "enabled"));
            // When crits are not converted, the line reads "enabled", meaning crits stay on.
            sb.AppendLine("Crits," + (!CombatTestGlobalSettings.ConvertCritIntoDps ? "enabled" : "Convert into DPS"));
            sb.AppendLine();
            sb.Append("Fight,State,Time,HP%");
            for (int i = 0; i < maxSurvivors; i++)
            {
                sb.Append(",Name " + (i+1) + ",HP " + (i+1));
            }
            sb.AppendLine();
            foreach (Result r in results)
            {
                sb.AppendLine(BuildLine(r));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds one CSV row: name, Success or Fail, seconds with one decimal, rounded HP
        /// percentage, then a name and rounded health for each survivor.
        /// </summary>
        static string BuildLine(Result r)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(r.Name);
            sb.Append(',').Append(r.Success ? "Success" : "Fail");
            sb.Append(',').Append(r.Seconds.ToString("0.0"));
            sb.Append(',').Append(MathEx.Round(r.HP));
            foreach (Pair<string, float> pair in r.Survivor)
            {
                sb.Append(',').Append(pair.First);
                sb.Append(',').Append(MathEx.Round(pair.Second));
            }
            return sb.ToString();
        }

        bool AllDead(List<Entity> list)
        {
            // An empty list counts as all dead.
            return list.All(e=> !Combat.IsAlive(e));
        }

        struct Result
        {
            public string Name;
            public float Seconds;
            public bool Success;
            public List<Pair<string, float>> Survivor;
            public float HP;
        }
    }
}
