/*
 * Draws the in-match multiplayer scoreboard: a row per human player ordered by victory points, and
 * a strip of flag icons colored by each flag pole's owner. Init clones the hidden row and flag
 * prototypes, subscribes to each player's alive and victory-point events and each pole's owner
 * event, and keeps the clones in two dictionaries keyed by the tracked objects. UpdateRanks
 * reorders and renumbers the rows on every such player change, and SetFlagOwner recolors one flag.
 * OnEvilDisable unsubscribes and destroys the clones, so the next enable rebuilds them from
 * scratch.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using Seltalia;
using Seltalia.Shared;
using static Seltalia.Shared.Loca;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
    public class MultiplayerStats : EvilBehaviour
    {
        [SerializeField]
        private UnityEngine.Object multiplayerMode;
        [SerializeField]
        private MultiplayerStatsFlag flagPrototype;
        [SerializeField]
        private MultiplayerStatsSlot slotPrototype;

        /// <summary>
        /// Keys are the objects whose events are subscribed; OnEvilDisable walks them to
        /// unsubscribe.
        /// </summary>
        private Dictionary<PlayerStatsClient, MultiplayerStatsSlot> slots = new Dictionary<PlayerStatsClient, MultiplayerStatsSlot>();
        private Dictionary<FlagPoleClient, MultiplayerStatsFlag> flags = new Dictionary<FlagPoleClient, MultiplayerStatsFlag>();
        /// <summary>
        /// Sector of the single flag pole with server component 49656; stays null when no pole, or
        /// more than one, has it.
        /// </summary>
        private Sector hill;

        private UpgradeToTMPro _multiplayerMode { get { return new UpgradeToTMPro(multiplayerMode); } }

        /// <summary>
        /// Set in EvilStart; until then Init returns at once, so an enable before start builds
        /// nothing and EvilStart performs the first build.
        /// </summary>
        private bool initialized;

        protected override void EvilStart()
        {
            base.EvilStart();
            initialized = true;
            Init();
        }

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            Init();
        }

        private void Init()
        {
            if(!initialized)
            {
                return;
            }

            if(!UtilsClient.CurrentSceneInfo.IsMultiplayer())
            {
                gameObject.SetActive(false);
            }

            // Prototypes stay hidden; only their clones are shown.
            flagPrototype.SetActive(false);
            slotPrototype.SetActive(false);

            _multiplayerMode.s_text(LocaManager.Get(UtilsClient.CurrentGameMode.ToLoca()));

            var players = FindObjectsOfType<PlayerStatsClient>();

            int count = 0;
            for(int i = 0; i < players.Length; i++)
            {
                // Non-human owners get no row and are never ranked.
                if(!players[i].Owner.IsHuman())
                {
                    continue;
                }

                var slot = GameObject.Instantiate(slotPrototype);
                slot.transform.SetParent(transform, false);
                var rt = slotPrototype.GetComponent<RectTransform>();
                // Rows stack downward by prototype height: with the prototype at y -10 and height
                // 30, the third row (count 2) sits at y -70.
                slot.GetComponent<RectTransform>().anchoredPosition = rt.anchoredPosition - count * rt.sizeDelta.y * Vector2.up;
                slot.SetPlayer(players[i]);
                slot._rank.s_text((count + 1) + ".");

                players[i].OnAliveChanged += UpdateRanks;
                players[i].OnVictoryPointsChanged += UpdateRanks;

                slot.gameObject.SetActive(true);
                slots.Add(players[i], slot);

                count++;
            }

            // Orders the rows once right after they are built; null is passed because UpdateRanks
            // does not read its argument.
            UpdateRanks(null);

            bool detectHill = true;

            var flagPoles = FindObjectsOfType<FlagPoleClient>().ToList();
            // Flags are laid out in the order of their poles' world x position, lowest first.
            flagPoles.Sort((l, r) => l.transform.position.x.CompareTo(r.transform.position.x));
            var rt2 = flagPrototype.GetComponent<RectTransform>();
            for(int i = 0; i < flagPoles.Count; i++)
            {
                var flag = GameObject.Instantiate(flagPrototype);
                flag.transform.SetParent(transform, false);
                // Each flag sits one prototype width right of the previous one: with width 40,
                // index 2 lands 80 to the right of the prototype.
                flag.GetComponent<RectTransform>().anchoredPosition = rt2.anchoredPosition + i * rt2.sizeDelta.x * Vector2.right;
                SetFlagColor(flag, flagPoles[i].Owner);
                flagPoles[i].OwnerChanged += SetFlagOwner;
                flag.gameObject.SetActive(true);
                flags.Add(flagPoles[i], flag);

                if(detectHill)
                {
                    // The first pole with this component records its sector; a second one clears
                    // hill and stops detection.
                    if(flagPoles[i].HasServerComponent(49656))
                    {
                        if(hill != null)
                        {
                            hill = null;
                            detectHill = false;
                        }
                        else
                        {
                            hill = flagPoles[i].Sector;
                        }
                    }
                }
            }
        }

        protected override void OnEvilDisable()
        {
            if(initialized)
            {
                // Players destroyed since Init compare equal to null in Unity and are skipped.
                foreach(var key in slots.Keys)
                {
                    if(key != null)
                    {
                        key.OnAliveChanged -= UpdateRanks;
                        key.OnVictoryPointsChanged -= UpdateRanks;
                    }
                }
                foreach(var value in slots.Values)
                {
                    if(value != null)
                    {
                        Destroy(value.gameObject);
                    }
                }

                // Emptied so the next Init can add the same keys again without Dictionary.Add
                // throwing on a duplicate key.
                slots.Clear();

                foreach(var key in flags.Keys)
                {
                    if(key != null)
                    {
                        key.OwnerChanged -= SetFlagOwner;
                    }
                }
                foreach(var value in flags.Values)
                {
                    if(value != null)
                    {
                        Destroy(value.gameObject);
                    }
                }

                flags.Clear();
            }
            base.OnEvilDisable();
        }

        /// <summary>
        /// Sorts by victory points, highest first, then moves each row to its rank position, writes
        /// 1., 2. and so on, and shows noMore for players no longer alive.
        /// </summary>
        private void UpdateRanks(PlayerStatsClient player)
        {
            var rt = slotPrototype.GetComponent<RectTransform>();

            var ordered = slots.Keys.ToList();
            ordered.Sort((l, r) => r.VictoryPoints.CompareTo(l.VictoryPoints));
            for(int i = 0; i < ordered.Count; i++)
            {
                slots[ordered[i]].GetComponent<RectTransform>().anchoredPosition = rt.anchoredPosition - i * rt.sizeDelta.y * Vector2.up;
                slots[ordered[i]]._rank.s_text((i + 1) + ".");
                slots[ordered[i]].noMore.SetActive(!ordered[i].Alive);
            }
        }

        private void SetFlagOwner(FlagPoleClient flagPole, OwnerEn owner)
        {
            MultiplayerStatsFlag flag;
            if(flags.TryGetValue(flagPole, out flag))
            {
                SetFlagColor(flag, owner);
            }
        }

        private void SetFlagColor(MultiplayerStatsFlag flag, OwnerEn owner)
        {
            // Flags of non-human owners, or of a human owner with no PlayerStatsClient found, are
            // drawn white.
            var player = ManagerBehaviour<PlayerStatsClient>.GetInstance(owner, false);

            flag.SetColor(owner.IsHuman() && player != null ? player.PlayerColor : Color.white);
        }
    }
}
