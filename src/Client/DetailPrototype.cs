using UnityEngine;

namespace Seltalia.Client {
	/// <summary>
	/// Describes one kind of terrain detail and keeps the asset name in step with its model or
	/// texture, so the name tracks whichever source UseGameObject selects.
	/// </summary>
	public class DetailPrototype : ScriptableObject {
		/// <summary>
		/// Not serialized, so it is false again after every reload and Init runs once per enable.
		/// </summary>
		[System.NonSerialized]
		private bool initialized;

		[SerializeField]
		private float windStrength = 1f;

		[SerializeField]
		private Color healthyColor = Color.white;

		[SerializeField]
		private Color dryColor;

		[SerializeField]
		private float maxHeight = 1f;

		[SerializeField]
		private float maxWidth = 1f;

		[SerializeField]
		private float minHeight = 1f;

		[SerializeField]
		private float minWidth = 1f;

		[SerializeField]
		private float density = 2f;

		[SerializeField]
		private GameObject gameObject;

		[SerializeField]
		private Texture2D texture;

		[SerializeField]
		private bool useGameObject;

		[SerializeField]
		private bool distanceSort;

		/// <summary>
		/// Every setter goes through SetDirty, which renames the asset before marking it changed;
		/// writing a field directly skips the rename.
		/// </summary>
		public float WindStrength {
			get {
				return this.windStrength;
			}
			set {
				this.windStrength = value;
				this.SetDirty();
			}
		}

		private Color DryColor {
			get {
				return this.dryColor;
			}
			set {
				this.dryColor = value;
				this.SetDirty();
			}
		}

		public Color HealthyColor {
			get {
				return this.healthyColor;
			}
			set {
				this.healthyColor = value;
				this.SetDirty();
			}
		}

		public float MaxHeight {
			get {
				return this.maxHeight;
			}
			set {
				this.maxHeight = value;
				this.SetDirty();
			}
		}

		public float MaxWidth {
			get {
				return this.maxWidth;
			}
			set {
				this.maxWidth = value;
				this.SetDirty();
			}
		}

		public float MinHeight {
			get {
				return this.minHeight;
			}
			set {
				this.minHeight = value;
				this.SetDirty();
			}
		}

		public float MinWidth {
			get {
				return this.minWidth;
			}
			set {
				this.minWidth = value;
				this.SetDirty();
			}
		}

		public float Density {
			get {
				return this.density;
			}
			set {
				this.density = value;
				this.SetDirty();
			}
		}

		public GameObject GameObject {
			get {
				return this.gameObject;
			}
			set {
				this.gameObject = value;
				this.SetDirty();
			}
		}

		public Texture2D Texture {
			get {
				return this.texture;
			}
			set {
				this.texture = value;
				this.SetDirty();
			}
		}

		public bool UseGameObject {
			get {
				return this.useGameObject;
			}
			set {
				this.useGameObject = value;
				this.SetDirty();
			}
		}

		public bool DistanceSort {
			get {
				return this.distanceSort;
			}
			set {
				this.distanceSort = value;
				this.SetDirty();
			}
		}

		private void OnEnable () {
			this.Init();
		}

		private void OnDisable () {
			this.DeInit();
		}

		/// <summary>
		/// Idempotent: a second call before DeInit does nothing, so calling it by hand as well as
		/// from OnEnable is harmless.
		/// </summary>
		public void Init () {
			if(this.initialized) {
				return;
			}

			this.initialized = true;

			this.UpdateName();
		}

		public void DeInit () {
			if(!this.initialized) {
				return;
			}

			this.initialized = false;
		}

		private void SetDirty () {
			this.UpdateName();
#if UNITY_EDITOR
			UnityEditor.EditorUtility.SetDirty(this);
#endif
		}

		private void UpdateName () {
			// Only the source chosen by UseGameObject counts; the other may be set and is ignored
			// for naming.
			Object prefab = this.UseGameObject ? (Object)this.GameObject : this.Texture;
			// A missing source still gives a name, for example "Prototype null".
			string name = "Prototype " + (prefab != null ? prefab.name : "null");

			// Renaming and dirtying only on a real change avoids marking the asset modified on
			// every enable or validate.
			if(this.name != name) {
				this.name = name;
				UtilsClient.RobustSetDirty(this);
			}
		}

		private void OnValidate () {
			this.UpdateName();
		}
	}
}
