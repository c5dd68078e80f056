#define DEBUG
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Seltalia.Evil;
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using UnityEngine;

namespace Seltalia.Client
{
	/// A special update priority; hand must make its position current before any 'main' logic is done.
	[UpdatePriority(97)] // 97-99 -> EvilHand
	public partial class EvilHand : EvilBehaviour, IClientPrefabInit, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
	{
		// height offset the hand holds the objects it picked up. Prevents items to be dropped inside other objects, ex: rooms, walls, etc.
		public float dropPositionOffsetEx = 3.0f;

		// Height offset of the hand the near clipping plane of the camera
		public float myHandCameraHeightOffsetFar = 8.0f;

		public float myHandCameraHeightOffsetNear = 4.0f;

		// Height offset of the hand relative to the highest terrain height in its area 
		public float otherHandTerrainHeightOffset = 6.0f;

		[System.NonSerialized]
		public float dropHeight = 6.0f;

		[System.NonSerialized]
		public float dropPhysicsMultiplier = 0.09f;

		private float toInputPhysicsMultiplierH = 0.05f;

		private float toInputPhysicsMultiplierV = 0.01f;

		public Color GoodDropColor = Color.green;
		public Color BadDropColor = Color.red;

		public GameObject PhysicsSimulator;

		public Texture GoodDropCookie;

		public Texture BadDropCookie;

		private const string CONTAINER = "EvilHand_Container";

		/// Time gaps to wait, when put hand into an updown motion
		/// Values are seconds
		public float timeHandDownEmpty = 0.125f;
		public float timeHandDownCarry = 0.125f;
		public float timeHandUpEmpty = 0.125f;
		public float timeHandUpCarry = 0.125f;

		// Private copy of the hand that can be found by
		// EvilHandSimulator to find out what keeps it from
		// moving around in the local world.

		private MaterialPropertyBlock propertyBlock;

		private Vector3 inputHandPosition;
		private Vector3 lastSentHandBosition;
		private float nextSendHandPosTime;

		// Maintained to pass non-destructive input
		// for the bones in the hand.

		private EvilHandSimulator simulatorInstance;

		private List<EvilHandPickupClient> carriedObjects = new List<EvilHandPickupClient> ();
		[System.NonSerialized]
		public GameObject visualizedCarry ;

		/// <summary>
		/// Hotspot in the hand: position is inserted to keep monster centered in hand
		/// </summary>
		public string hotspotName = "b_HotSpot";
		private Transform hotspot;
		/// <summary>
		/// Hotspot in the hand: position is inserted to keep monster centered in hand
		/// </summary>
		public string hotspotName2 = string.Empty;
		private Transform hotspot2;
		/// <summary>
		/// Hotspot in the hand when picking up or when carrying: position is inserted to keep monster centered in hand
		/// </summary>
		public string hotspotPickName = "b_HotSpot";
		private Transform hotspotPick;
		/// <summary>
		/// Hotspot in the hand when picking up or when carrying: position is inserted to keep monster centered in hand
		/// </summary>
		public string hotspotPickName2 = string.Empty;
		private Transform hotspotPick2;

		/// <summary>
		/// Bone in the hand where objects get connected to when carried
		/// </summary>
		public string attachBoneName = "b_thumb_end";
		private Transform attachBone;

		/// <summary>
		/// Positive if HandPickupAnimationTarget.EvilHandState.AUTOCONTROLLED_*
		/// and the hand is completely controlled - visually and
		/// position wise - by an hand-animation. If this happens,
		/// all automatic controls are turned off to prevent
		/// exessive shivering.
		/// </summary>
		private int isAutoControlledCount;

		private bool inPickup;
		private bool inDrop;

		private GameObject pickable;
		private Ray previousHandRay = new Ray();

		private Selectable underHand;

		private SkinnedMeshRenderer meshRenderer;

		/// Hand Animation Driven by the 'Sage Motions'
		[System.NonSerialized]
		public EvilHandSage_GameController sageController;
		
		// object that visualizes the position the dragged object will be dropped
		private GameObject dropVisualization;

		private EvilHandPickupClient askForPickupObject;
		private GameObject allowedPickupObject;

		private DigTileInputMode digMode;

		private GameObject dungeonLight;
		private GameObject unitLight;

		private Vector3 previousPickPosition;

		[SynchFrom(57745)]
		private Pos serverPosition;

		[SynchFrom(54159)]
		private float serverHeight;

		private bool uiModePanelOpen;

		#region [Events]
		public event System.Action<GameObject[]> OnCarriedObjectsChanged;
		private void CarriedObjectsChanged()
		{
			if (OnCarriedObjectsChanged != null)
			{
				OnCarriedObjectsChanged(carriedObjects.Select(c => c.gameObject).ToArray());
			}
		}

		public event System.Action OnObjectUnderHandChanged;
		#endregion [Events]
		/// <summary>
		/// Input position is applied before any visibility check, so hidden hands still track the
		/// pointer and find pickables.
		/// </summary>
		void IEvilUpdate.EvilUpdate()
		{
			LoggingBase<Object>.Assert(this, !transform.transform.position.AnyNaN(), "hand has position NaN; see issue #2534");

			ApplyInputPosition(inputPositionVP);

			LoggingBase<Object>.Assert(this, !transform.transform.position.AnyNaN(), "hand has position NaN; see issue #2534");

			if (isVisible == false)
			{
				return;
			}

			UpdateHandGui(pickable);

			Vector3 currentDropPosition;
			bool mayDrop = MayDropHere(out currentDropPosition);

			// when carriedOjbect is null this hand is carrying a body part, which also emit light. They are attached to the hand. That's why they are not taken in acount here.
			UpdateLights(visualizedCarry != null, mayDrop, currentDropPosition);

			// Only the local hand asks the server for drop interest.
			if (this == EvilHand.MyHand)
			{
				UpdateEvilInterest(currentDropPosition);
			}

			LoggingBase<Object>.Assert(this, !transform.transform.position.AnyNaN(), "hand has position NaN; see issue #2534");

			UpdateEvilHandIsNear();
		}

		/// The hand bound on local client.
		public static EvilHand MyHand
		{
			get;
			private set;
		}

		[System.NonSerialized]
		private bool isVisible = true;

		public bool IsVisible
		{
			get
			{
				return this.isVisible;
			}
		}

		public bool IsCarried (EvilHandPickupClient ehpc)
		{
			return this.carriedObjects.Contains (ehpc);
		}

		public IList<EvilHandPickupClient> CarriedObjects
		{
			get { return this.carriedObjects; }
		}

		#region [HandGui]
		// object under hand changes with every frame.
		// these two properties let's client determine if object might be pickable before pressing right mouse button
		public bool couldPickupObjectUnderHand
		{
			get
			{
				return underHand != null && CanPickup(underHand.gameObject);
			}
		}

