/*
 * Shows one notification icon in the stacked log. Init fades its images in from transparent and
 * places it one slot above the current top of the stack, and each update then slides it down at
 * the log's fall speed until it reaches TargetHeight. Clicks run the left or right callback and,
 * unless Permanent, ask the notification manager to delete it by Id. When the log handles a
 * deletion it calls Delete to fade out and destroy the item, and MoveDown to lower the items above
 * it.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Seltalia.Shared;

namespace Seltalia.Client
{
	public class NotificationItem : EvilBehaviour, IPointerClickHandler, IEvilUpdate
	{
		public Image Icon;
		public Action OnLeftClick;
		public Action OnRightClick;
		[HideInInspector]
		public bool Permanent;
		[HideInInspector]
		public int Id;

		[SerializeField]
		Image background;

		[SerializeField]
		Image highlight;

		#region IEvilUpdate implementation

		EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
		{
			get { return _Debug_Updater; }
			set { _Debug_Updater = value; }
		}

		#endregion

		void IEvilUpdate.EvilUpdate()
		{
			// Movement only goes downward, and Mathf.Max stops the item exactly at the target.
			// Example: y 130, target 100, speed 200 and deltaTime 0.2 give 90, which is clamped to
			// 100.
			if (transform.localPosition.y > TargetHeight)
			{
				var pos = transform.localPosition;
				pos.y -= log.fallDownSpeed * Time.deltaTime;
				pos.y = Mathf.Max(pos.y, TargetHeight);
				transform.localPosition = pos;
			}
		}

		/// <summary>
		/// The log also reads this height from the RectTransform to size each stack slot.
		/// </summary>
		public float Height
		{
			get
			{
				return GetComponent<RectTransform>().sizeDelta.y;
			}
		}

		private NotificationLog log;

		/// <summary>
		/// Resting y: Init copies it from the log's running total, and MoveDown lowers it.
		/// </summary>
		public float TargetHeight;

		/// <summary>
		/// The log calls this before adding the item to its list and before raising its own
		/// targetHeight. Example: in an empty log with height 50 and spacing 10, the item starts at
		/// y 60 with target 0 and falls to 0.
		/// </summary>
		public void Init(NotificationLog log)
		{
			this.log = log;
			// Alpha must be forced to 0 first so that CrossFadeAlpha animates from transparent up
			// to opaque.
			Icon.GetComponent<CanvasRenderer>().SetAlpha(0.0f);
			Icon.CrossFadeAlpha(1.0f, log.fadeInTime, false);

			if (background != null)
			{
				background.GetComponent<CanvasRenderer>().SetAlpha(0.0f);
				background.CrossFadeAlpha(1.0f, log.fadeInTime, false);
			}

			if (highlight != null)
			{
				highlight.GetComponent<CanvasRenderer>().SetAlpha(0.0f);
				highlight.CrossFadeAlpha(1.0f, log.fadeInTime, false);
			}

			Vector3 notificationTransform = transform.localPosition;
			notificationTransform.y = log.currentStartHeight + Height + log.spaceBetweenNotifications;
			transform.localPosition = notificationTransform;
			TargetHeight = log.targetHeight;
		}

		#region IPointerClickHandler implementation

		/// <summary>
		/// Left and right clicks both delete non-permanent items after running their callback.
		/// Other buttons do nothing.
		/// </summary>
		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
			{
				if (OnLeftClick != null)
				{
					OnLeftClick();
				}
				if (!Permanent)
				{
					NotificationManagerClient.DeleteNotification(Id);
				}
			}
			else if (eventData.button == PointerEventData.InputButton.Right)
			{
				if (OnRightClick != null)
				{
					OnRightClick();
				}
				if (!Permanent)
				{
					NotificationManagerClient.DeleteNotification(Id);
				}
			}
		}

		#endregion

		/// <summary>
		/// The log's list is not touched here; the caller removes the item.
		/// </summary>
		public void Delete(float fadeOutTime)
		{
			StartCoroutine(DestroyMe(fadeOutTime));
		}

		IEnumerator DestroyMe(float fadeOutTime)
		{
			if (background != null)
			{
				background.CrossFadeAlpha(0.0f, fadeOutTime, false);
			}
			if (highlight != null)
			{
				highlight.CrossFadeAlpha(0.0f, fadeOutTime, false);
			}
			Icon.CrossFadeAlpha(0.0f, fadeOutTime, false);
			// Waiting the full fade time lets the fade finish before the object is destroyed.
			yield return new WaitForSeconds(fadeOutTime);
			Destroy(gameObject);
		}

		/// <summary>
		/// Only the target changes here; EvilUpdate animates the fall.
		/// </summary>
		public void MoveDown(float delta)
		{
			TargetHeight -= delta;
		}

		/// <summary>
		/// The highlight image is optional, and this does nothing without it.
		/// </summary>
		public void SetHighlightActive(bool active)
		{
			if (highlight != null)
			{
				highlight.gameObject.SetActive(active);
			}
		}
	}
}
