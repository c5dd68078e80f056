/*
 * Static helpers that classify owner values and decide whether owners, or the game objects they
 * own, are friends or enemies. The local player's owner sits in a static field set by SetMyself. A
 * per-owner array of player game objects must be allocated by Reset before any object is
 * registered or looked up. Get resolves a game object's owner from its EntityReference in play
 * mode, or from its template in the editor. AreEnemies compares the alliances read from
 * PlayerStatsClient instances, and AreFriends builds on it, excluding Invalid and NeutralPlayer16.
 */
using System;
using Seltalia.Shared;
using UnityEngine;

using Object = UnityEngine.Object;
using SeltaliaAsync;

namespace Seltalia.Client
{
	public class OwnerClient
	{
		private static OwnerEn myself;
		public static OwnerEn Myself { get { return myself; } }

		public static void SetMyself(OwnerEn playerID)
		{
			myself = playerID;
		}

		public static bool IsOwnerAI(OwnerEn owner)
		{
			// The range check depends on enum order: every value from Computer1 through
			// NeutralPlayer16, inclusive, counts as AI.
			return owner >= OwnerEn.Computer1 && owner <= OwnerEn.NeutralPlayer16;
		}

		public static bool IsOwnerHuman(OwnerEn owner)
		{
			return owner >= OwnerEn.Player1 && owner <= OwnerEn.Player4;
		}
		
		public static bool IsOwnerInvalid(OwnerEn owner)
		{
			return owner == OwnerEn.Invalid;
		}

		public static bool IsOwnerEvil(OwnerEn owner)
		{
			try
			{
				if (owner == 0)
				{
					return false;
				}

				// For human owners the result is whether they are friends with the local player,
				// not a lookup of their stats object.
				if (IsOwnerHuman(owner))
				{
					return AreFriends(owner, myself);
				}

				if (playerObjects == null)
					return false;

				// Indexed by the owner's byte value into the array that Reset sized to the number
				// of OwnerEn values.
				var go = playerObjects[(byte)owner];
				if (go == null)
				{
					// The warning is only logged in play mode, so edit-time queries stay silent.
					if (Application.isPlaying)
						LoggingBase<Object>.Warn("Accessing playerstats too early -- data there is synced!");
					return false;
				}
				var p = go.GetComponent<PlayerStatsClient>();
				if (p == null)
					return false;
				return p.Evil;
			}
			catch (Exception ex)
			{
				// Any exception is logged and treated as not evil.
				Debug.LogException(ex);
				return false;
			}
		}

		private static GameObject[] playerObjects;

		public static GameObject GetPlayerGameObject(OwnerEn owner)
		{
			// Throws if Reset has not yet allocated the array.
			return playerObjects[(byte)owner];
		}

		public static void _RegisterPlayerGameObject(OwnerEn owner, GameObject go)
		{
			// Invalid owners are never stored.
			if (owner != OwnerEn.Invalid)
				playerObjects[(byte)owner] = go;
		}

		public static void Reset()
		{
			// One slot per enum value; indexing by byte works only while each registered owner's
			// numeric value is below this length.
			playerObjects = new GameObject[Enum<OwnerEn>.GetValues().Length];
		}

		public static OwnerEn Get(GameObject gameObject)
		{
			if (Application.isPlaying)
			{
				var er = gameObject.GetComponent<EntityReference>();
				if (er)
					return er.Owner;
			}
			else
			{
				var template = TemplateManager.FindTemplate(gameObject);
				if (template != null)
					return template.Owner;
			}

			return OwnerEn.Invalid;
		}

		public static OwnerEn Get(Component component)
		{
			if (component == null)
				return OwnerEn.Invalid;

			return Get(component.gameObject);
		}

		public static bool IsMine(Component c)
		{
			return Get(c) == Myself;
		}


		public static bool IsMyFriend(Component c)
		{
			return AreFriends(Get(c), Myself);
		}

		public static bool AreFriends(OwnerEn o1, OwnerEn o2)
		{
			if (o1 == OwnerEn.Invalid || o2 == OwnerEn.Invalid)
				return false;
			if (
				o1 == OwnerEn.NeutralPlayer16 ||
				o2 == OwnerEn.NeutralPlayer16 ||
				AreEnemies(o1, o2)
			)
				return false;
			return true;
		}

		public static bool AreEnemies(OwnerEn o1, OwnerEn o2)
		{
			if (o1 == OwnerEn.Invalid || o2 == OwnerEn.Invalid)
				return false;
			// An owner is never its own enemy. For example, AreFriends(Player1, Player1) reaches
			// this return, so they count as friends. NeutralPlayer16 is neither friend nor enemy
			// of anyone, itself included.
			if (o1 == o2 || o1 == OwnerEn.NeutralPlayer16 || o2 == OwnerEn.NeutralPlayer16)
				return false;

			var p1 = ManagerBehaviour<PlayerStatsClient>.GetInstance(o1, false);
			var p2 = ManagerBehaviour<PlayerStatsClient>.GetInstance(o2, false);
			// Owners without a stats object are treated as enemies.
			if (p1 == null || p2 == null)
				return true;
			// Owners are allied only when they share an alliance other than AllianceEn.None.
			if (p1.Alliance != AllianceEn.None && p1.Alliance == p2.Alliance)
				return false;
			return true;
		}

		public static bool AreFriends(GameObject e1, GameObject e2)
		{
			if (e1 == null || e2 == null)
				return false;
			var o1 = Get(e1);
			var o2 = Get(e2);
			
			return AreFriends(o1, o2);
		}

		public static bool AreEnemies(GameObject e1, GameObject e2)
		{
			if (e1 == null || e2 == null)
				return false;
			var o1 = Get(e1);
			var o2 = Get(e2);
			return AreEnemies(o1, o2);
		}
	}
}
