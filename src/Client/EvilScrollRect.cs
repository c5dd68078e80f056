/*
 * Scrolls a content rect vertically inside this object's rect, using an optional scrollbar as the
 * driver. The mouse wheel and the step methods change the scrollbar value, and the scrollbar's
 * change event calls SetContentPosition to move the content. Without a scrollbar,
 * SetScrollbarValue moves the content directly. Each update shows the scrollbar only while the
 * content is taller than the view.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Seltalia.Client
{
    public class EvilScrollRect : EvilBehaviour, IScrollHandler, IEvilUpdate
    {
        [SerializeField] RectTransform content;
        [SerializeField] Scrollbar scrollbar;
        [SerializeField] RectTransform scrollObject;
        [SerializeField] float scrollStep;
        [SerializeField] bool inverse;

        public RectTransform Content { get { return content; } }

        RectTransform rectTransform;

        public float Height
        {
            get
            {
                if (rectTransform == null)
                    rectTransform = GetComponent<RectTransform>();
                return rectTransform.rect.height;
            }
        }

        void IEvilUpdate.EvilUpdate()
        {
            if (content != null && scrollbar != null)
                scrollbar.gameObject.SetActive(content.rect.height > Height);
        }

        void IScrollHandler.OnScroll(PointerEventData eventData)
        {
            if (scrollbar != null && content != null)
                scrollbar.value += (inverse ? 1 : -1) * eventData.scrollDelta.y * scrollStep / (content.rect.height - Height);
        }

        protected override void OnEvilEnable()
        {
            rectTransform = GetComponent<RectTransform>();

            if (scrollObject != null)
                scrollStep = scrollObject.rect.height;

            if (scrollbar != null)
                scrollbar.onValueChanged.AddListener(SetContentPosition);
        }

        protected override void OnEvilDisable()
        {
            if (scrollbar != null)
                scrollbar.gameObject.SetActive(false);
            base.OnEvilDisable();
        }

        public void SetContentPosition(float amount)
        {
            if (content != null)
            {
                Vector2 pos = content.anchoredPosition;
                // Maps a 0..1 amount onto the overflow. Example: amount 0.5, content 600, view 400
                // gives y 100. Content that fits stays at 0.
                pos.y = (content.rect.height > Height) ? amount * (content.rect.height - Height) : 0.0f;

                if (inverse)
                    pos.y = -pos.y;

                content.anchoredPosition = pos;
            }
        }

        public void SetScrollbarValue(float value)
        {
            if (scrollbar != null)
                scrollbar.value = value;
            else
                SetContentPosition(value);
        }

        public void ScrollStepUp()
        {
            if (scrollbar != null && content != null)
                scrollbar.value += (inverse ? 1 : -1) * scrollStep / (content.rect.height - Height);
        }

        public void ScrollStepDown()
        {
            // Uses the opposite sign to ScrollStepUp.
            if (scrollbar != null && content != null)
                scrollbar.value += (inverse ? -1 : 1) * scrollStep / (content.rect.height - Height);
        }

        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
        {
            get { return _Debug_Updater; }
            set { _Debug_Updater = value; }
        }
    }
}