		public GameObject pickupObjectUnderHand
		{
			get
			{
				return underHand != null ? underHand.gameObject : null;
			}
		}

		#endregion [HandGui]

		#region [EvilHandAppearence]
		[SerializeField, EnumCollection(typeof(CursorEn))]
		public CursorCollection cursors;

		[System.Serializable]
		public struct CursorCollection
		{
			public CursorDef[] Values;
		}
		[System.Serializable]
		public struct CursorDef
		{
			public Texture2D cursor;
			public Vector2	hotspot;
		}

		private void SetRotation(Quaternion rotation)
		{
			this.transform.rotation = rotation;
			this.simulatorInstance.transform.rotation = this.transform.rotation;
		}
		#endregion [EvilHandAppearence]

		#region [MonoBehaviour events]
		protected override void EvilAwake()
		{
			base.EvilAwake();
			this.propertyBlock = new MaterialPropertyBlock();
			this.gameObject.PutIntoContainer(GameObjectContainers.RuntimeObjects);
		}

		public void OnClientPrefabInit()
		{
			if (OwnerClient.Myself == owner)
			{
				EvilHand.MyHand = this;
			}
		}

		protected override void EvilStart()
		{
			base.EvilStart();

			hotspot = transform.FindChildRecursive(hotspotName);
			hotspot2 = transform.FindChildRecursive(hotspotName2);
			hotspotPick = transform.FindChildRecursive(hotspotPickName);
			hotspotPick2 = transform.FindChildRecursive(hotspotPickName2);
			attachBone = transform.FindChildRecursive(attachBoneName);

			// A per-owner container holds the hand, its simulator, the drop marker and the dungeon
			// light, so they share one parent but move independently.
			Transform container = new GameObject(CONTAINER + "_" + owner).transform;
			container.parent = this.transform.parent;

			this.transform.parent = container;

			this.simulatorInstance = (Object.Instantiate(this.PhysicsSimulator) as GameObject).GetComponent<EvilHandSimulator>();
			this.simulatorInstance.gameObject.name = this.name + "_SIM";
			this.simulatorInstance.gameObject.SetRenderersVisible(false);
			this.simulatorInstance.transform.parent = container;

			this.meshRenderer = this.GetComponentInChildren<SkinnedMeshRenderer>();
			this.meshRenderer.material.SetColor(MaterialProperties.playerColor.nameId, ManagerBehaviour<PlayerStatsClient>.GetInstance(owner).PlayerColor);

			this.sageController = this.GetComponent<EvilHandSage_GameController>();
			this.sageController.hand = this;

			Transform dropMarker = transform.FindChild("DropMarker");
			this.dropVisualization = dropMarker != null ? dropMarker.gameObject : null;
			if (this.dropVisualization)
			{
				this.dropVisualization.transform.parent = this.transform.parent;
			}

			// FindChild returns null if the child is missing, and .gameObject then throws; these
			// lights are required children.
			this.unitLight = transform.FindChild("Light_Unit").gameObject;
			this.dungeonLight = transform.FindChild("Light_Dungeon").gameObject;
			if (this.dungeonLight)
			{
				this.dungeonLight.transform.parent = this.transform.parent;
			}

			this.digMode = EvilInputManager.instance.Get<DigTileInputMode>();
		}
		#endregion

		#region [Evil Interest Highlighting]
		[SerializeField]
		private float requestEvilInterestInterval = 0.25f;
		private float nextRequestEvilInterest;
		private GameObject currentEvilInterest;

		/// <summary>
		/// Updates the EvilInterest request-timer. When carrying, the first tile under the dropping position
		/// will be reported.
		/// </summary>
		/// <param name="currentDropPosition">Position to determine the DropPosition.</param>
		private void UpdateEvilInterest(Vector3 currentDropPosition)
		{
			this.nextRequestEvilInterest -= Time.deltaTime;

			// With nothing carried, or with no drop spot (zero vector), the interest is cleared
			// every frame; otherwise the server is asked at most once per interval.
			if(this.carriedObjects.Count == 0 || currentDropPosition == Vector3.zero)
			{
				ReportEvilInterest(null);
			}
			else if(this.nextRequestEvilInterest <= 0)
			{
				REvilHandPickup.RetrieveEvilInterest(this.carriedObjects[this.carriedObjects.Count - 1], currentDropPosition.ToPos());
			}

			// The timer resets only after it expires, so both branches above share a single
			// interval.
			if(this.nextRequestEvilInterest <= 0)
			{
				this.nextRequestEvilInterest = this.requestEvilInterestInterval;
			}
		}

		[RPCTarget(SpecialRPC.ReportEvilInterest, true)]
		private static void ReportEvilInterest(GameObject target)
		{
			MyHand.DoReportEvilInterest(target);
		}

		private void DoReportEvilInterest(GameObject target)
		{
			if (target == this.currentEvilInterest)
			{
				return;
			}

			OutlineHighlight outline = GetOutlineHighlighter();
			if (outline != null)
			{
				outline.Highlighted = false;
				// Before switching interest, the object under the hand gets its outline back when
				// it qualifies as a highlight target.
				if (ShouldHighlightUnderHand()) // in case current object is used as drop target
				{
					this.underHand.gameObject.GetOrAddComponent<OutlineHighlight>().Highlighted = true;
				}
			}

			this.currentEvilInterest = target;

			outline = GetOutlineHighlighter();
			if (outline != null)
			{
				outline.Highlighted = true;
				// While an interest is highlighted, the outline under the hand is turned off so
				// that only one target shows.
				if(this.underHand != null)
				{
					this.underHand.gameObject.GetOrAddComponent<OutlineHighlight>().Highlighted = false;
				}
			}

			// dirty hack to provide immediate action for dropping minions at the throne room.
			if(this.currentEvilInterest != null && this.currentEvilInterest.GetComponent<ThroneRoomClient>() != null)
			{
				EvilHand.MyHand.SetRune(EvilHandRunes.Dismiss);
				EvilHand.MyHand.SetRuneColor(Color.white);
			}
			else
			{
				EvilHand.MyHand.SetRune(EvilHandRunes.Nothing);
			}
		}

		private OutlineHighlight GetOutlineHighlighter()
		{
			if (this.currentEvilInterest == null)
			{
				return null;
			}

			ThroneRoomClient throneRoomClient = this.currentEvilInterest.GetComponent<ThroneRoomClient>();
			if (throneRoomClient != null)
			{
				GameObject dismissHole = throneRoomClient.GetDismissHole();
				if (dismissHole != null)
				{
					return dismissHole.GetOrAddComponent<OutlineHighlight>();
				}
			}
			return this.currentEvilInterest.GetOrAddComponent<OutlineHighlight>();
		}
		#endregion [Evil Interest Highlighting]

