/*
 * Gives each entity a thin cylinder on the fog uncover layer that follows it at fog height and is
 * active only while the local player may see through it. A static list of enabled instances lets
 * the UncoverAllies setter, also reached through the Allies RPC, refresh every instance. The mesh
 * is made in EvilStart; after that, owner changes, transform changes and the allies flag all go
 * through UpdateState or UpdateUncoverMesh.
 */
using System;
using SeltaliaAsync;
using Seltalia.Shared;
using Seltalia.Client;
using System.Collections.Generic;
using UnityEngine;

namespace Seltalia.Client {
	[UpdateSpread(2)]
	public class FogOfWarUncoverClient : EvilBehaviour, IEvilUpdateTransformChanged
	{
		void IEvilUpdateTransformChanged.EvilUpdateTransformChanged()
		{
			UpdateUncoverMesh();
		}

		[SynchFrom(61013)]
		public float Radius
		{
			get
			{
				return radius;
			}
			set
			{
				radius = value;

				if (fowMesh != null)
				{
					// The default cylinder is 2 units across, so the scale equals the radius:
					// radius 10 at lossy scale 1 gives a disc of radius 10, divided by the
					// entity's own scale.
					fowMesh.transform.localScale = new Vector3(radius / transform.lossyScale.x, 0.01f, radius / transform.lossyScale.z); ;
				}
			}
		}
		private float radius;

		[HideInInspector]
		[SerializeField]
		private bool uncoverByScript;

		GameObject fowMesh;

		bool CanUncover
		{
			get
			{
				// True when set by script, owned locally, or friendly while in multiplayer or with
				// UncoverAllies on.
				return uncoverByScript || OwnerClient.IsMine(this) || ((UtilsClient.CurrentSceneInfo.IsMultiplayer() || UncoverAllies) && OwnerClient.IsMyFriend(this));
			}
		}

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			All.Add(this);
		}

		protected override void OnEvilDisable()
		{
			All.Remove(this);
			
			base.OnEvilDisable();
		}

		static List<FogOfWarUncoverClient> All = new List<FogOfWarUncoverClient>();

		protected override void EvilAwake()
		{
			base.EvilAwake();

			if (EvilSettings.DisableFogOfWar)
			{
				Destroy(this);
			}
		}

		protected override void EvilStart()
		{
			base.EvilStart();

			var entRef = GetComponent<EntityReference>();
			if (entRef != null)
			{
				entRef.OwnerChanged += OwnerChanged;
			}
			CreateMesh();
			UpdateState();
		}

		void CreateMesh()
		{
			fowMesh = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
			fowMesh.AddComponent<Rigidbody>().isKinematic = true;
			fowMesh.name = name + "_FogOfWarUncover";
			fowMesh.MakeTemp();
			fowMesh.layer = 16;
			fowMesh.transform.localPosition = Vector3.zero;
			fowMesh.transform.position -= Vector3.up * 100;
			// Re-applies the scale now that fowMesh exists; the setter skips it while the mesh is
			// null.
			Radius = radius;

			fowMesh.GetComponent<Renderer>().material.shader = Shader.Find("Seltalia/Engine/Unlit/ColorRGB");
			fowMesh.GetComponent<Renderer>().material.color = Color.white;
			fowMesh.AddComponent<FogOfWarMine>();

			// The default collider is swapped for a MeshCollider on a kinematic body.
			UnityEngine.Object.Destroy(fowMesh.GetComponent<Collider>());

			fowMesh.AddComponent<MeshCollider>();
		}

		static bool uncoverAllies = false;
		public static bool UncoverAllies
		{
			get
			{
				return uncoverAllies;
			}
			set
			{
				uncoverAllies = value;

				for (int i = 0; i < All.Count; i++)
					if (All[i] != null)
						All[i].UpdateState();
			}
		}

		[RPCTarget]
		static void Allies(bool uncover)
		{
			UncoverAllies = uncover;
		}

		void OwnerChanged(EntityReference sender, OwnerEn oldOwner, OwnerEn owner)
		{
			UpdateState();
		}

		void UpdateState()
		{
			if (fowMesh != null)
			{
				fowMesh.SetActive(CanUncover);
				UpdateUncoverMesh();
			}
		}

		void UpdateUncoverMesh()
		{
			if (fowMesh == null)
				return;
			var pos = transform.position.ToPos();

			fowMesh.transform.position = new Vector3(pos.X, HeightLevels.GetFowHeight(pos), pos.Z);
		}

		protected override void EvilDestroy()
		{
			DestroyImmediate(fowMesh);

			base.EvilDestroy();
		}
	}
}
