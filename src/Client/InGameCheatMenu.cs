/*
 * Builds a debug cheat menu out of the class's own static methods and drives it from keyboard and
 * menu buttons. On start, each static method that is not a special-name method and does not carry
 * CompilerGeneratedAttribute gets a clickable text entry cloned from a prototype. Each frame,
 * while cheats are enabled, the Delete key or the "CheatMenu" button toggles the entries and
 * Cancel closes them. While open, digital up/down move a red highlight with key repeat, and Submit
 * runs the highlighted method. InvokeCheat re-enumerates the methods with the same filters as
 * EvilStart, so the highlight index and the method list stay aligned only if both enumerations
 * keep the same order.
 */
#define DEBUG
#define NOT_GOLDMASTER

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Seltalia.Server;
using Seltalia.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Seltalia.Client
{
    public class InGameCheatMenu : EvilBehaviour, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
    {
        /// <summary>
        /// Whether the menu entries are currently active; EvilUpdate declares a local with the same
        /// name, so the field is reached through this.show there.
        /// </summary>
        private bool show;
        private List<GameObject> cheats = new List<GameObject>();
        /// <summary>
        /// Index into cheats of the red entry, or -1 when none is marked; from -1, MoveMarkCheat(1)
        /// gives max(0, 0) = 0 and MoveMarkCheat(-1) gives max(-2, 0) = 0, so the first move always
        /// lands on the first entry.
        /// </summary>
        private int markedCheat = -1;
        /// <summary>
        /// Cloned once per cheat; it is deactivated in EvilStart so the prototype itself never
        /// shows as an entry.
        /// </summary>
        public GameObject cheatPrototype;
        public Template[] cheatTemplateReferences;
        /// <summary>
        /// Separate repeat state per direction; these are structs, so Update must be called on the
        /// fields themselves for the timers to persist.
        /// </summary>
        private ButtonRepeatCheck buttonDown;
        private ButtonRepeatCheck buttonUp;

        void IEvilUpdate.EvilUpdate()
        {
            // EnableCheats is nullable; when it has no value the menu follows IsDebugVersion,
            // which the ToggleDebugFunctions cheat can flip at runtime.
            if (Config.EnableCheats ?? Config.IsDebugVersion)
            {
                var show = Input.GetKeyDown(KeyCode.Delete) ||
                           TeamUtility.IO.InputManager.GetButtonDown("CheatMenu");
                var cancel = TeamUtility.IO.InputManager.GetButtonDown("Cancel");
                // The open key always toggles, while Cancel only closes, so Cancel presses are
                // ignored while the menu is hidden.
                if (show || (this.show && cancel))
                {
                    this.show = !this.show;

                    // Visibility is applied entry by entry rather than through a parent object.
                    for (var i = 0; i < cheats.Count; i++)
                    {
                        cheats[i].SetActive(this.show);
                    }
                }

                if (this.show)
                {
                    var down = TeamUtility.IO.InputManager.GetButton("MenuDownDigital");
                    var up = TeamUtility.IO.InputManager.GetButton("MenuUpDigital");
                    var ok = TeamUtility.IO.InputManager.GetButtonDown("Submit");

                    // Submit is handled before this frame's movement, so it runs the entry that
                    // was highlighted before up/down are read; with nothing marked (-1)
                    // InvokeCheat never matches and does nothing.
                    if (ok)
                    {
                        InvokeCheat(markedCheat);
                    }

                    // Both repeat checks are updated every frame, even when the other direction
                    // wins, so each timer resets as soon as its button is released.
                    var scrollDown = buttonDown.Update(down);
                    var scrollUp = buttonUp.Update(up);

                    // Holding up and down together moves nothing, because each branch requires the
                    // opposite button to be released.
                    if (scrollDown && !(up))
                    {
                        MoveMarkCheat(1);
                    }
                    else if (scrollUp && !(down))
                    {
                        MoveMarkCheat(-1);
                    }
                }
            }
        }

        static bool showGUI = true;
        public static bool showMouseOver = true;
        static bool showTextGUI = true;
        static bool showHotkeys = true;

        protected override void EvilStart()
        {
            base.EvilStart();

            show = false;
            cheatPrototype.SetActive(false);

            // Without FlattenHierarchy, a static lookup returns only methods declared on this
            // type, so each private static cheat below becomes one entry.
            var items = GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);

            var spacing = 0;
            for (var i = 0; i < items.Length; i++)
            {
                var method = items[i];

                // Skips special-name methods such as property accessors, which are not cheats.
                if (method.IsSpecialName)
                {
                    continue;
                }

                // Methods carrying CompilerGeneratedAttribute, such as the helpers behind lambdas,
                // are skipped so that only the written cheats get entries.
                var attribute = TypeUtils.GetCustomAttribute<CompilerGeneratedAttribute>(method);

                if (attribute != null)
                {
                    continue;
                }

                // The clone takes the method name both as its object name and as its label.
                var item = Instantiate(cheatPrototype);

                item.name = method.Name;

                // Passing false keeps the prototype's local layout under this object instead of
                // preserving its world position.
                item.transform.SetParent(transform, false);

                var text = UpgradeToTMPro.GetOrAdd(item);

                text.s_text(method.Name);

                // Each entry sits 20 units below the previous one: the first at the prototype's
                // position, the second 20 lower, the third 40 lower.
                text.rectTransform.anchoredPosition -= spacing * Vector2.up;
                spacing += 20;

                // method is declared inside the loop, so each closure captures its own MethodInfo;
                // the static method is invoked with a null target and no arguments, and exceptions
                // are not caught here.
                UnityEngine.Events.UnityAction closure = delegate
                {
                    method.Invoke(null, null);
                };

                item.GetOrAddComponent<Button>().onClick.AddListener(closure);

                // show was set to false above, so every entry starts hidden until the menu is
                // opened.
                item.SetActive(show);

                cheats.Add(item);
            }
        }

        /// <summary>
        /// Resolves a static method by name and invokes it; a missing name gives a null methodInfo,
        /// and the resulting exception is logged with the item name instead of being thrown.
        /// </summary>
        private void CheatSelected(String item)
        {
            try
            {
                var methodInfo = GetType().GetMethod(item, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);

                methodInfo.Invoke(null, null);
            }
            catch (Exception e)
            {
                LoggingBase<UnityEngine.Object>.Error(Utils.ModifyMessage(e, "Cheat menu item '" + item + "' could not be called"));
            }
        }

        /// <summary>
        /// Clamps rather than wraps: with 5 entries and entry 4 marked, a delta of +1 gives min(5,
        /// 4) = 4, so the mark stays on the last entry.
        /// </summary>
        private void MoveMarkCheat(int delta)
        {
            var index = Mathf.Min(Mathf.Max(markedCheat + delta, 0), cheats.Count - 1);

            MarkCheat(index);
        }

        /// <summary>
        /// Unmarking first keeps at most one entry red.
        /// </summary>
        private void MarkCheat(int index)
        {
            UnmarkCheat();

            markedCheat = index;

            var cheat = cheats[index];

            cheat.FromGameObject().s_color(UnityEngine.Color.red);
        }

        /// <summary>
        /// Restores the previous entry to white and clears the index, which MarkCheat then
        /// overwrites.
        /// </summary>
        private void UnmarkCheat()
        {
            if (markedCheat == -1)
            {
                return;
            }

            var cheat = cheats[markedCheat];

            cheat.FromGameObject().s_color(UnityEngine.Color.white);

            markedCheat = -1;
        }

        /// <summary>
        /// Maps a list position back to a method by repeating EvilStart's enumeration and filters,
        /// instead of going through the entry's button.
        /// </summary>
        private void InvokeCheat(int index)
        {
            var items = GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);

            var cheatIndex = 0;
            for (var i = 0; i < items.Length; i++)
            {
                var method = items[i];

                if (method.IsSpecialName)
                {
                    continue;
                }

                var attribute = TypeUtils.GetCustomAttribute<CompilerGeneratedAttribute>(method);

                if (attribute != null)
                {
                    continue;
                }

                // cheatIndex counts only the methods that survive the filters, so it lines up with the
                // position in the cheats list.
                if (cheatIndex++ == index)
                {
                    method.Invoke(null, null);

                    break;
                }
            }
        }

        /// <summary>
        /// Turns a held button into discrete steps: it returns true on the press frame and then
        /// again after each interval while the button stays held. IntervalDecrease equals 0.5, so
        /// the waits between steps go 0.5, 0.25, 0.125, 0.0625 and 0.03125 seconds, then stay at
        /// 0.02 after clamping.
        /// </summary>
        struct ButtonRepeatCheck
        {
            const float IntervalMax = 0.5f;
            const float IntervalMin = 0.02f;
            const float IntervalDecrease = IntervalMax;
            float currentInterval;

            /// <summary>
            /// Zero means "not held"; on a press it is set to the real time and is only ever
            /// compared against zero.
            /// </summary>
            public float buttonDownTime;
            public float buttonTriggerIn;

            public bool Update(bool state)
            {
                if (!(state))
                {
                    buttonDownTime = 0;
                    buttonTriggerIn = 0;

                    return false;
                }

                if (buttonDownTime == 0)
                {
                    currentInterval = IntervalMax;
                    buttonDownTime = Time.realtimeSinceStartup;
                    buttonTriggerIn = currentInterval;

                    return true;
                }

                // Counts down with unscaled time, so repeat still works when the game's time scale
                // is changed or zero.
                buttonTriggerIn -= Time.unscaledDeltaTime;

                if (buttonTriggerIn <= 0)
                {
                    // The overshoot past zero is dropped, because the countdown restarts at the
                    // full new interval.
                    currentInterval = MathEx.Clamp(currentInterval * IntervalDecrease, IntervalMin, IntervalMax);

                    buttonTriggerIn = currentInterval;

                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Every cheat from here on is a parameterless private static method, which qualifies it
        /// for a menu entry; its name becomes the label.
        /// </summary>
        private static void FillGold()
        {
            RTreasureManager.FillGoldCheat();
        }
        
        private static void FillMana()
        {
            RSpellManager.FillManaCheat();
        }

        private static void FillWorkshops()
        {
            RWorkshopManager.FillWorkshopsCheat();
        }

        /// <summary>
        /// Grants a fixed 2000 evilness through the evilness manager.
        /// </summary>
        private static void Give2000Evilness()
        {
            REvilnessManager.GiveEvilnessCheat(2000.0f);
        }

        private static void FowUncoverAll()
        {
            // GameObject.Find returns only active objects, so deactivating each match makes the
            // next search find another one, and the loop ends when none are left.
            for (var go = GameObject.Find("Terrain Fow"); go != null; go = GameObject.Find("Terrain Fow"))
            {
                go.SetActive(false);
            }

            foreach (var terrain in EvilTerrain.EvilTerrains)
            {
                // Each terrain uses either the dungeon or the outside fog component; terrains with
                // neither are skipped by the Unity bool check below.
                FogOfWar fow = terrain.GetComponent<FogOfWarDungeon>() ?? (FogOfWar)terrain.GetComponent<FogOfWarOutside>();

                if (fow)
                {
                    fow.UncoverAll();
                }
            }
        }

        private static void MakeAllMyUnitsInvulnerable()
        {
            var selectables = Selectable.All;

            // Only selectables owned by the local client are made invulnerable.
            foreach (var s in selectables.Where(s => s.Owner == OwnerClient.Myself))
            {
                RCombat.CheatMakeInvulnerable(s);
            }
        }

        /// <summary>
        /// Spawns at the camera's look-at point; a faction that is not matched only logs a debug
        /// message and spawns nothing.
        /// </summary>
        private static void SpawnSuperMonster()
        {
            var pos = GodsCamera.instance.LookAtPosition;
            Template template = null;

            switch (PlayerStatsClient.Instance.CurrentFaction)
            {
                case PlayerFaction.Horde:
                    template = Template.Find("OrcSuperhero");

                    break;
                case PlayerFaction.Demon:
                    template = Template.Find("DemonSuperhero");

                    break;
                case PlayerFaction.Undead:
                    template = Template.Find("UndeadSuperhero");

                    break;
                default:
                    LoggingBase<UnityEngine.Object>.Debug("Unsupported faction.");

                    break;
            }

            if (template != null)
            {
                RWorldImpl.SpawnCheat(template, pos);
            }
        }

        private static void SpawnWorkforce()
        {
            var pos = GodsCamera.instance.LookAtPosition;
            Template template = null;

            switch (PlayerStatsClient.Instance.CurrentFaction)
            {
                case PlayerFaction.Horde:
                    template = Template.Find("Bratling");

                    break;
                case PlayerFaction.Demon:
                    template = Template.Find("Servant");

                    break;
                case PlayerFaction.Undead:
                    template = Template.Find("Forsaken");

                    break;
                default:
                    LoggingBase<UnityEngine.Object>.Debug("Unsupported faction.");

                    break;
            }

            if (template != null)
            {
                // Spawns 20 workers, each offset by its own random point from the same arc slice
                // around the look-at point.
                for (var i = 0; i < 20; i++)
                {
                    RWorldImpl.SpawnCheat(template, pos + ArcSlice.FromCircle(0.5f, 4.0f).GetRandomPoint());
                }
            }
        }

        private static void SpawnAllMonster()
        {
            // Spawns near the local player's throne-room dismiss hole; a faction that is not
            // matched leaves the list empty, so the loop spawns nothing.
            var pos = ThroneRoomClient.GetInstance(OwnerClient.Myself).GetDismissHole().transform.position.ToPos();
            var templates = new List<Template>();

            switch (PlayerStatsClient.Instance.CurrentFaction)
            {
                case PlayerFaction.Horde:
                    templates.Add(Template.Find("Bratling"));
                    templates.Add(Template.Find("Goblin"));
                    templates.Add(Template.Find("GoblinAssassin"));
                    templates.Add(Template.Find("GoblinEngineer"));
                    templates.Add(Template.Find("Naga"));
                    templates.Add(Template.Find("NagaMedusa"));
                    templates.Add(Template.Find("NagaQueen"));
                    templates.Add(Template.Find("Orc"));
                    templates.Add(Template.Find("OrcChieftain"));
                    templates.Add(Template.Find("OrcIronhide"));
                    templates.Add(Template.Find("Troll"));
                    templates.Add(Template.Find("TrollJuggernaut"));
                    templates.Add(Template.Find("TrollRockthrower"));

                    break;
                case PlayerFaction.Demon:
                    templates.Add(Template.Find("Servant"));
                    templates.Add(Template.Find("Drd-1-Infested"));
                    templates.Add(Template.Find("Drd-2-ChaosWeaver"));
                    templates.Add(Template.Find("Drd-3-BroodQueen"));
                    templates.Add(Template.Find("Shd-1-Shadowlurker"));
                    templates.Add(Template.Find("Shd-2-Mindflayer"));
                    templates.Add(Template.Find("Shd-3-Abysmal"));
                    templates.Add(Template.Find("Lst-1-Mistress"));
                    templates.Add(Template.Find("Lst-2-Succubus"));
                    templates.Add(Template.Find("Lst-3-DarkEmpress"));
                    templates.Add(Template.Find("Fry-1-Infernal"));
                    templates.Add(Template.Find("Fry-2-Gargoyle"));
                    templates.Add(Template.Find("Fry-3-PitFiend"));

                    break;
                case PlayerFaction.Undead:
                    templates.Add(Template.Find("Forsaken"));
                    templates.Add(Template.Find("Blood-1-Desmodi"));
                    templates.Add(Template.Find("Blood-2-Vampire"));
                    templates.Add(Template.Find("Blood-3-Nosferatu"));
                    templates.Add(Template.Find("Bone-1-Skeleton"));
                    templates.Add(Template.Find("Bone-2-Sniper"));
                    templates.Add(Template.Find("Bone-3-Lich"));
                    templates.Add(Template.Find("Brain-1-Zombie"));
                    templates.Add(Template.Find("Brain-2-Ghoul"));
                    templates.Add(Template.Find("Brain-3-TheThing"));
                    templates.Add(Template.Find("Void-1-Sinister"));
                    templates.Add(Template.Find("Void-2-Banshee"));
                    templates.Add(Template.Find("Void-3-BlackDeath"));

                    break;
                default:
                    LoggingBase<UnityEngine.Object>.Debug("Unsupported faction.");

                    break;
            }

            for (var i = 0; i < templates.Count; i++)
            {
                RWorldImpl.SpawnCheat(templates[i], pos + ArcSlice.FromCircle(0.5f, 4.0f).GetRandomPoint());
            }
        }

        private static void ToggleMouseovers()
        {
            // showMouseOver is public and static so that other code can read it; this cheat only
            // flips it.
            showMouseOver = !showMouseOver;
        }

        private static void ToggleGUI()
        {
            showGUI = !showGUI;

            // Only direct children of the EvilUI object are affected; the cheat menu, hand text
            // and UI constants holders are skipped so the menu stays usable.
            var eui = UnityEngine.Object.FindObjectOfType<EvilUI>().gameObject;

            foreach (var go in eui.GetChildren())
            {
                if (go.GetComponent<InGameCheatMenu>() != null || go.GetComponent<EvilHandText>() || go.GetComponent<EvilUIConstants>())
                {
                    continue;
                }

                // When showGUI is true and showTextGUI is false, error log and subtitle objects
                // stay hidden while the rest reappear.
                go.SetActive(showGUI && ((showTextGUI || go.GetComponent<ErrorLog>() == null && go.GetComponent<SubtitleUI>() == null)));
            }
        }

        private static void ToggleShowHotkeys()
        {
            var ui = EvilUI.Instance;

            // The flag flips only when a UI instance exists, so it cannot drift out of step with
            // the components.
            if (ui != null)
            {
                showHotkeys = !showHotkeys;

                // Passing true includes inactive children, so hidden panels pick up the new state
                // before they are shown; only components named "Hotkey" are touched, for both
                // legacy Text and TextMeshPro.
                var textChildren = ui.GetComponentsInChildren<Text>(true);

                for (var i = 0; i < textChildren.Length; i++)
                {
                    { if (textChildren[i].name == "Hotkey") textChildren[i].enabled = showHotkeys; };
                }

                var text1Children = ui.GetComponentsInChildren<TextMeshProUGUI>(true);

                for (var i = 0; i < text1Children.Length; i++)
                {
                    { if (text1Children[i].name == "Hotkey") text1Children[i].enabled = showHotkeys; };
                }
            }
        }

        private static void Perf_DeactivateAllParticleSystems()
        {
            // FindObjectsOfTypeAll also returns inactive and asset objects, so only systems active
            // in the hierarchy are stopped; Clear removes particles already emitted.
            foreach (var particleSystem in Resources.FindObjectsOfTypeAll<ParticleSystem>())
            {
                if (particleSystem.gameObject.activeInHierarchy)
                {
                    particleSystem.Stop();
                    particleSystem.Clear();
                }
            }
        }

        private static void Perf_OutputCurrentParticleCount()
        {
            var amount = 0;

            foreach (var particleSystem in Resources.FindObjectsOfTypeAll<ParticleSystem>())
            {
                // Sums live particles only for systems that are active in the hierarchy and
                // playing.
                if (particleSystem.gameObject.activeInHierarchy && particleSystem.isPlaying && particleSystem.particleCount > 0)
                {
                    amount += particleSystem.particleCount;
                }
            }

            LoggingBase<UnityEngine.Object>.Info("Currently existing particles: {0}", amount);
        }

        private static void Perf_ToggleLodBaking()
        {
            // Forwards the toggle to every TileVisualization in the scene.
            foreach (var terrain in GameObject.FindObjectsOfType<TileVisualization>())
            {
                terrain.ToggleLodBaking_THIS_WILL_PROBABLY_CRASH_IN_EDITOR();
            }
        }

        private static void Perf_ToggleLodApplying()
        {
            BucketBaker.Instance.ToggleLodApplying();
        }

        private static void Perf_ToggleDetails()
        {
            foreach (var terrain in EvilTerrain.EvilTerrains)
            {
                var ot = terrain as OutsideTerrain;

                if (ot == null)
                {
                    continue;
                }

                // Flips only the Details bit of each outside terrain's detail mode and leaves the
                // other bits alone; terrains of other types are skipped.
                if (ot.Evilification.IsDetailModeSet(Evilification.DetailModeEn.Details))
                {
                    ot.Evilification.DetailMode &= ~Evilification.DetailModeEn.Details;
                }
                else
                {
                    ot.Evilification.DetailMode |= Evilification.DetailModeEn.Details;
                }
            }
        }

        private static void Perf_ToggleOutsideEvilificatable()
        {
            foreach (var terrain in EvilTerrain.EvilTerrains)
            {
                var ot = terrain as OutsideTerrain;

                if (ot == null)
                {
                    continue;
                }

                // Same bit flip as the details toggle, applied to the Objects flag.
                if (ot.Evilification.IsDetailModeSet(Evilification.DetailModeEn.Objects))
                {
                    ot.Evilification.DetailMode &= ~Evilification.DetailModeEn.Objects;
                }
                else
                {
                    ot.Evilification.DetailMode |= Evilification.DetailModeEn.Objects;
                }
            }
        }

        private static void Perf_ToggleOutsideTerrain()
        {
            var gameSceneManager = GodsCamera.instance;

            if (gameSceneManager != null)
            {
                // The terrain renderer is a component on the camera object; nothing happens if
                // either the camera or the component is absent.
                var terrain = gameSceneManager.GetComponent<DeferredTerrain>();

                if (terrain != null)
                {
                    terrain.enabled = !terrain.enabled;
                }
            }
        }

        private static void Perf_ShadowsOff()
        {
            // One-way: shadows are set to None on every active light, and nothing here restores
            // them.
            foreach (var light in UnityEngine.Object.FindObjectsOfType<Light>())
            {
                light.shadows = LightShadows.None;
            }
        }

        private static void Perf_ToggleSceneRendering()
        {
            var cam = GodsCamera.instance;
            var camera = cam.Camera;

            // Flips the main camera component itself, which stops or resumes scene rendering.
            camera.enabled = !camera.enabled;
        }

        private static void Perf_ToggleEffects()
        {
            Globals.EffectPool._DEBUG_DeactivateEffects = !Globals.EffectPool._DEBUG_DeactivateEffects;
        }

        private static void Perf_ToggleTrails()
        {
            PigeonCoopToolkit.Effects.Trails.TrailRenderer_Base._DEBUG_NoTrails = !PigeonCoopToolkit.Effects.Trails.TrailRenderer_Base._DEBUG_NoTrails;
        }

        private static void ToggleDebugFunctions()
        {
            // With EnableCheats unset, this flag also decides whether EvilUpdate reads menu input
            // at all.
            Config.IsDebugVersion = !Config.IsDebugVersion;
        }

        private static void WinMap()
        {
            RGameOverManager.CheatWinGame();
        }

        private static void LoseMap()
        {
            RGameOverManager.CheatLoseGame();
        }

        private static void ReloadConfig()
        {
            // Reloads the client-side config first and then the server's.
            Config.ReloadConfig();

            RNetworkServer.ReloadConfig();
        }

        private static void ResetSteamAchievements()
        {
            GlobalPlatformManager.ResetStats();
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the inherited _Debug_Updater member.
        /// </summary>
        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater { get { return _Debug_Updater; } set { _Debug_Updater = value; } }
    }
}