		private void LateUpdate()
		{
			LoggingBase<Object>.Assert(this, !transform.transform.position.AnyNaN(), "hand has position NaN; see issue #2534");

			GameObject carry = visualizedCarry;
			if (carry == null) return;

			LoggingBase<Object>.Assert(this, !(visualizedCarry.transform.position).AnyNaN(), "visualizedCarry has position NaN; see issue #2534");
			this.simulatorInstance.SetVisualAttachmentPosition(carry, (attachBone != null? attachBone: this.transform).position);
		}

		private void SetHandVisible(bool state)
		{
			isVisible = state;

			if (CinematicManagerClient.IsCinematicModeEnabled())
				return;

			gameObject.SetRenderersVisible(state);
			SetVisualizedCarryVisibility(state);

			if (this.dungeonLight)
			{
				this.dungeonLight.SetActive(state);
			}

			// Hiding also turns off the unit light and the drop marker.
			if (state == false)
			{
				UpdateLights(false, false, Vector3.zero);
			}
		}
		public void OnCinematicModeChanged(bool cinematicModeEnabled)
		{
			if (cinematicModeEnabled)
			{
				bool wasVisible = isVisible;
				SetHandVisible(false);
				isVisible = wasVisible;
				EvilCursor.Show = false;
			}
			else
			{
				// Restores the last visibility; SetHandVisible leaves isVisible set even while
				// cinematics stop rendering changes.
				this.SetVisible(isVisible);
			}
		}

		public void SetUIModePanelState(bool uiModePanelOpen)
		{
			this.uiModePanelOpen = uiModePanelOpen;
			bool showHand = !uiModePanelOpen;

			// The hand is shown only in dungeon camera mode and outside skill casting.
			if (showHand && GodsCamera.instance.CameraStatusCached != GodsCamera.CameraStatus.DungeonMine)
			{
				showHand = false;
			}

			if (showHand && EvilInputManager.instance != null)
			{
				SkillCastMode skillCastMode = EvilInputManager.instance.Get<SkillCastMode>();
				if (skillCastMode != null && skillCastMode.isActive)
				{
					showHand = false;
				}
			}

			this.SetVisible(showHand);
		}

		public void SetVisible(bool state)
		{
			if (uiModePanelOpen)
			{
				state = false;
			}

			// The system cursor is shown exactly while the hand is hidden, except during
			// cinematics or an open UI panel.
			if (!CinematicManagerClient.IsCinematicModeEnabled() && !uiModePanelOpen)
			{
				EvilCursor.Show = !state;
				if (state)
				{
					EvilCursor.SetCursor(CursorEn.NoCursor);
				}
			}
			SetHandVisible(state);
		}
		public void SetInputPosition(Vector2 inputPositionVP)
		{
			if (this.inputPositionVP != inputPositionVP)
			{
				this.lastTimeInputPositionMoved = Time.time;
			}
			this.inputPositionVP = inputPositionVP;
			if (this.simulatorInstance != null)
			{
				this.simulatorInstance.SetInputPosition(inputPositionVP);
			}
		}

		private void ApplyInputPosition(Vector2 inputPositionVP)
		{
			// Remote hands take their position from server-synced values and are shown only over
			// their owner's terrain.
			if (this.owner != OwnerClient.Myself)
			{
				transform.position = new Vector3(this.serverPosition.X, this.serverHeight, this.serverPosition.Z);
				SetRotation(Quaternion.EulerAngles(0, -GodsCamera.instance.GetRotatedYaw(), 0));

				// if owner's terrain is not visible, same in case we have never seen that terrain, then the hand is invisible
				EvilTerrain terrain = EvilTerrain.GetTerrainContaining(this.serverPosition);
				if (terrain != null && OwnerClient.Get(terrain) == this.owner)
				{
					SetHandVisible(true);
				}
				else
				{
					SetHandVisible(false);
				}
				return;
			}

			Ray ray = GodsCamera.instance.ViewportPointToRay(inputPositionVP);
			this.inputHandPosition = this.GetInputHandPosition(ray);

			// The hand is moved only when no animation controls it, and when it is visible or the
			// camera is in dungeon mode.
			if (this.isAutoControlledCount == 0 &&
				 (this.isVisible || GodsCamera.instance.CameraStatusCached == GodsCamera.CameraStatus.DungeonMine))
			{
				this.transform.position = this.inputHandPosition;
				SetRotation(Quaternion.EulerAngles(0, -GodsCamera.instance.GetRotatedYaw(), 0));

				// The position is sent only in multiplayer, at most every 0.1s, and only once it
				// has moved more than 0.1 units, since 0.01 is compared against the squared
				// distance.
				if (UtilsClient.CurrentSceneInfo.PlayerCount > 1
					&& Time.time > this.nextSendHandPosTime
					&& this.lastSentHandBosition.DistanceSq(this.inputHandPosition) > 0.01f)
				{
					this.nextSendHandPosTime = Time.time + 0.1f;
					this.lastSentHandBosition = this.inputHandPosition;
					RServerEvilHand.SetPosition(this, this.inputHandPosition.ToPos(), this.inputHandPosition.y);
				}
			}

			this.pickable = FindBestPickable();
		}

		private void UpdateLights(bool anythingCarried, bool mayDrop, Vector3 dropPosition)
		{
			if (this.unitLight)
			{
				this.unitLight.SetActive(anythingCarried);
			}

			if (this.dropVisualization)
			{
				this.dropVisualization.SetActive(anythingCarried);
				if (anythingCarried == true)
				{
					this.dropVisualization.transform.position = dropPosition + Vector3.up * 5.6f; //offset for the location prefabs have (which is on ground level)

					this.dropVisualization.GetComponent<Light>().color = mayDrop ? this.GoodDropColor : this.BadDropColor;
					this.dropVisualization.GetComponent<Light>().cookie = mayDrop ? this.GoodDropCookie : this.BadDropCookie;
				}
			}

			if (this.dungeonLight != null)
			{
				this.dungeonLight.transform.position = dropPosition + Vector3.up * 5.6f; //offset for the location prefabs have (which is on ground level);
			}
		}
		private void UpdateHandGui(GameObject pickable)
		{
			if (pickable == null)
			{
				// if nothing to pick up, drop marker goes to floor height.
				if(this.underHand != null)
				{
					this.underHand.DungeonSelected = false;
					if(!IsSkillCastMode())
					{
						this.underHand.gameObject.GetOrAddComponent<OutlineHighlight>().Highlighted = false;
					}
					if(OnObjectUnderHandChanged != null)
					{
						OnObjectUnderHandChanged();
					}
					EvilInputManager.instance.UpdateEvilHandMode();
				}
				this.underHand = null;
			}
			else
			{
				// Check wether the pickable GameObject is possibly of perspective to the player
				Selectable newUnderHand = pickable.GetComponent<Selectable>();

				// Only the local player's own selectables change the hover target; others leave
				// the previous one in place.
				if (newUnderHand != null &&
					 newUnderHand != this.underHand &&
					 newUnderHand.Owner == OwnerClient.Myself)
				{
					if (this.underHand != null)
					{
						this.underHand.DungeonSelected = false;
						if (!IsSkillCastMode())
						{
							this.underHand.gameObject.GetOrAddComponent<OutlineHighlight>().Highlighted = false;
						}
					}

					this.underHand = newUnderHand;

					if (ShouldHighlightUnderHand())
					{
						this.underHand.DungeonSelected = true;
						if(this.currentEvilInterest == null && !IsSkillCastMode())
						{
							this.underHand.gameObject.GetOrAddComponent<OutlineHighlight>().Highlighted = true;
						}

						if (OnObjectUnderHandChanged != null)
						{
							OnObjectUnderHandChanged();
						}
					}
					EvilInputManager.instance.UpdateEvilHandMode();
				}
			}

			this.sageController.UpdateEvilHand();
		}

