/*
 * Binds one UI button to an ActionItem and keeps the button's images, texts and click handling in
 * step with the item's state flags. Init finds a sprite provider among the parents, sets the
 * static sprites, subscribes UpdateState to the item's OnStateChanged and applies the current
 * states at once. UpdateState resets and re-arms three flags that EvilUpdate reads each frame to
 * animate progress and cooldown fills until they reach 1, when item.Update is called. The pointer
 * handlers pass clicks and hovering on to the item's callbacks. DeInit unsubscribes, clears the
 * flags and deactivates the object, so Init must be called again before reuse.
 */
using System;
using Seltalia.Shared;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
    public static class ActionItemExtensions
    {
        /// <summary>
        /// True only when every bit of value is also set in self; with self = Active|Enabled,
        /// Has(Active) is true and Has(Active|Cooldown) is false. A zero value always yields true.
        /// </summary>
        public static bool Has(this ActionItemState self, ActionItemState value)
        {
            return (self & value) == value;
        }

        /// <summary>
        /// Exact equality, so any extra flag in self makes this false, unlike Has.
        /// </summary>
        public static bool Is(this ActionItemState self, ActionItemState value)
        {
            return self == value;
        }
    }

    public class ActionButton : EvilBehaviour, IPointerClickHandler, IPointerExitHandler, IPointerEnterHandler, IEvilUpdate
    {
        [SerializeField] private Image Overlay;
        /// <summary>
        /// Hotkey and Count are plain Object references; their text and colour are only reached
        /// through the _Hotkey and _Count wrappers below.
        /// </summary>
        [SerializeField] private UnityEngine.Object Hotkey;
        [SerializeField] private UnityEngine.Object Count;
        [SerializeField] private Image Active;
        [SerializeField] private Image EnabledImage;
        [SerializeField] private Image DisabledImage;
        [SerializeField] private Image Background;
        [SerializeField] private Image Progress;
        [SerializeField] private Image Backplate;
        [SerializeField] private Image Frame;
        [SerializeField] private Image SquaredFrame;
        [SerializeField] private Image Submenu;

        [SerializeField] private Button button;

        /// <summary>
        /// Button-level event, raised on left clicks even when no item is bound.
        /// </summary>
        public UnityEvent OnLeftClick;

        private static readonly Color enabledColor = new Color(1f, 1f, 1f, 1f);
        private static readonly Color disabledColor = new Color(0.4f, 0.4f, 0.4f, 1f);

        private ActionItem item;

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            // Clicks are dropped only while an item is bound and its latest UpdateState did not
            // see Enabled; with no item the button-level event still fires.
            if(!allowClick && item != null)
                return;

            if(OnLeftClick != null && eventData.button == PointerEventData.InputButton.Left)
                OnLeftClick.Invoke();

            if(item != null)
            {
                // Left and right clicks go to the item; any other button only reaches OnLeftClick
                // above, and only if it is the left one, so it does nothing.
                if(eventData.button == PointerEventData.InputButton.Left)
                {
                    if(item.OnLeftClick != null)
                        item.OnLeftClick.Invoke();
                }
                else if(eventData.button == PointerEventData.InputButton.Right)
                {
                    if(item.OnRightClick != null)
                        item.OnRightClick.Invoke();
                }
            }
        }

        /// <summary>
        /// All three flags are cleared at the start of each UpdateState and in DeInit; the two
        /// update flags are also cleared by UpdateProgress and UpdateCooldown once their value
        /// reaches 1.
        /// </summary>
        private bool updateProgress = false;
        private bool updateCooldown = false;
        private bool allowClick = false;

        void IEvilUpdate.EvilUpdate()
        {
            if(item == null)
                return;

            if(updateProgress)
                UpdateProgress();

            if(updateCooldown)
                UpdateCooldown();

            if(Count != null)
            {
                // The displayed text is compared first so it is only rewritten when the item's
                // count changes.
                if (item.Count != _Count.text)
                    _Count.s_text(item.Count);
            }
        }

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            if(item != null)
                if(item.OnMouseEnter != null)
                    item.OnMouseEnter.Invoke();
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            if(item != null)
                if(item.OnMouseExit != null)
                    item.OnMouseExit.Invoke();
        }

        /// <summary>
        /// Each read builds a new wrapper around the serialized object; nothing is cached.
        /// </summary>
        private UpgradeToTMPro _Hotkey
        {
            get { return new UpgradeToTMPro(Hotkey); }
        }

        private UpgradeToTMPro _Count
        {
            get { return new UpgradeToTMPro(Count); }
        }

        public ActionItem Item
        {
            get { return item; }
        }

        /// <summary>
        /// The item must not be null, as its fields are read without a check. The provider is
        /// looked up first because LoadBackground and LoadOverlay return null without it.
        /// </summary>
        public void Init(ActionItem item)
        {
            spriteProvider = GetComponentInParent<IActionButtonSpriteProvider>();
            this.item = item;

            if(EnabledImage != null)
                EnabledImage.sprite = item.Icon;
            if(DisabledImage != null)
                DisabledImage.sprite = item.Icon;
            if(Hotkey != null)
                _Hotkey.s_text(LocaManager.FormatKeyCodeShort(item.Hotkey));

            if(Background != null)
            {
                // Without a provider or a sprite the background is hidden and cleared; passive
                // skills keep it hidden even when a sprite exists.
                var n = LoadBackground(item.Category);
                if(n != null)
                {
                    Background.gameObject.SetActive(item.Category != ActionButtonCategory.PassiveSkill);
                    Background.sprite = n;
                }
                else
                {
                    Background.gameObject.SetActive(false);
                    Background.sprite = null;
                }

            }

            if(Overlay != null)
            {
                var n = LoadOverlay(item.Overlay);
                if(n != null)
                {
                    Overlay.gameObject.SetActive(true);
                    Overlay.sprite = n;
                }
                else
                    Overlay.gameObject.SetActive(false);
            }

            if(Frame != null)
                Frame.gameObject.SetActive(item.Category != ActionButtonCategory.PassiveSkill);
            if(Backplate != null)
                Backplate.gameObject.SetActive(item.Category != ActionButtonCategory.PassiveSkill);
            if(Submenu != null)
                Submenu.gameObject.SetActive(item.IsSubMenuItem());
            if(SquaredFrame != null)
            {
                SquaredFrame.gameObject.SetActive(item.IsSquaredIcon);

                if(item.IsSquaredIcon)
                {
                    // Squared icons are shrunk to 90% of the frame, so a 100x100 frame gives 90x90
                    // icons.
                    var size = SquaredFrame.rectTransform.sizeDelta * 0.9f;
                    if(EnabledImage != null)
                        EnabledImage.rectTransform.sizeDelta = size;
                    if(DisabledImage != null)
                        DisabledImage.rectTransform.sizeDelta = size;
                }
            }

            item.OnStateChanged += UpdateState;
            // UpdateState reads item.States itself, so the same value is passed as old and new
            // state just to apply the current flags.
            UpdateState(item, item.States, item.States);
        }

        /// <summary>
        /// Also works with no item bound; then only the flags are cleared and the object is
        /// deactivated.
        /// </summary>
        public void DeInit()
        {
            if(item != null)
            {
                item.OnStateChanged -= UpdateState;

                if(item.OnMouseExit != null)
                    item.OnMouseExit.Invoke();

                this.item = null;
            }

            updateProgress = false;
            updateCooldown = false;
            allowClick = false;

            // Unity's overloaded equality makes a destroyed component compare equal to null, so
            // gameObject is not touched after destruction.
            if(this != null)
            {
                if(gameObject != null)
                    gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// researched is passed through to the provider; UpdateState asks for the Default category
        /// with true while an item is finished or in progress.
        /// </summary>
        private Sprite LoadBackground(ActionButtonCategory category, bool researched = false)
        {
            if(spriteProvider != null)
            {
                return spriteProvider.GetBackground(category, researched);
            }
            return null;
        }

        private Sprite LoadOverlay(ActionButtonOverlay overlay)
        {
            if(spriteProvider != null)
            {
                return spriteProvider.GetOverlay(overlay);
            }
            return null;
        }

        /// <summary>
        /// Only the backplate, background and submenu are rotated; icons, frames and overlay keep
        /// their orientation.
        /// </summary>
        public void Rotate(Quaternion rotation)
        {
            if(Backplate != null)
                Backplate.transform.localRotation = rotation;
            if(Background != null)
                Background.transform.localRotation = rotation;
            if(Submenu != null)
                Submenu.transform.localRotation = rotation;
        }

        /// <summary>
        /// The steps run in a fixed order and later ones override visibility set earlier. For
        /// example, Cooldown without Enabled: the disabled branch hides the icon and background,
        /// then the cooldown step shows them again and starts polling.
        /// </summary>
        public void UpdateState(ActionItem item, ActionItemState oldState, ActionItemState newState)
        {
            // Cleared first so polling and clicking are re-armed only by the states present now.
            updateProgress = false;
            updateCooldown = false;
            allowClick = false;

            if(Active != null)
            {
                if(item.States.Has(ActionItemState.Active))
                    Active.gameObject.SetActive(true);
                else
                    Active.gameObject.SetActive(false);
            }

            if(Count != null)
                _Count.s_text(item.Count);

            if(Progress != null)
            {
                // Finished shows a full progress fill over the researched default background; this
                // branch does not start polling.
                if(item.States.Has(ActionItemState.Finished))
                {
                    EnabledImage.gameObject.SetActive(true);
                    if(Background != null)
                    {
                        Background.gameObject.SetActive(item.Category != ActionButtonCategory.PassiveSkill);
                        Background.sprite = LoadBackground(ActionButtonCategory.Default, true);
                    }
                    Progress.gameObject.SetActive(true);
                    Progress.fillAmount = 1f;
                }
                else
                {
                    // In progress: polling is armed and one update runs at once so the fill is
                    // correct before the next frame.
                    if(item.States.Has(ActionItemState.Progress))
                    {
                        if(Background != null)
                        {
                            Background.gameObject.SetActive(item.Category != ActionButtonCategory.PassiveSkill);
                            Background.sprite = LoadBackground(ActionButtonCategory.Default, true);
                        }
                        Progress.gameObject.SetActive(true);
                        updateProgress = true;
                        UpdateProgress();
                    }
                    else
                    {
                        // Neither finished nor in progress: the progress image is hidden and the
                        // category's own background returns.
                        Progress.gameObject.SetActive(false);
                        if(Background != null)
                        {
                            Background.sprite = LoadBackground(item.Category);
                        }
                    }
                }
            }

            if(item.States.Has(ActionItemState.Enabled))
            {
                if(EnabledImage != null)
                {
                    EnabledImage.gameObject.SetActive(true);
                    if(Background != null)
                    {
                        Background.gameObject.SetActive(item.Category != ActionButtonCategory.PassiveSkill);
                    }
                }
                if(Hotkey != null)
                    _Hotkey.s_color(enabledColor);
                if(Count != null)
                    _Count.s_color(enabledColor);
                if(Backplate != null)
                    Backplate.color = enabledColor;
                // Clicks are allowed for every enabled item, but the Button component is
                // interactable only for non-passive categories.
                allowClick = true;
                if(button != null)
                    button.interactable = item.Category != ActionButtonCategory.PassiveSkill;
            }
            else
            {
                if(EnabledImage != null)
                {
                    // While disabled, icon and background stay visible only if the item is
                    // finished or in progress.
                    var hideBase = item.States.Has(ActionItemState.Finished) || item.States.Has(ActionItemState.Progress);
                    EnabledImage.gameObject.SetActive(hideBase);
                    if (Background != null)
                    {
                        Background.gameObject.SetActive(hideBase);
                    }
                }
                if(Hotkey != null)
                    _Hotkey.s_color(disabledColor);
                if(Count != null)
                    _Count.s_color(disabledColor);
                if(Backplate != null)
                    Backplate.color = disabledColor;
                if(button != null)
                    button.interactable = false;
            }

            if(EnabledImage != null)
            {
                if(item.States.Has(ActionItemState.Cooldown))
                {
                    EnabledImage.gameObject.SetActive(true);
                    if (Background != null)
                    {
                        Background.gameObject.SetActive(item.Category != ActionButtonCategory.PassiveSkill);
                    }
                    updateCooldown = true;
                    UpdateCooldown();
                }
                else
                {
                    // Without a cooldown the fills are reset to full, undoing any partial fill
                    // left by an earlier cooldown.
                    EnabledImage.fillAmount = 1f;
                    if (Background != null)
                    {
                        Background.fillAmount = 1f;
                    }
                }
            }

            if(item.States.Has(ActionItemState.Hidden))
            {
                // Hiding also fires the exit callback, matching what DeInit does.
                gameObject.SetActive(false);
                if(item.OnMouseExit != null)
                    item.OnMouseExit.Invoke();
            }
            else
            {
                gameObject.SetActive(true);
                // A shown button raycasts the mouse position through its own Collider, up to 100
                // units, so a pointer already over it gets the enter callback. Without a Collider
                // or camera nothing is fired.
                if (item.OnMouseEnter != null && EvilUI.Camera != null)
                {
                    Collider cd = gameObject.GetComponent<Collider>();
                    RaycastHit hit;
                    if (cd != null)
                    {
                        if (cd.Raycast(EvilUI.Camera.ScreenPointToRay(Input.mousePosition), out hit, 100f))
                        {
                            item.OnMouseEnter.Invoke();
                        }
                    }
                }
            }

        }

        /// <summary>
        /// GetProgress below 1 sets the progress, icon and background fills, so 0.25 shows a
        /// quarter fill. At 1 or more polling stops and item.Update is called instead of setting a
        /// fill.
        /// </summary>
        private void UpdateProgress()
        {
            var progress = item.GetProgress();
            if(progress >= 1f)
            {
                updateProgress = false;
                item.Update();
            }
            else
            {
                Progress.fillAmount = progress;
                EnabledImage.fillAmount = progress;
                if(Background != null)
                {
                    Background.fillAmount = progress;
                }
            }
        }

        /// <summary>
        /// Like UpdateProgress but uses GetCooldownProgress with the item's provider and leaves the
        /// Progress image untouched.
        /// </summary>
        private void UpdateCooldown()
        {
            var progress = item.GetCooldownProgress(item.provider);
            if(progress >= 1f)
            {
                updateCooldown = false;
                item.Update();
            }
            else
            {
                EnabledImage.fillAmount = progress;
                if(Background != null)
                {
                    Background.fillAmount = progress;
                }
            }
        }

        /// <summary>
        /// Set by Init from the parents; while null, no background or overlay sprite is loaded.
        /// </summary>
        private IActionButtonSpriteProvider spriteProvider;

        /// <summary>
        /// Passes the interface's debug updater property through to the inherited _Debug_Updater.
        /// </summary>
        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
        {
            get { return _Debug_Updater; }
            set { _Debug_Updater = value; }
        }
    }
}
