/*
 * Drives targeting for a group of skills filled in by other code: while active it shows a cursor,
 * a place marker for position skills and an outline on valid targets, and it casts on click. The
 * first valid entry in skills, re-picked on clicks, moves and casts, decides the targeting kind,
 * and the mode turns itself off when none is valid. Casting goes through DoExecute, which either
 * sends attack orders for the casters or runs every skill through RSkill. For single-target skills
 * the server is asked whether the hovered object qualifies, and AnswerCouldPerform applies the
 * reply.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Seltalia.Client;
using Seltalia.Shared;
using UnityEngine;
using UnityEngine.Networking;

namespace Seltalia.Client
{
    public class SkillCastMode : InputMode
    {
        /// <summary>
        /// Filled by other code before activation and emptied on deactivation; entries may be null
        /// and are skipped where casters are read.
        /// </summary>
        [NonSerialized]
        public List<SkillClient> skills= new List<SkillClient>();
        /// <summary>
        /// First valid skill in skills, recomputed by SetExampleSkill; its targeting kind stands in
        /// for the whole group.
        /// </summary>
        SkillClient exampleSkill;
        /// <summary>
        /// When true, DoExecute sends attack orders for the skills' parent objects instead of
        /// running the skills.
        /// </summary>
        [NonSerialized]
        public bool isAttack;

        [NonSerialized]
        private CursorEn cursor;
        public CursorEn Cursor
        {
            get { return cursor; }
            // A new cursor is applied at once only while active; otherwise OnModeActiveChanged
            // applies it on activation.
            set
            {
                cursor = value;
                if (isActive)
                    EvilCursor.SetCursor(cursor);
            }
        }

        [SerializeField]
        GameObject placeMarkerPrefab;
        [NonSerialized]
        GameObject placeMarker;
        /// <summary>
        /// Object whose could-perform query awaits a server reply; AnswerCouldPerform ignores
        /// replies for any other object.
        /// </summary>
        [NonSerialized]
        GameObject askedServerCurrentHighlight;
        [NonSerialized]
        GameObject currentHighlight;
        GameObject CurrentHighlight
        {
            get { return currentHighlight; }
            set
            {
                // Assigning the same object again changes nothing; otherwise the old object is
                // unhighlighted before the new one is outlined.
                if (currentHighlight == value)
                    return;

                if (currentHighlight != null)
                    currentHighlight.GetOrAddComponent<OutlineHighlight>().Highlighted = false;

                currentHighlight = value;
                if (currentHighlight != null)
                    currentHighlight.GetOrAddComponent<OutlineHighlight>().Highlighted = true;
            }
        }

        public override bool WantsHandleCursor()
        {
            return true;
        }

        /// <summary>
        /// Re-picks the skill first, so a group whose skills all became invalid ends the mode
        /// instead of casting.
        /// </summary>
        public override InputResult MouseButtonDown(MouseEventArgs e)
        {
            SetExampleSkill();
            if (exampleSkill == null)
            {
                isActive = false;
                return InputResult.Nothing;
            }

            if (e.Right)
            {
                isActive = false;
                SoundManager.PlaySound(null, "ui_end_mode", false);
                return InputResult.Completed;
            }

            if (e.Left)
            {
                // Hold-to-recast skills start the Recasting coroutine, which keeps casting while
                // the left button stays down; other skills cast once, and Shift keeps the mode for
                // another cast.
                if (exampleSkill.IsRecastByHoldingMouse)
                {
                    recasting = true;
                    StartCoroutine("Recasting");
                }
                else
                {
                    ExecuteSkill();
                    if (!ShiftPressed())
                        isActive = false;
                }
                    

                return InputResult.Completed;
            }
            return base.MouseButton(e);
        }

        public override InputResult KeyDown(KeyCode key)
        {
            if (key == KeyCode.Escape)
            {
                isActive = false;
                SoundManager.PlaySound(null, "ui_end_mode", false);
                return InputResult.Completed;
            }
            return base.KeyDown(key);
        }

        void SetExampleSkill()
        {
            // Takes the first entry whose IsValid holds, and leaves null for an empty list or when
            // none is valid.
            exampleSkill = null;
            if (skills.Count == 0)
                return;

            for (int i = 0; i < skills.Count; i++)
            {
                if (skills[i].IsValid())
                {
                    exampleSkill = skills[i];
                    return;
                }
            }
        }

        /// <summary>
        /// Execute the Skill on the targeted Berserk or Floor.
        /// (If its a position target skill)
        ///  - Floor has priority. If there is a berserk below or behind a tile it will be excluded by this decission.
        /// </summary>
        /// <returns>had to handle and abort since target wasnt valid</returns>
        private InputResult ExecuteSkill()
        {
            if (exampleSkill == null)
                return InputResult.Nothing;

            // position targeted skill
            if (exampleSkill.IsPositionTarget)
            {
                var pos = Picking.instance.positionWalkHeightUnderMouse;
                // A zero vector from Picking is treated as no ground under the pointer, so nothing
                // is cast.
                if (pos == Vector3.zero)
                    return InputResult.Nothing;

                DoExecute(new SkillClient.SkillData(pos.ToPos()));
                return InputResult.Completed;
            }
            else
            {
                var target = Picking.instance.SelectableUnderMousePrecise;
                if (target == null)
                {
                    // With no object under the pointer, attacks fall back to the ground point
                    // while other target skills do nothing.
                    if (isAttack)
                    {
                        // execute attack on ground
                        var pos = Picking.instance.positionWalkHeightUnderMouse;
                        if (pos == Vector3.zero)
                            return InputResult.Nothing;

                        DoExecute(new SkillClient.SkillData(pos.ToPos()));
                        return InputResult.Completed;
                    }
                    return InputResult.Nothing;
                }
                else
                {
                    DoExecute(new SkillClient.SkillData(target));
                }
            }

            return InputResult.Completed;
        }

        /// <summary>
        /// Execute the skill on a specific target
        /// </summary>
        public void ExecuteDirectly(GameObject target)
        {
            // Ignored while inactive, and for position skills, which need a ground point rather
            // than an object.
            if (!isActive)
                return;

            SetExampleSkill();
            // Like the other callers, this returns when no valid skill is left.
            if (exampleSkill == null || !exampleSkill.IsValid())
                return;
            if (exampleSkill.IsPositionTarget)
                return;

            DoExecute(new SkillClient.SkillData(target));
            if (!ShiftPressed())
                isActive = false;
        }

        void DoExecute(SkillClient.SkillData data)
        {
            if (isAttack)
            {
                // Each skill's parent transform is taken as its caster; skills without a parent
                // are skipped.
                List<GameObject> units = ListPool<GameObject>.Get();
                for (int i = 0; i < skills.Count; i++)
                {
                    if (skills[i] == null)
                        continue;
                    Transform caster = skills[i].transform.parent;
                    if (caster == null)
                        continue;
                    units.Add(caster.gameObject);
                }
                // No order is sent when no caster remains; a target object gives AttackObject,
                // otherwise AttackLocation at the data's place, with the Shift state passed along.
                if (units.Count > 0)
                    UnitClient.TrySendOrder(units, data.Target != null ? OrderType.AttackObject : OrderType.AttackLocation, data.Place, data.Target, ShiftPressed());
            }
            else
            {
                
                // All skills run together with the same data and Shift state.
                RSkill.ExecuteAll(skills.ToArray(), data, ShiftPressed());
            }
        }

        public override InputResult MouseButtonUp(MouseEventArgs e)
        {
            // Ending a held recast closes the mode unless Shift is held; recasting itself is reset
            // only in OnModeActiveChanged.
            if (recasting && !ShiftPressed())
                isActive = false;

            return base.MouseButtonUp(e);
        }

        [RPCTarget(SpecialRPC.ReportCouldPerform, true)]
        static void AnswerCouldPerform(GameObject obj, bool couldPerform)
        {
            // The reply is applied only while the mode is active and still waiting on that same
            // non-null object, so late replies for an earlier hover are dropped; a yes outlines
            // the object, a no clears the outline.
            var me = EvilInputManager.instance.Get<SkillCastMode>();
            if (me != null && me.isActive && me.askedServerCurrentHighlight == obj && me.askedServerCurrentHighlight != null)
                me.CurrentHighlight = !couldPerform ? null : obj;
        }

        public override InputResult MouseMove(MouseEventArgs e)
        {
            return UpdatePos();
        }

        /// <summary>
        /// If we are scrolling and the camera stands still the mouse cursor doesnt get called.
        /// We need to update manually to show skill related UI like range indicators
        /// </summary>
        public override void UpdateMode()
        {
            base.UpdateMode();
            // UpdatePos runs only when the picked point differs from the one it stored on its last
            // call.
            if (isActive && Picking.instance.positionWalkHeightUnderMouse!=lastPositionUnderMouse)
                UpdatePos();

        }

        Vector3 lastPositionUnderMouse;
        InputResult UpdatePos()
        {
            // Stored first so the change check in UpdateMode sees this call even when the mode
            // ends below.
            lastPositionUnderMouse = Picking.instance.positionWalkHeightUnderMouse;

            if (placeMarker)
                placeMarker.transform.position = Picking.instance.positionWalkHeightUnderMouse;

            SetExampleSkill();
            if (exampleSkill == null)
            {
                isActive = false;
                return InputResult.Completed;
            }

            if (!exampleSkill.IsPositionTarget)
            {
                //Highlight target
                var target = Picking.instance.SelectableUnderMousePrecise;
                if (target == null)
                {
                    CurrentHighlight = null;
                    askedServerCurrentHighlight = null; 
                }
                else
                {
                    // Set as soon as one skill's CanBeCast result IsNull for the hovered target;
                    // only then is the server asked.
                    bool allFollowingBlocked = false;
                    for (int i = 0; i < skills.Count; i++)
                    {
                        if (skills[i] == null)
                            continue;
                        Transform caster = skills[i].transform.parent;
                        // Skills whose parent is missing or lacks an EntityReference are checked
                        // as if cast by the player's object.
                        if (caster == null || caster.GetComponent<EntityReference>() == null)
                            caster = PlayerStatsClient.Instance.transform;

                        if (skills[i].CanBeCast(caster.gameObject, new SkillClient.SkillData(target)).IsNull)
                        {
                            allFollowingBlocked = true;
                            break;
                        }
                    }

                    // When no skill passes, the outline and pending query are dropped.
                    if (!allFollowingBlocked)
                    {
                        CurrentHighlight = null;
                        askedServerCurrentHighlight = null; 
                    }
                    else
                    {
                        // The query goes out once per newly hovered object, and the outline stays
                        // off until AnswerCouldPerform replies for it.
                        if (askedServerCurrentHighlight != target)
                        {
                            CurrentHighlight = null;
                            askedServerCurrentHighlight = target;
                            RSkill.QueryCouldPerform(skills.ToArray(), target);
                        }
                    }
                }
            }


            // only hand over if the next mode doesnt react to MouseMove 
            // so it wont trigger drag and drop events
            return recasting ? InputResult.Completed : InputResult.Handled; 
        }

        bool recasting;

        public override void OnModeActiveChanged(bool modeActive)
        {
            base.OnModeActiveChanged(modeActive);
            // Every activation change stops recasting and drops the outline and pending query, so
            // none of them carries over between uses.
            recasting = false;
            StopCoroutine("Recasting");
            CurrentHighlight = null;
            askedServerCurrentHighlight = null;
            
            if (modeActive)
            {
                EvilCursor.SetCursor(cursor);
                SetExampleSkill();
                // Only position skills get a place marker, scaled by VisualRadius on all axes: a
                // radius of 3 gives scale (3, 3, 3).
                if (exampleSkill != null && exampleSkill.IsPositionTarget)
                {
                    placeMarker = Instantiate(placeMarkerPrefab);
                    var radius = exampleSkill.VisualRadius;
                    placeMarker.transform.localScale = new Vector3(radius, radius, radius);
                    placeMarker.transform.position = Picking.instance.positionWalkHeightUnderMouse;
                }
            }
            else
            {
                // In dungeon-mine view the hand is shown again; in any other view the cursor is
                // reset.
                if (GodsCamera.instance.cameraStatus == GodsCamera.CameraStatus.DungeonMine)
                    EvilHand.MyHand.SetVisible(true);
                else
                    EvilCursor.ResetCursor();
                if (placeMarker)
                {
                    Destroy(placeMarker);
                    placeMarker = null;
                }
                // Entries are nulled and the list cleared, so a later activation needs skills
                // filled in again.
                if (skills.Count > 0)
                {
                    for (int i = 0; i < skills.Count; i++)
                    {
                        skills[i]=null;
                    }
                }
                skills.Clear();
            }
        }

		/// <summary>
		/// Hides the hand and applies the skill cursor, reporting Completed.
		/// </summary>
		public override InputResult UpdateActionVisualization()
		{
			EvilHand.MyHand.SetVisible(false);
			EvilCursor.SetCursor(cursor);
			return InputResult.Completed;
		}

        IEnumerator Recasting()
        {
            while (true)
            {
                // Waits one frame per pass and stops once the left button is up or the list has
                // been emptied.
                yield return null;
                if (!Input.GetMouseButton(0))
                    yield break;

                if (skills.Count == 0)
                    yield break;

                // Waits out the shortest remaining cooldown among non-null skills: cooldowns of
                // 1.2 and 0.4 give a 0.4 s wait, and float.MaxValue means no non-null skill and no
                // wait.
                float cd=float.MaxValue;
                for (int i = 0; i < skills.Count; i++)
                {
                    if (skills[i] != null)
                        cd = Math.Min(cd,skills[i].CooldownRemaining);
                }
                if (cd > 0 && cd != float.MaxValue)
                    yield return new WaitForSeconds(cd);

                // Checked again after the wait because deactivation may have emptied the list
                // meanwhile.
                if (skills.Count == 0)
                    yield break;

                // Once any skill is idle, ExecuteSkill casts the whole group once, then a 0.1 s
                // pause follows before the next pass.
                for (int i = 0; i < skills.Count; i++)
                {
                    if (skills[i] != null && !skills[i].IsRunning)
                    {
                        ExecuteSkill();
                        yield return new WaitForSeconds(0.1f);
                        break;
                    }
                }
            }
        }
    }
}