		private bool IsSkillCastMode()
		{
			return EvilInputManager.instance.Get<SkillCastMode>().isActive;
		}

		private bool ShouldHighlightUnderHand()
		{
			if (this.underHand == null)
			{
				return false;
			}
			if (HandBlocked())
			{
				return false;
			}
			if (this.carriedObjects.Count > 0)
			{
				EvilHandPickupClient ehpc = this.underHand.GetComponent<EvilHandPickupClient>();
				if (ehpc == null || this.carriedObjects[0].pickupType != ehpc.pickupType)
				{
					return false;
				}
			}
			return true;
		}

		public bool ThisIsMyLand()
		{
			// This hand is not ment to be active (e.g. pick up objects and drop them again).
			// Probably because UI is used by local player making grabbing monster or any other non-UI stuff using their hand impossible.

			if (!IsActiveInScene())
			{
				return false;
			}

			if (TileManagerClient.GetTileManagerOwner(Picking.instance.tileTopUnderMouse) != OwnerClient.Myself)
			{
				return false;
			}

			if (TileManagerClient.GetCloakedTileField(Picking.instance.tileTopUnderMouse) == null)
			{
				return false;
			}

			return true;
		}

		private bool IsActiveInScene()
		{
			return true;
		}

		public bool CanPickup(GameObject go, bool needsToBeSelected = true)
		{
			if (ConstantsClient.Instance == null || this.carriedObjects.Count >= ConstantsClient.Instance.EvilHandMaxCarry)
			{
				return false;
			}

			if (go == null)
			{
				return false;
			}

			EvilHandPickupClient ehpc = go.GetComponent<EvilHandPickupClient>();
			if (ehpc == null)
			{
				return false;
			}

			if (!ehpc.IsPickupPossible())
			{
				return false;
			}

			if (this.carriedObjects.Count > 0 && this.carriedObjects[0].pickupType != ehpc.pickupType)
			{
				return false;
			}

			if (OwnerClient.Get(go) != OwnerClient.Myself)
			{
				return false;
			}

			if (needsToBeSelected)
			{
				Selectable sel = go.GetComponent<Selectable>();
				if (sel == null || !sel.DungeonSelected)
				{
					return false;
				}
			}

			MonoBehaviour[] mbs = go.GetComponents<MonoBehaviour>();
			foreach (var mb in mbs)
			{
				IEvilHandPickupCheck probe = mb as IEvilHandPickupCheck;
				if (probe != null && probe.CanPickup() == false)
				{
					return false;
				}
			}

			return true;
		}

		public bool TryPickup()
		{
			return TryPickup(this.pickable);
		}

		public bool TryPickup(GameObject pickable, bool needsToBeSelected = true)
		{
			if (this.inPickup) return false;
			if (!CanPickup(pickable, needsToBeSelected)) return false;

			// The server is asked for the object; AllowPickupObject checks its answer against askForPickupObject.
			this.askForPickupObject = pickable.GetComponent<EvilHandPickupClient>();
			this.askForPickupObject.OnTryPickup(this);
			RServerEvilHand.TryPickup(this, this.askForPickupObject);
			StartCoroutine(PickupObject(pickable));
			return true;
		}

		private bool MayDropHere(out Vector3 dropWalkablePosition)
		{
			dropWalkablePosition = Vector3.zero;

			Ray ray = this.previousHandRay;
			Vector3 rayOrigin = GodsCamera.instance.transform.position;
			// The ray aims below the hand by dropPositionOffsetEx, so the drop spot is found under
			// the held object rather than at the hand.
			Vector3 rayEnd = inputHandPosition - Vector3.up * dropPositionOffsetEx;

			ray = new Ray(rayOrigin, rayEnd - rayOrigin);
			if (Picking.PickDungeon(ray, Picking.PickMode.WalkableGround, out dropWalkablePosition) == false)
			{
				return false;
			}

			if (visualizedCarry == null)
			{
				return false;
			}

			Tile tile = dropWalkablePosition.ToTile();
			if (TileManagerClient.GetCloakedTileField(tile) == null)
			{
				return false;
			}
			if (tile.IsCloakDigged() == false)
			{
				return false;
			}

			// Dropping is refused while the held object's capsule overlaps a dungeon wall. Other
			// collider shapes skip this check.
			CapsuleCollider visualizedCarryCollider = visualizedCarry.GetComponent<Collider>() as CapsuleCollider;
			if (visualizedCarryCollider)
			{
				Vector3 c0, c1; float r;
				visualizedCarryCollider.GetWorldSpaceParameters(out c0, out c1, out r);

				if (Physics.CheckCapsule(c0, c1, r, ConstantsClient.Layers.DungeonWall.Mask()))
				{
					return false;
				}
			}

			if (ThisIsMyLand() == false)
			{
				return false;
			}

			return true;
		}

		public bool TryDrop()
		{
			LoggingBase<Object>.Assert(this, this == MyHand, "TryDrop only allowed for own hand...");

			if (this.carriedObjects.Count == 0) return false;

			// Fills the dropWalkablePosition field, not a local, so the value is kept for the RPC
			// below.
			if (MayDropHere(out dropWalkablePosition) == false)
			{
				// Dropping is not possible, don't budge!
				return false;
			}

			simulatorInstance.StoreCurrentDrag();

			// Position is taken from the last list entry even when another entry is dropped, and
			// that object is placed there before the request goes to the server.
			Vector3 realPosition = carriedObjects[carriedObjects.Count - 1].transform.position;

			Pos dropWalkablePosition2 = this.dropWalkablePosition.ToPos();
			int indexOfVisualizedCarry = carriedObjects.Count - 1;
			// Drops the visualised object, searching from the top of the stack; the last entry is
			// used if it is not found.
			for (int idx = carriedObjects.Count - 1; idx >= 0; idx--)
			{
				if (carriedObjects[idx].gameObject == visualizedCarry)
				{
					indexOfVisualizedCarry = idx;
					break;
				}
			}

			var drop = carriedObjects[indexOfVisualizedCarry].gameObject;
			drop.transform.position = realPosition;
			RServerEvilHand.TryDrop(this, carriedObjects[indexOfVisualizedCarry], dropWalkablePosition2);

			SoundManager.PlaySound(gameObject, "hand_open", false);
			return true;
		}

