using UnityEngine;
using System;

using Seltalia.Shared;

namespace Seltalia.Client
{
	/// <summary>
	/// This class handles changing cursor(Mouse pointer) texture and visible value.
	/// Singleton enforced in Instance Field.
	/// </summary>
	public class EvilCursor : MonoBehaviour
	{
		public static EvilCursor Instance { get; private set; }

		public static bool Show
		{
			set
			{
				// The flag is set only when the state really changes, so repeated calls do not
				// reapply the cursor every frame.
				if(!Instance || Instance.cursorVisibleState == value)
					return;

				Instance.cursorVisibleState		= value;
				Instance.setCursorThisFrame		= true;
			}
		}

		/// <summary>
		/// Keeps the current cursor texture, so we can determine the current cursor without knowing the caller.
		/// </summary>
		Texture2D	currentCursorTexture;
		Vector2		currentHotspot;

		CursorEn	currentCursorEnum = CursorEn.Default;
		CursorEn	lastCursorEnum    = CursorEn.Default;

		bool cursorVisibleState;
		bool setCursorThisFrame;


		private void OnEnable()
		{
			LoggingBase<UnityEngine.Object>.Assert(Instance == null);
			Instance = this;
			SetCursor(CursorEn.Default);
		}

		private void OnDisable()
		{
			SetCursor(CursorEn.Default);
			LoggingBase<UnityEngine.Object>.Assert(Instance == this);
			Instance = null;
		}

		public static void SetCursor(CursorEn mode)
		{
			SetCursor(mode, Instance.currentCursorEnum);
		}

        

		/// <summary>
		/// Set the desired cursor that given with the parameter mode
		/// </summary>
		private static void SetCursor(CursorEn mode, CursorEn lastCursorMode)
		{
			if (CinematicManagerClient.IsCinematicModeEnabled())
				return;

			// An unchanged mode returns early and leaves lastCursorEnum as it was, so ResetCursor
			// still returns to the cursor before it.
			if (mode == Instance.currentCursorEnum)
				return;	// Cursor is already set to desired cursor - no need to change anything

			// The enum is stored even when no texture is found below, so a later call with the
			// same mode returns early and sets no texture.
			Instance.lastCursorEnum		=	lastCursorMode;
			Instance.currentCursorEnum	=	mode;

			// If cursor is not found then it is not allowed to set texture
			if (EvilHand.MyHand == null || EvilHand.MyHand.cursors.Values == null || (int)mode >= EvilHand.MyHand.cursors.Values.Length)
				return;

			// Set desired and found cursor
			EvilHand.CursorDef cursorDef		=	EvilHand.MyHand.cursors.Values[(int) mode];
			Instance.currentCursorTexture		=	cursorDef.cursor;
			Instance.currentHotspot				=	cursorDef.hotspot;
			Instance.setCursorThisFrame			=	true;
		}

		public static void ResetCursor()
		{
			// Swaps current and last, so two ResetCursor calls in a row toggle between two
			// cursors.
			SetCursor(Instance.lastCursorEnum, Instance.currentCursorEnum);
		}

		/// <summary>
		/// By using latUpdate, we are able to update our cursor's value according to other updates in the scene.
		/// So we are able to handle our visibility and cursor texture status regardless to manipulating on other classes.
		/// </summary>
		private void LateUpdate()
		{
			// Applying the texture and visibility once in LateUpdate lets several changes in one
			// frame end in a single Cursor call using the final values.
			if (setCursorThisFrame)
			{
				setCursorThisFrame = false;
				Cursor.SetCursor(currentCursorTexture, currentHotspot, CursorMode.Auto);
				Cursor.visible = cursorVisibleState && !(currentCursorEnum == CursorEn.NoCursor);
			}
		}
	}
}