		public bool IsCarryingSomething()
		{
			return this.carriedObjects.Count > 0;
		}

		[RPCTarget]
		private static void FireUnit(EvilHandPickupClient unit)
		{
		}

		[RPCTarget]
		private void DoDrop(EvilHandPickupClient ehpc, Pos realPosition, bool fireUnit)
		{
			// Guards against the same object being queued twice while a drop coroutine still holds
			// the shared list.
			if (this.test.Contains(ehpc.gameObject))
			{
				LoggingBase<Object>.Fail("EvilHand.DoDrop: Was asked to drop '{0}', but that's already in the test-List!", new object[] { ehpc });
				return;
			}
			this.test.Add(ehpc.gameObject);

			// The shared list is passed by reference, so DropObjects trims this same instance.
			StartCoroutine(DropObjects(this.test, GetClientDropPosition(realPosition, fireUnit).ToVector3Ground(), fireUnit));
		}

		public static Pos GetClientDropPosition(Pos serverPosition, bool fireUnit)
		{
			if (!fireUnit)
			{
				return serverPosition;
			}

			var throneRoom = ThroneRoomClient.GetInstance(OwnerClient.Myself);
			if (throneRoom == null)
			{
				return serverPosition;
			}

			var hole = throneRoom.GetDismissHole();
			// A fired unit is shown dropping into the throne room's dismiss hole, at the centre of
			// its renderer bounds. Without the throne room or that renderer, the server position
			// is used.
			if (hole != null && hole.GetComponent<Renderer>() != null)
			{
				return hole.GetComponent<Renderer>().bounds.center.ToPos();
			}

			return serverPosition;
		}

		private List<GameObject> test = new List<GameObject>();
		private void SetRagdollAngularDrag(GameObject root, float angularDrag)
		{
			if (root.GetComponent<Rigidbody>() != null)
			{
				root.GetComponent<Rigidbody>().angularDrag = angularDrag;
			}
			foreach (var child in root.GetChildren())
			{
				SetRagdollAngularDrag(child, angularDrag);
			}
		}

		private void PushPickup()
		{
			if (visualizedCarry == null) return;

			// Stop the viz of the simulator
			simulatorInstance.DetachObject(visualizedCarry);

			// Deactivate collider of pickup.
			visualizedCarry.SetCollidersActive(false);

			SetVisualizedCarryVisibility(false);

			visualizedCarry = null;
		}

		private void SetVisualizedCarryVisibility(bool state)
		{
			if (visualizedCarry == null)
			{
				return;
			}
			var rendererControllers = ListPool<RendererController>.Get();
			try
			{
				visualizedCarry.GetComponentsInChildren<RendererController>(rendererControllers);
				for (int i = 0; i < rendererControllers.Count; i++)
				{
					rendererControllers[i].EvilHandHidden = !state;
				}
			}
			finally
			{
				ListPool<RendererController>.Free(ref rendererControllers);
			}
		}

		private void PopPickup()
		{
			if (carriedObjects.Count == 0) return;
			PopPickup(carriedObjects[carriedObjects.Count - 1].gameObject);
		}

		private void PopPickup(GameObject go)
		{
			// Only one carried object is visualised at a time; PushPickup must clear the slot
			// first, as MoveCarriedToTop does.
			if (visualizedCarry != null) return;

			visualizedCarry = go;
			SetVisualizedCarryVisibility(true);

			Transform visbone = simulatorInstance.GetAttachBone(visualizedCarry, false);
			if (visbone != null)
			{
				EvilHandSimulator.SetObjectPositionByBone(visualizedCarry.transform, visbone, transform.position);
			}

			// Activate collider of pickup.
			visualizedCarry.SetCollidersActive(true);

			// Start the viz of the simulator
			simulatorInstance.AttachObject(visualizedCarry);

			simulatorInstance.SetVisualAttachmentPosition(visualizedCarry, (attachBone != null ? attachBone : this.transform).position);
		}

		public void MoveCarriedToTop(GameObject go)
		{

			EvilHandPickupClient ehpc = go != null ? go.GetComponent<EvilHandPickupClient>() : null;

			if (ehpc != null && IsCarried(ehpc))
			{
				PushPickup();
				PopPickup(go);
			}
		}

		[RPCTarget]
		private void AllowPickupObject(GameObject askedFor, GameObject go)
		{
			// An answer for an object other than the one last asked about is cancelled on the
			// server and not kept.
			if (askedFor != null && askedFor.GetComponent<EvilHandPickupClient>() != this.askForPickupObject)
			{
				REvilHandPickup.CancelPickup(go);
				allowedPickupObject = null;
			}
			else
			{
				allowedPickupObject = go;
			}

			this.askForPickupObject = null;

			// The local hand starts its own pickup coroutine; only remote hands start it here,
			// after the server answers.
			if (this != EvilHand.MyHand && this.allowedPickupObject != null)
			{
				StartCoroutine(PickupObject(allowedPickupObject));
			}
		}

		private IEnumerator PickupObject(GameObject go)
		{
			this.inPickup = true;
			// While this count is positive, ApplyInputPosition stops driving the hand from input,
			// so the coroutine's own movement is not overwritten.
			this.isAutoControlledCount += 1;

			// The finally block restores inPickup and the auto-control count even if the coroutine
			// is stopped or throws, so the hand never stays locked under animation control.
			try
			{
				// Remote hands wait here until the server allows this exact object;
				// askForPickupObject is what AllowPickupObject compares against.
				while (owner != OwnerClient.Myself && allowedPickupObject != go)
				{
					askForPickupObject = go.GetComponent<EvilHandPickupClient>();
					yield return 0;
				}

				Vector3 pos = go.transform.position;
				float time = this.timeHandDownEmpty + (this.IsCarryingSomething() ? this.timeHandDownCarry : 0.0f);

				// Wait until the hand has flattened down
				yield return MoveToPickup(go, go.transform, time);

				PickupObjectAtomic(go);

				time = this.timeHandUpEmpty + (this.IsCarryingSomething() ? this.timeHandUpCarry : 0.0f);

				// Wait until hand has flattened up
				yield return MoveToInput(time);
			}
			finally
			{
				this.inPickup = false;
				this.isAutoControlledCount -= 1;
			}
		}

		/// Atomic pickup of the given game object, will not deal with any
		/// animation bits and bobs.
		private void PickupObjectAtomic(GameObject go)
		{
			// The object carried before stays in the list but is hidden and detached, so the new
			// pickup is the one shown.
			if (this.visualizedCarry != null)
			{
				PushPickup();
			}

			EvilHandPickupClient ehpc = go.GetComponent<EvilHandPickupClient>();
			carriedObjects.Add(ehpc);
			ehpc.OnPickup();

			this.visualizedCarry = go;
			LoggingBase<Object>.Assert(this, !(visualizedCarry.transform.position).AnyNaN(), "visualizedCarry has position NaN; see issue #2534");

			simulatorInstance.AttachObject(visualizedCarry);

			LoggingBase<Object>.Assert(this, !(visualizedCarry.transform.position).AnyNaN(), "visualizedCarry has position NaN; see issue #2534");

			CarriedObjectsChanged();
		}

		/// Atomic drop of the given objects, the counterpart of PickupObjectAtomic: each is shown,
		/// let go by the simulator, which hands it its drop velocity, and taken off the hand.
		private void OnDropStop(List<GameObject> gos, Vector3 dropPosition, bool fireUnit)
		{
			for (int i = 0; i < gos.Count; i++)
			{
				var go = gos[i];
				if (this.visualizedCarry != go)
				{
					PushPickup();
					PopPickup(go);
				}
				simulatorInstance.DropObject(go, fireUnit);
				this.visualizedCarry = null;
				carriedObjects.RemoveAll(c => c.gameObject == go);
			}

			PopPickup();
			CarriedObjectsChanged();
		}

		public void RemoveCarriedImmediately(GameObject go)
		{
			// The visualised object is detached before removal, so the simulator never holds a
			// body that has left the list.
			if (visualizedCarry == go)
			{
				PushPickup();
			}

			for (int idx = 0; idx < carriedObjects.Count; idx++)
			{
				EvilHandPickupClient ehpc = carriedObjects[idx];
				if (ehpc.gameObject == go)
				{
					carriedObjects.RemoveAt(idx);
				}
			}

			// The top of the remaining stack becomes visible again; with an empty list PopPickup
			// does nothing.
			if (visualizedCarry == null)
			{
				//will overwrite visualizedCarry which should be null
				PopPickup();
			}

			CarriedObjectsChanged();
		}

		private IEnumerator DropObjects(List<GameObject> gosIn, Vector3 dropWalkablePosition, bool fireUnit)
		{
			this.inDrop = true;
			// Balanced by the decrement in finally; overlapping drops stack the count.
			this.isAutoControlledCount += 1;

			try
			{
				// Trailing entries that are no longer carried are trimmed from the end; trimming
				// stops at the first carried one from the back.
				for (int i = gosIn.Count - 1; i >= 0; i--)
				{
					if (carriedObjects.Any(c => c.gameObject == gosIn[i]))
					{
						break;
					}
					gosIn.RemoveAt(i);
				}

				// If every entry was trimmed, the list is empty and gosIn[0] throws here.
				float time = Mathf.Max(this.timeHandDownEmpty, gosIn[0].GetComponent<EvilHandPickupClient>().GetPickupTimes(this.IsCarryingSomething()).downTime);

				yield return MoveToDrop(dropWalkablePosition, time);

				OnDropStop(gosIn, dropWalkablePosition, fireUnit);

				if (fireUnit)
				{
					RServerEvilHand.FireUnit(this, gosIn[0].GetComponent<EvilHandPickupClient>());
				}
				// The dropped objects leave the drop list, so each can be dropped again.
				gosIn.RemoveAll(go => !carriedObjects.Any(c => c.gameObject == go));

				time = this.timeHandUpEmpty + (this.IsCarryingSomething() ? this.timeHandUpCarry : 0.0f);

				yield return MoveToInput(time);
			}
			finally
			{
				this.inDrop = false;
				this.isAutoControlledCount -= 1;
			}
		}

		private IEnumerator MoveToDrop(Vector3 position, float time)
		{
			position += Vector3.up * this.dropHeight;

			// Wait until the final evaluation has been done,
			// if we do that in this frame, we'd harm ourselves
			// with data we weren't supposed to read.
			yield return 0;

			while (MoveToStep(position, transform.rotation, time, this.dropPhysicsMultiplier, this.dropPhysicsMultiplier) == false)
			{
				time -= Time.deltaTime;
				yield return 0;
			}
		}

		private IEnumerator MoveToPickup(GameObject go, Transform transform, float time)
		{
			// to make it more constant, lets always rotate a little in the same direction
			const float ROTATION_OFFSET = 160;
			float offset = ROTATION_OFFSET + RandomUtil.NextFloat(-25, 25);

			LoggingBase<Object>.Assert(this, !(this.transform.position).AnyNaN(), "hand has position NaN; see issue #2534");

			LoggingBase<Object>.Assert(this, !(transform.position).AnyNaN(), "transform has position NaN; see issue #2534");

			Vector3 pos = transform.position;
			Quaternion rot = Quaternion.AngleAxis(offset, Vector3.up) * go.transform.rotation.GetXZRotation();

			// Wait until the final evaluation has been done,
			// if we do that in this frame, we'd harm ourselves
			// with data we weren't supposed to read.
			yield return 0;

			while (MoveToStep(pos, rot, time, 0.25f, 0.1f) == false)
			{
				LoggingBase<Object>.Assert(this, transform == null || !(transform.position).AnyNaN(), "hand has position NaN; see issue #2534");
				LoggingBase<Object>.Assert(this, !(pos).AnyNaN(), "MoveToPickup.pos is NaN; see issue #2534");

				// we need to check if go and transform are removed as well, since they might get destroyed (owner changes)
				time -= Time.deltaTime;

				yield return 0;

				if (transform)
				{
					pos = transform.position;
				}
				if (go)
				{
					rot = Quaternion.AngleAxis(offset, Vector3.up) * go.transform.rotation.GetXZRotation();
				}
			}
		}

		private IEnumerator MoveToInput(float time)
		{
			Quaternion orientation = Quaternion.EulerAngles(0, -GodsCamera.instance.GetRotatedYaw(), 0);

			// Wait until the final evaluation has been done,
			// if we do that in this frame, we'd harm ourselves
			// with data we weren't supposed to read.
			yield return 0;

			while (MoveToStep(
					 this != EvilHand.MyHand
					 ? new Vector3(this.serverPosition.X, this.serverHeight, this.serverPosition.Z)
					 : this.inputHandPosition,
					 orientation,
					 time, this.toInputPhysicsMultiplierH, this.toInputPhysicsMultiplierV) == false)
			{
				// set destination again, since inputs change during the transition
				if (this == EvilHand.MyHand)
				{
					this.inputHandPosition = this.GetInputHandPosition(this.previousHandRay);
				}

				time -= Time.deltaTime;
				yield return 0;
			}
		}

		private bool MoveToStep(Vector3 position, Quaternion orientation, float time, float physicHorizontal, float physicVertical)
		{
			LoggingBase<Object>.Assert(this, !(position).AnyNaN(), "MoveToStep has position NaN; see issue #2534");
			Vector3 oldPosition = transform.position;
			Quaternion oldOrientation = transform.rotation;
			// The blend factor is the share of the remaining time this frame covers, clamped to
			// 0..1. With 0.125s left and a 0.025s frame it is 0.2, so 20% of the remaining
			// distance is covered. Time at or below zero makes it 1 and snaps to the target.
			float mix = Mathf.Clamp01(Time.deltaTime / time);

			Vector3 posDelta = (position - oldPosition) * mix;
			Quaternion newOrient = Quaternion.Slerp(oldOrientation, orientation, mix);

			transform.position += posDelta;
			LoggingBase<Object>.Assert(this, !(transform.position).AnyNaN(), "hand has position NaN; see issue #2534");
			SetRotation(newOrient);

			// Provide position changes to the physics sim of
			// the hand so that pickups slide with the natural
			// velocity.
			simulatorInstance.transform.position += posDelta.CmpMultiply(new Vector3(physicHorizontal, physicVertical, physicHorizontal));
			LoggingBase<Object>.Assert(this, !(transform.position).AnyNaN(), "hand has position NaN; see issue #2534");
			LoggingBase<Object>.Assert(this, !(simulatorInstance.transform.position).AnyNaN(), "simulatorInstance has position NaN; see issue #2534");

			// Done once a single frame would cover all remaining time; callers subtract deltaTime
			// after each false return.
			return (Time.deltaTime >= time);
		}

		/// Search pickables, object inside dungeon wall pickable only.
		private GameObject FindBestPickable()
		{
			int pickupTypeMask = 0;
			if (this.carriedObjects.Count > 0)
			{
				// Each pickup type maps to one bit; once something is carried, only objects of the
				// same type as the first carried one qualify.
				pickupTypeMask = 1 << (byte)this.carriedObjects[0].pickupType;
			}

			// With empty hands, the first passes accept only the type in bit 0.
			int fallbackMask = pickupTypeMask == 0 ? 0x1 : pickupTypeMask;

			for (int i = 0; i < Picking.instance.AllSelectablesUnderMouse.Count; i++)
			{
				if (IsMyPickable(Picking.instance.AllSelectablesUnderMouse[i], fallbackMask))
				{
					return Picking.instance.AllSelectablesUnderMouse[i];
				}
			}

			for (int i = 0; i < Picking.instance.AllBigSelectablesUnderMouse.Count; i++)
			{
				// The first pass over big selectables skips objects whose spawn index is 0, so
				// those are only taken in the next pass.
				if (IsMyPickable(Picking.instance.AllBigSelectablesUnderMouse[i], fallbackMask, true))
				{
					return Picking.instance.AllBigSelectablesUnderMouse[i];
				}
			}

			for (int i = 0; i < Picking.instance.AllBigSelectablesUnderMouse.Count; i++)
			{
				if (IsMyPickable(Picking.instance.AllBigSelectablesUnderMouse[i], fallbackMask))
				{
					return Picking.instance.AllBigSelectablesUnderMouse[i];
				}
			}

			// we must pickup this creature, because it is covered by a footprint
			int canTakeMask = pickupTypeMask == 0 ? 0xfc : pickupTypeMask; // all but one are core type, and that one has been maybe already selected as carried
			for (int i = 0; i < Picking.instance.AllSelectablesUnderMouse.Count; i++)
			{
				if (IsMyPickable(Picking.instance.AllSelectablesUnderMouse[i], canTakeMask))
				{
					return Picking.instance.AllSelectablesUnderMouse[i];
				}
			}

			for (int i = 0; i < Picking.instance.AllSelectablesUnderMouse.Count; i++)
			{
				if (Picking.instance.AllSelectablesUnderMouse[i] == null)
				{
					continue;
				}

				EvilHandInteractableClient eic = Picking.instance.AllSelectablesUnderMouse[i].GetComponent<EvilHandInteractableClient>();
				if (eic != null && eic.RightClick)
				{
					return Picking.instance.AllSelectablesUnderMouse[i];
				}
			}

			if (this.digMode != null && this.digMode.isActive && this.digMode.IsTileHovered)
			{
				return null;
			}
			if (RoomClient.Get(Picking.instance.tileFloorUnderMouse) != null)  // Is something build on the floor tile...
			{
				return null;
			}

			// While carrying, the plain selectable under the pointer is returned only if its
			// pickup type differs from the carried one.
			if (pickupTypeMask != 0)
			{
				GameObject go = Picking.instance.selectableUnderMouse;
				if (go != null)
				{
					EvilHandPickupClient ehpc = go.GetComponent<EvilHandPickupClient>();
					if (ehpc != null && ehpc.pickupType != this.carriedObjects[0].pickupType)
					{
						return Picking.instance.selectableUnderMouse;
					}
				}
				return null;
			}

			return Picking.instance.selectableUnderMouse;
		}

		private bool IsMyPickable(GameObject go, int pickupTypeMask, bool noWorker = false)
		{
			if (go == null)
			{
				return false;
			}
			EntityReference er = go.GetComponent<EntityReference>();
			if (er == null)
			{
				return false;
			}
			if (er.Owner != OwnerClient.Myself)
			{
				return false;
			}
			EvilHandPickupClient ehpc = go.GetComponent<EvilHandPickupClient>();
			if (ehpc == null || !ehpc.IsPickupPossible() || (1 << ((byte)ehpc.pickupType) & pickupTypeMask) == 0)
			{
				return false;
			}
			if (noWorker)
			{
				CommonBrainDataClient cbd = go.GetComponent<CommonBrainDataClient>();
				if (cbd != null && cbd.MonsterSpawnIndex == 0)
				{
					return false;
				}
			}
			return true;
		}


		/// <summary>
		/// Kludge for pressure plates. The assumption here is that the player stays at the same position as the trap EvilHand will set the new position. This probably is wrong ....
		/// </summary>
		public void SynchPositionToServer()
		{
			RServerEvilHand.SetPosition(MyHand, this.inputHandPosition.ToPos(), this.inputHandPosition.y);
		}

		private Vector2 inputPositionVP;
		public float lastTimeInputPositionMoved;
		private Vector3 dropWalkablePosition;

		private Vector3 GetInputHandPosition(Ray ray)
		{
			this.previousHandRay = ray;
			Vector3 pickPosition = Picking.instance.positionTopUnderMouse;

			if (pickPosition != Vector3.zero)
			{
				// Find the intersection of the user ray with the inverted ray from the camera offset,
				// in order to make the hand _interact_ with all elements that sit for longer distances
				// from the camera.

				float intersectY, lambda;
				Vector3 cameraPosition = GodsCamera.instance.transform.position;
				// Hand plane height is camera height minus an offset lerped by zoom. With defaults
				// 4 and 8 and zoom 0.5 the offset is 6, so a camera at y=30 gives a plane at y=24.
				intersectY = cameraPosition.y - Mathf.Lerp(myHandCameraHeightOffsetNear, myHandCameraHeightOffsetFar, GodsCamera.instance.ZoomPercentage);
				// Lambda is how far to step back along the ray from the pick point to reach the
				// hand plane. A ray with direction.y of zero would divide by zero here.
				lambda = (pickPosition.y - intersectY) / ray.direction.y;

				// When nothing is under the pointer (zero position), the last computed position is
				// kept, so the hand stays put instead of snapping to the origin.
				this.previousPickPosition = pickPosition - ray.direction * lambda;
			}

			return PickToHandPosition(this.previousPickPosition);
		}

		private Vector3 PickToHandPosition(Vector3 pickPosition)
		{
			Vector3 totalRelativPositionOffset = Vector3.zero;
			int positionCounter = 0;

			if (HandPickingUpOrCarrying())
			{
				if (this.hotspotPick != null)
				{
					totalRelativPositionOffset += this.hotspotPick.position;
					positionCounter++;
				}

				if (this.hotspotPick2 != null)
				{
					totalRelativPositionOffset += this.hotspotPick2.position;
					positionCounter++;
				}
			}
			else
			{
				if (this.hotspot != null)
				{
					totalRelativPositionOffset += this.hotspot.position;
					positionCounter++;
				}

				if (this.hotspot2 != null)
				{
					totalRelativPositionOffset += this.hotspot2.position;
					positionCounter++;
				}
			}
			if (positionCounter == 0)
			{
				return pickPosition;
			}

			// Offset is the averaged hotspot position relative to the hand pivot; subtracting it
			// puts the hotspot, not the pivot, on the pick point. Example: hotspot at (10,2,5),
			// hand at (9,0,5) gives offset (1,2,0), so a pick point of (4,0,4) yields a hand
			// position of (3,-2,4).
			Vector3 relativPositionOffset = totalRelativPositionOffset / (float)positionCounter - this.transform.position;
			return pickPosition - relativPositionOffset;
		}

		// Set rune so that it appears on finger nail
		public void SetRune(EvilHandRunes rune)
		{
			if (this.meshRenderer)
			{
				this.meshRenderer.GetPropertyBlock(this.propertyBlock);
				// The rune index is passed to the shader as a float.
				this.propertyBlock.SetFloat(MaterialProperties.runeNumber.nameId, (float)rune);
				this.meshRenderer.SetPropertyBlock(this.propertyBlock);
			}
		}
		public void SetRuneColor(Color color)
		{
			if (this.meshRenderer)
			{
				this.meshRenderer.GetPropertyBlock(this.propertyBlock);
				this.propertyBlock.SetColor(MaterialProperties.runeColor.nameId, color);
				this.meshRenderer.SetPropertyBlock(this.propertyBlock);
			}
		}

		private Seltalia.Shared.OwnerEn owner
		{
			get
			{
				// Adds an EntityReference when none exists, so reading owner never returns null.
				return this.gameObject.GetOrAddComponent<EntityReference>().Owner;
			}
		}

		public void Slap()
		{
			this.sageController.Slap();
		}

		public bool HandPickingUpOrCarrying()
		{
			return (this.carriedObjects.Count >= 1) || this.inPickup;
		}
		public bool HandBlocked()
		{
			BuildRoomMode buildRoomMode = EvilInputManager.instance.Get<BuildRoomMode>();
			if (buildRoomMode != null)
			{
				if (buildRoomMode.isActive)
				{
					return true;
				}
			}

			if (this.digMode != null)
			{
				if (this.digMode.IsMarkingDigTiles)
				{
					return true;
				}
			}

			FillTileInputMode fillTileInputMode = EvilInputManager.instance.Get<FillTileInputMode>();
			if (fillTileInputMode != null)
			{
				if (fillTileInputMode.isActive)
				{
					return true;
				}
			}

			return false;
		}

		private void UpdateEvilHandIsNear()
		{
			// Near reactions are only sent within 3s of the last pointer movement.
			if (this.lastTimeInputPositionMoved + 3.0f < Time.time)
			{
				return;
			}
			for (int i = 0; i < Picking.instance.AllBigSelectablesUnderMouse.Count; i++)
			{
				EvilHandPickupClient epc = Picking.instance.AllBigSelectablesUnderMouse[i] ? Picking.instance.AllBigSelectablesUnderMouse[i].GetComponent<EvilHandPickupClient>() : null;
				if (epc == null || !epc.reactToEvilHandIsNear)
				{
					continue;
				}
				var combat = Picking.instance.AllBigSelectablesUnderMouse[i].GetComponent<CombatClient>();
				if (combat != null && !combat.Alive)
				{
					continue;
				}
				// Each hovered object is throttled to one check per 0.5s.
				if (epc.nextEvilHandIsNearRpcTime < Time.time) // check for every cycle
				{
					// Only send a reaction if there was more than 400ms without a hover to prevent spamming by just hovering over monsterswarms.
					// 0.5 incase of packet loss
					if (epc.nextEvilHandIsNearRpcTime + 0.4f > Time.time)
					{
						LoggingBase<Object>.Assert(Picking.instance.AllBigSelectablesUnderMouse[i], !(UtilsClient.GetServerEntityId(Picking.instance.AllBigSelectablesUnderMouse[i]) == 0), "selectable object without entity id");

						REvilHandPickup.EvilHandIsNear(Picking.instance.AllBigSelectablesUnderMouse[i]);
						ThoughtBubbleProvider tbp = Picking.instance.AllBigSelectablesUnderMouse[i].GetComponent<ThoughtBubbleProvider>();
						if (tbp != null)
						{
							tbp.ShowActivity();
						}
					}

					epc.nextEvilHandIsNearRpcTime = Time.time + 0.5f;
				}
			}
		}

		private Dictionary<GameObject, float> lastSeenForEvilHandIsNear = new Dictionary<GameObject, float>();

		EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
		{
			get
			{
				return this._Debug_Updater;
			}
			set
			{
				this._Debug_Updater = value;
			}
		}
	}
}
