using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Reflection;
using Seltalia.Client;
using Seltalia.Shared;

namespace Seltalia.Client
{

	[AttributeUsage( AttributeTargets.Class )]
	public class UpdateOnShutdown : Attribute { }


	///<summary>
	///Higher values get updated/executed earlier
	///<para>This attribute should be used on IEvilUpdate, IEvilUpdateTransformChanged and IEvilUpdateCulled</para>
	///</summary>
	[AttributeUsage( AttributeTargets.Class )]
	public class UpdatePriority : Attribute
	{
		public UpdatePriority( int priority )
		{
			this.priority = priority;
		}

		public int priority;
	}

	[AttributeUsage( AttributeTargets.Class )]
	public class UpdateSpread : Attribute
	{
		public int spread = 1;

		public UpdateSpread( int spread )
		{
			this.spread = spread;
		}
	}

	public abstract class EvilBehaviour : UnityEngine.MonoBehaviour, IValidatableObject
	{
		//@NOTE: There is no local property which indicates whether client entity was created/initialized or not at this moment,
		//in client Awake is reused as client entity initialization callback (replacement for Init), so if client tries to access networked unitialized component,
		//then everything fails. Also Awake in this implementation is called at the time of instantion of MonoBehaviour on client, whereas on server when client entity initialization is finished.

		public bool HasServerComponent( ushort compSynchID ) { return NOMClient.Instance.HasComponent( UtilsClient.GetServerEntityId( this ), compSynchID ); }

		[System.NonSerialized]
		bool evilBehaviourWasEnabled;
		bool evilBehaviourWasStarted;
		[System.NonSerialized]  //Unity will complain about it not being serializable before 4.5
		bool wantsUpdate = true;

		static bool firstInitDone = false;
		static bool updateRegistered = false;

		static List<EvilBehaviour> scriptExecutionOrderHack = new List<EvilBehaviour>();
		protected virtual bool DeinitializationOnShutdown { get { return true; } }


		//EXECUTION
		protected virtual void OnEvilEnable() { }
		protected virtual void OnEvilDisable() { }

		public bool WasEnabled { get { return evilBehaviourWasEnabled; } }

		/// <summary>
		/// True between DepInitializer's OnDepEnabled and OnDepDisabled of an IDepInitialized behaviour.
		/// </summary>
		public bool WasDepEnabled { get; internal set; }

		// The log calls of the behaviours, with the behaviour or another object as context.
		protected static void Assert(bool condition) { LoggingBase<UnityEngine.Object>.Assert(condition); }
		protected static void Assert(bool condition, string message, params object[] args) { LoggingBase<UnityEngine.Object>.Assert(condition, message, args); }
		protected static void Assert(UnityEngine.Object context, bool condition, string message, params object[] args) { LoggingBase<UnityEngine.Object>.Assert(context, condition, message, args); }
		protected static void Fail(string message, params object[] args) { LoggingBase<UnityEngine.Object>.Fail(message, args); }
		protected static void Fail(UnityEngine.Object context, string message, params object[] args) { LoggingBase<UnityEngine.Object>.Fail(context, message, args); }
		protected static void Error(string message, params object[] args) { LoggingBase<UnityEngine.Object>.Error(message, args); }
		protected static void Error(UnityEngine.Object context, string message, params object[] args) { LoggingBase<UnityEngine.Object>.Error(context, message, args); }
		protected static void Error(Exception exception) { LoggingBase<UnityEngine.Object>.Error(exception); }
		protected static void Error(UnityEngine.Object context, Exception exception) { LoggingBase<UnityEngine.Object>.Error(context, exception); }
		protected static void Warn(string message, params object[] args) { LoggingBase<UnityEngine.Object>.Warn(message, args); }
		protected static void Warn(UnityEngine.Object context, string message, params object[] args) { LoggingBase<UnityEngine.Object>.Warn(context, message, args); }
		protected static void Info(string message, params object[] args) { LoggingBase<UnityEngine.Object>.Info(message, args); }
		protected static void Info(UnityEngine.Object context, string message, params object[] args) { LoggingBase<UnityEngine.Object>.Info(context, message, args); }
		protected static void NetworkError(object context, string message, params object[] args) { LoggingBase<UnityEngine.Object>.NetworkError(context, message, args); }
		protected static void SoundInfo(string message, params object[] args) { LoggingBase<UnityEngine.Object>.Info(false, LogModuleEn.Sound, null, message, args); }

		protected void Start()
		{
			// In the editor, Start can run before play mode really begins; leaving early keeps
			// evilBehaviourWasStarted false, so no update is registered yet.
			if( !Application.isPlaying && UnityEditor.EditorApplication.isPlayingOrWillChangePlaymode )
			{
				//start comes when user selected offline scene and then entered play mode (in unity editor it's started immediattely, not when real app starts (This causes initialization of editor mode instances as well))
				//if we are in play mode, we don't want the construction of the instances happening immediattely
				return;
			}
			evilBehaviourWasStarted = true;

			// wantsUpdate starts true and is cleared by UnregisterUpdate, so an object disabled
			// before Start is not registered here.
			if( wantsUpdate )
			{
				RegisterUpdate();
			}

			EvilStart();
		}

		protected void Awake()
		{

			// Set before the editor check, so once any Awake has run, later OnEnable calls enable
			// directly instead of waiting in the deferred list.
			firstInitDone = true;

			if( !Application.isPlaying && UnityEditor.EditorApplication.isPlayingOrWillChangePlaymode )
			{
				//awake comes when user selected offline scene and then entered play mode (in unity editor it's awaken immediattely, not when real app starts)
				//if we are in play mode, we don't want the construction of the instances happening immediattely
				return;
			}

			EvilAwake();
		}

		private bool ShouldDeinit()
		{
			// Outside shutdown this is always true; during shutdown, subclasses can return false
			// from DeinitializationOnShutdown to skip teardown callbacks.
			return !UtilsClient.IsServerShuttingDown || DeinitializationOnShutdown;
		}


		protected void OnDestroy()
		{
			if( ShouldDeinit() )
				EvilDestroy();
		}


		//Note: Can't use InitializeOnLoad as this is hit before this static constructor is called and dependencies on other EvilBehaviour don't get fulfilled.
		//So we need to collect and sort after one frame
		static void LazyObjectInit()
		{
			UnityEditor.EditorApplication.update -= LazyObjectInit;

			//We guarantee that if the first init callback was called the order will be correct
			//see http://docs.unity3d.com/ScriptReference/Callbacks.html
			firstInitDone = true;

			// Deferred behaviours are enabled in the project's script execution order, which the
			// editor reports only after load.
			scriptExecutionOrderHack.Sort( SortByScriptExecutionOrder );

			// Entries can be destroyed while they wait; Unity's null check skips those.
			for( int a = 0; a < scriptExecutionOrderHack.Count; ++a )
				if( scriptExecutionOrderHack[ a ] != null )
					scriptExecutionOrderHack[ a ].DoEnable();
			scriptExecutionOrderHack.Clear();
		}


		protected void OnEnable()
		{
			// Before the first Awake, and outside play mode, enabling is deferred to the next
			// editor update so it can be sorted.
			if( !firstInitDone && !UnityEditor.EditorApplication.isPlayingOrWillChangePlaymode )
			{
				if( !updateRegistered )
				{
					UnityEditor.EditorApplication.update += LazyObjectInit;
					updateRegistered = true;
				}

				//This allows us to sort all MonoBehaviours (that were enabled at startup) after they have been enabled
				//We need to track all behaviours until we have checked all MonoBehaviours's
				scriptExecutionOrderHack.Add( this );
				return;
			}
			DoEnable();
		}


		void DoEnable()
		{
			if( !Application.isPlaying && UnityEditor.EditorApplication.isPlayingOrWillChangePlaymode )
			{
				//enable comes when user selected offline scene and then entered play mode (in unity editor it's enabled immediattely, not when real app starts)
				//if we are in play mode, we don't want the construction of the instances happening immediattely
				return;
			}
			evilBehaviourWasEnabled = true;

			RegisterUpdate();

			UnityEngine.Profiler.BeginSample( GetType().Name );
			OnEvilEnable();
			UnityEngine.Profiler.EndSample();
		}

		protected void OnDisable()
		{
			// Ignores OnDisable when the matching DoEnable returned early, so OnEvilDisable always
			// pairs with OnEvilEnable.
			if( !evilBehaviourWasEnabled )
				return;
			evilBehaviourWasEnabled = false;

			// Unregistration always happens; only the OnEvilDisable callback is skipped during
			// shutdown.
			UnregisterUpdate();

			if( ShouldDeinit() )
			{
				UnityEngine.Profiler.BeginSample( GetType().Name );
				OnEvilDisable();
				UnityEngine.Profiler.EndSample();
			}
		}

		protected virtual void EvilStart() { }
		protected virtual void EvilAwake() { }
		protected virtual void EvilDestroy() { }


		//EVIL UPDATE
		protected void RegisterUpdate()
		{
			if( !( this is IEvilUpdateBase ) )
				return;

			wantsUpdate = true;
			// wantsUpdate is stored first so that Start can register later; both Start and enable
			// must have happened before the object is added.
			if( !evilBehaviourWasStarted )
				return;

			if( !evilBehaviourWasEnabled )
				return;

			Profiler.BeginSample( "RegisterUpdate", this );
			try
			{
				// Types with ExecuteInEditMode go to the edit mode updater only when not playing;
				// this choice must match the one in UnregisterUpdate.
				var evilUpdaterInstance = Application.isPlaying || GetType().GetCustomAttribute<ExecuteInEditMode>() == null
					? AppGlobals.EvilBehaviourUpdater
					: AppGlobals.EvilBehaviourUpdaterEditMode;
				evilUpdaterInstance.Add( this );
			}
			finally
			{
				Profiler.EndSample();
			}
		}

		public EvilBehaviourUpdater _Debug_Updater { get; set; }

		protected void UnregisterUpdate()
		{
			if( !( this is IEvilUpdateBase ) )
				return;

			wantsUpdate = false;

			Profiler.BeginSample( "UnregisterUpdate", this );
			try
			{
				// The updaters may already be gone when objects are torn down, so removal is
				// skipped.
				if( !AppGlobals.HasInstance() )  //Unity can delete gameObjects before they can unregister OR a server shuts down
					return;

				var evilUpdaterInstance = Application.isPlaying || this.GetType().GetCustomAttribute<ExecuteInEditMode>() == null
					? AppGlobals.EvilBehaviourUpdater
					: AppGlobals.EvilBehaviourUpdaterEditMode;
				evilUpdaterInstance.Remove( this );
			}
			finally
			{
				Profiler.EndSample();
			}
		}

		protected void Update()
		{ }

		public static GameObject Instantiate( GameObject prefab, Transform parentToAttach )
		{
			var ret = (GameObject)Instantiate( prefab );
			ret.transform.parent = parentToAttach;
			return ret;
		}

		public static T Instantiate<T>( T prefab, Transform parentToAttach ) where T : Component
		{
			// Unlike the GameObject overload, the copy is also snapped to the parent's origin with
			// no rotation.
			var ret = Instantiate( prefab );

			var tr = ret.transform;
			tr.parent = parentToAttach;
			tr.localPosition = Vector3.zero;
			tr.localRotation = Quaternion.identity;
			return ret;
		}

		static int GetOrder( EvilBehaviour one )
		{
			// Reads the execution order the editor stores for this behaviour's script.
			return UnityEditor.MonoImporter.GetExecutionOrder( UnityEditor.MonoScript.FromMonoBehaviour( one ) );
		}

		static int SortByScriptExecutionOrder( EvilBehaviour one, EvilBehaviour two )
		{
			return GetOrder( one ).CompareTo( GetOrder( two ) );
		}
	}

	public class EvilBehaviourUpdater : MonoBehaviour
	{
		//Helps us debug whether Add and Remove were called in the correct order for each registered object
		HashSet<MonoBehaviour> currentlyRegistered = new HashSet<MonoBehaviour>();
		TypeUpdaterList<IEvilUpdate> typeUpdaters = new TypeUpdaterList<IEvilUpdate>();
		TypeUpdaterList<IEvilUpdateTransformChanged> typeUpdatersTransformChanged = new TypeUpdaterList<IEvilUpdateTransformChanged>();
		TypeUpdaterList<IEvilUpdateCulled> typeUpdatersCulled = new TypeUpdaterList<IEvilUpdateCulled>();

		IUpdater<IEvilUpdate> UpdaterFor( IEvilUpdate update )
		{
			var typeToLookFor = update.GetType();

			IUpdater<IEvilUpdate> updater;
			if( typeUpdaters.TryGet( typeToLookFor, out updater ) )
				return updater;

			// One updater per concrete type; the generic is built by reflection, so the registered
			// type must meet the constraints of Updater<T>.
			var updaterType = typeof( Updater<> ).MakeGenericType( typeToLookFor );
			var newUpdater = Activator.CreateInstance( updaterType ) as IUpdater<IEvilUpdate>;
			typeUpdaters.Add( new UpdaterEntry<IUpdater<IEvilUpdate>>()
			{
				forType = typeToLookFor,
				updater = newUpdater
			} );

			return newUpdater;
		}
		IUpdater<IEvilUpdateTransformChanged> UpdaterFor( IEvilUpdateTransformChanged update )
		{
			var typeToLookFor = update.GetType();

			IUpdater<IEvilUpdateTransformChanged> updater;
			if( typeUpdatersTransformChanged.TryGet( typeToLookFor, out updater ) )
				return updater;

			var updaterType = typeof( UpdaterTransformChanged<> ).MakeGenericType( typeToLookFor );
			var newUpdater = Activator.CreateInstance( updaterType ) as IUpdater<IEvilUpdateTransformChanged>;
			typeUpdatersTransformChanged.Add( new UpdaterEntry<IUpdater<IEvilUpdateTransformChanged>>()
			{
				forType = typeToLookFor,
				updater = newUpdater
			} );

			return newUpdater;
		}
		IUpdater<IEvilUpdateCulled> UpdaterFor( IEvilUpdateCulled update )
		{
			var typeToLookFor = update.GetType();

			IUpdater<IEvilUpdateCulled> updater;
			if( typeUpdatersCulled.TryGet( typeToLookFor, out updater ) )
				return updater;

			var updaterType = typeof( UpdaterCulled<> ).MakeGenericType( typeToLookFor );
			var newUpdater = Activator.CreateInstance( updaterType ) as IUpdater<IEvilUpdateCulled>;
			typeUpdatersCulled.Add( new UpdaterEntry<IUpdater<IEvilUpdateCulled>>()
			{
				forType = typeToLookFor,
				updater = newUpdater
			} );

			return newUpdater;
		}

		public void Add( MonoBehaviour update )
		{
			// A second Add for an object that is already registered does nothing, so each object
			// sits in each updater only once.
			if( !currentlyRegistered.Add( update ) )
				return;

			var evilUpdateInstance = update as IEvilUpdate;
			if( evilUpdateInstance != null )
			{
				UpdaterFor( evilUpdateInstance ).Add( evilUpdateInstance );
				evilUpdateInstance._Debug_Updater = this;
			}

			var evilUpdateTransformInstance = update as IEvilUpdateTransformChanged;
			if( evilUpdateTransformInstance != null )
			{
				UpdaterFor( evilUpdateTransformInstance ).Add( evilUpdateTransformInstance );
				evilUpdateTransformInstance._Debug_Updater = this;
			}

			var evilUpdateCulledInstance = update as IEvilUpdateCulled;
			if( evilUpdateCulledInstance != null )
			{
				UpdaterFor( evilUpdateCulledInstance ).Add( evilUpdateCulledInstance );
				evilUpdateCulledInstance._Debug_Updater = this;
			}
		}
		public void Remove( MonoBehaviour update )
		{
			// Removing an object that was never added is ignored here, so only a mismatch inside
			// an updater is logged.
			if( !currentlyRegistered.Remove( update ) )
				return;

			var evilUpdateInstance = update as IEvilUpdate;
			if( evilUpdateInstance != null )
			{
				if( !UpdaterFor( evilUpdateInstance ).Remove( evilUpdateInstance ) )
					Debug.LogError( "EvilBehaviourUpdate Remove called for component that was not added before " + update.GetType().Name, update );

				evilUpdateInstance._Debug_Updater = null;
			}

			var evilUpdateTransformInstance = update as IEvilUpdateTransformChanged;
			if( evilUpdateTransformInstance != null )
			{
				if( !UpdaterFor( evilUpdateTransformInstance ).Remove( evilUpdateTransformInstance ) )
					Debug.LogError( "EvilBehaviourUpdate Remove called for component that was not added before: " + update.GetType().Name, update );
				evilUpdateTransformInstance._Debug_Updater = null;
			}

			var evilUpdateCulledInstance = update as IEvilUpdateCulled;
			if( evilUpdateCulledInstance != null )
			{
				if( !UpdaterFor( evilUpdateCulledInstance ).Remove( evilUpdateCulledInstance ) )
					Debug.LogError( "EvilBehaviourUpdate Remove called for component that was not added before " + update.GetType().Name, update );
				evilUpdateCulledInstance._Debug_Updater = null;
			}
		}

		private void Update()
		{
			// Plain updates run first, then culled, then transform-changed ones; within each group
			// updaters run by priority.
			Update( typeUpdaters );
			Update( typeUpdatersCulled );
			Update( typeUpdatersTransformChanged );
		}

		public void OnServerShutdownBegins()
		{
			// Copied first because Remove changes currentlyRegistered while this loop runs.
			var shutdownRemoveList = new List<MonoBehaviour>( currentlyRegistered );
			for( var updateListIndex = 0; updateListIndex < shutdownRemoveList.Count; ++updateListIndex )
			{
				var update = shutdownRemoveList[ updateListIndex ];

				// Avoid deleted local skybox attached to camera, this would lead to rendering black screen until next setup.
				if( update.hideFlags.IsFlagSet( HideFlags.DontSaveInBuild ) )
					continue;

				// Types marked UpdateOnShutdown also stay registered during shutdown.
				if( update.GetType().GetCustomAttribute<UpdateOnShutdown>() != null )
					continue;

				Remove( update );
			}
		}

		void Update<T>( TypeUpdaterList<T> updaters ) where T : class
		{
			if( updaters == null )
				return;

			// Updaters created during Add are only pending until now, so an updater for a new type
			// first runs on the frame after its first registration.
			updaters.HandlePending();

			//This cache is important as UnityEngine.Profiler.BeginSample has a negative performance impact.
			var activeUpdaters = updaters.Active;

			for( var a = 0; a < activeUpdaters.Count; a++ )
			{
				var entry = activeUpdaters[ a ];
				// All PreUpdate calls finish before any Update, so every updater has picked its
				// bucket for this frame before user code runs.
				entry.updater.PreUpdate();
			}

			for( var a = 0; a < activeUpdaters.Count; a++ )
			{
				try
				{
					// One failing updater is logged here and the loop carries on with the others;
					// the updater rethrows, so the rest of its own list is skipped this frame.
					activeUpdaters[ a ].updater.Update();
				}
				catch( Exception e )
				{
					var updater = activeUpdaters[ a ];
					LoggingBase<UnityEngine.Object>.Error( updater.updater, e );
				}
			}

			// PostUpdate runs after every updater, so transform flags are cleared only once all
			// updaters have seen them.
			for( var a = 0; a < activeUpdaters.Count; a++ )
			{
				activeUpdaters[ a ].updater.PostUpdate();
			}
		}

		public interface IUpdaterBase
		{
			void PreUpdate();
			void Update();
			void PostUpdate();
			int UpdatePriority { get; }
		}
		public interface IUpdater<T> : IUpdaterBase where T : class
		{
			void Add( T entry );
			bool Remove( T entry );
		}

		public struct UpdaterEntry<T> where T : IUpdaterBase
		{
			public Type forType;
			public T updater;
		}

		public struct UpdateEntry<T>
		{
			public T toUpdate;
			public Transform transform;
		}

		///<summary>
		///Manages updates for those MonoBehaviours that are visible
		///</summary>
		private class UpdaterCulled<T> : IUpdater<IEvilUpdateCulled> where T : MonoBehaviour, IEvilUpdateCulled
		{
			string name;
			int nextSlot;
			List<UpdateList<T>> toUpdateSpreadVisible;
			UpdateList<T> toUpdateThisFrame;
			List<T> toUpdateAll;

			public UpdaterCulled()
			{
				var typeName = typeof( T ).Name;
				name = string.Format( "Update: " + typeName );

				toUpdateSpreadVisible = new List<UpdateList<T>>();
				toUpdateSpreadVisible.Add( new UpdateList<T>() );

				toUpdateAll = new List<T>();

				var updatePriority = typeof( T ).GetCustomAttribute<UpdatePriority>();
				UpdatePriority = typeName.EndsWith( "UI" ) ? -100 : 0;
				UpdatePriority = updatePriority != null ? updatePriority.priority : UpdatePriority;


				// Culled updaters are built with a spread of 1 and never read UpdateSpread, so
				// they keep a single bucket and every visible entry runs each frame.
				SetSpreadInterval( 1 );
			}
			public int UpdatePriority { get; private set; }



			void SetNoSpread()
			{
				// Walks backwards so RemoveAt does not shift the buckets still to be merged;
				// bucket 0 is always kept.
				for( var a = toUpdateSpreadVisible.Count - 1; a >= 1; a-- )
				{
					//move all objects to the first list
					toUpdateSpreadVisible[ a ].StartIteration();
					while( toUpdateSpreadVisible[ a ].MoveNext() )
						toUpdateSpreadVisible[ 0 ].Add( toUpdateSpreadVisible[ a ].Current );
					toUpdateSpreadVisible.RemoveAt( a );
				}
			}
			void SetSpreadInterval( int frameCount )
			{
				SetNoSpread();

				//no spread, 1 interval (1 is the special case)
				if( frameCount <= 1 )
					return;

				//add all to a new list, then we fill the first and all others up to the needed count.
				var oldList = toUpdateSpreadVisible[ 0 ];
				toUpdateSpreadVisible[ 0 ] = new UpdateList<T>();

				// Buckets added here start empty; the loop below refills all of them from oldList,
				// including the new bucket 0.
				while( toUpdateSpreadVisible.Count < frameCount )
					toUpdateSpreadVisible.Add( new UpdateList<T>() );

				var count = 0;
				oldList.StartIteration();
				while( oldList.MoveNext() )
				{
					// Entries are dealt in order, so 7 entries over 3 frames give buckets of sizes
					// 3, 2 and 2.
					toUpdateSpreadVisible[ count % frameCount ].Add( oldList.Current );
					count++;
				}
			}

			public void PreUpdate()
			{
				// Picks which spread bucket runs this frame; with 3 buckets, frame 10 runs bucket
				// 1 and frame 11 runs bucket 2, so each entry is updated once every 3 frames.
				var slot = UnityEngine.Time.frameCount % toUpdateSpreadVisible.Count;
				toUpdateThisFrame = toUpdateSpreadVisible[ slot ];
				toUpdateThisFrame.StartIteration();
			}
			public void Update()
			{
				UnityEngine.Profiler.BeginSample( name );
				while( toUpdateThisFrame.MoveNext() )
				{
					try
					{
						toUpdateThisFrame.Current.EvilUpdateCulled();
					}
					catch( Exception e )
					{
						LoggingBase<UnityEngine.Object>.Error( toUpdateThisFrame.Current, e );
						throw e;
					}
				}
				UnityEngine.Profiler.EndSample();
			}
			public void PostUpdate()
			{ }

			public void Add( IEvilUpdateCulled entry )
			{
				var asT = entry as T;

				//Add to list of all
				toUpdateAll.Add( asT );

				//Track Culled
				RegisterRendererUpdates( asT );
			}

			public bool Remove( IEvilUpdateCulled entry )
			{
				var asT = entry as T;

				// Entries are matched from the end, and RemoveAtUnsorted may change the order of
				// the list of all entries.
				var index = toUpdateAll.WorkingLastIndexOf( asT );
				if( index >= 0 )
				{
					toUpdateAll.RemoveAtUnsorted( index );
					UnregisterRendererUpdates( asT );
					return true;
				}
				return false;
			}

			void RegisterRendererUpdates( T entry )
			{
				var watcher = UtilsClient.GetOrAddComponent<RendererWatcher>( entry );
				watcher.onBecameVisible += OnRendererWatcherBecameVisible;
				watcher.onBecameInvisible += OnRendererWatcherBecameInvisible;
			}
			void UnregisterRendererUpdates( T entry )
			{
				var watcher = entry.GetComponent<RendererWatcher>();
				if( watcher != null )
				{
					watcher.onBecameVisible -= OnRendererWatcherBecameVisible;
					watcher.onBecameInvisible -= OnRendererWatcherBecameInvisible;
					// Also drops the entry from its visible bucket; BecameInvisible is called only
					// if it was actually in a bucket.
					OnEntryBecameInvisible( entry );
				}
				else
				{
					OnEntryBecameInvisible( entry );
				}
			}

			void OnRendererWatcherBecameVisible( RendererWatcher c )
			{
				for( int a = 0; a < toUpdateAll.Count; a++ )
				{
					var obj = toUpdateAll[ a ];
					// Every entry on the same GameObject as the watcher follows that watcher's
					// visibility.
					if( obj.gameObject != c.gameObject )
						continue;

					OnEntryBecameVisible( obj );
				}
			}
			void OnRendererWatcherBecameInvisible( RendererWatcher c )
			{
				for( int a = 0; a < toUpdateAll.Count; a++ )
				{
					var obj = toUpdateAll[ a ];
					if( obj.gameObject != c.gameObject )
						continue;

					OnEntryBecameInvisible( obj );
				}
			}

			void OnEntryBecameVisible( IEvilUpdateCulled entry )
			{
				// Newly visible entries are placed round robin like the plain updater, so
				// visibility changes do not pile every entry into one bucket.
				nextSlot = ( nextSlot + 1 ) % toUpdateSpreadVisible.Count;
				toUpdateSpreadVisible[ nextSlot ].Add( entry as T );
				entry.BecameVisible();
			}

			void OnEntryBecameInvisible( IEvilUpdateCulled entry )
			{
				bool removed = false;

				for( int a = 0; a < toUpdateSpreadVisible.Count; a++ )
				{
					var list = toUpdateSpreadVisible[ a ];

					var index = list.LastIndexOf( entry as T );
					if( index >= 0 )
					{
						list.RemoveAt( index );
						removed = true;
						break;
					}
				}

				// Keeps BecameInvisible paired with an earlier BecameVisible.
				if( removed )
					entry.BecameInvisible();
			}
		}

		///<summary>
		///Manages updates for those MonoBehaviours that signal they moved with IEvilUpdateTransformChanged
		///</summary>
		public class UpdaterTransformChanged<T> : IUpdater<IEvilUpdateTransformChanged> where T : MonoBehaviour, IEvilUpdateTransformChanged
		{
			string name;
			UpdateList<UpdateEntry<T>> toUpdate;
			List<UpdateEntry<T>> toReset;

			public UpdaterTransformChanged()
			{
				var typeName = typeof( T ).Name;
				name = string.Format( "Update: " + typeName );

				toUpdate = new UpdateList<UpdateEntry<T>>();
				toReset = new List<UpdateEntry<T>>();

				var updatePriority = typeof( T ).GetCustomAttribute<UpdatePriority>();
				UpdatePriority = typeName.EndsWith( "UI" ) ? -100 : 0;
				UpdatePriority = updatePriority != null ? updatePriority.priority : UpdatePriority;
			}
			public int UpdatePriority { get; private set; }


			public void PreUpdate()
			{
				toUpdate.StartIteration();
			}
			public void Update()
			{
				UnityEngine.Profiler.BeginSample( name );
				while( toUpdate.MoveNext() )
				{
					// hasChanged is also set by the engine and is reset only in PostUpdate, so an
					// entry that moved is seen in the same frame by every updater that reads it.
					if( toUpdate.Current.transform.hasChanged )
					{
						toUpdate.Current.toUpdate.EvilUpdateTransformChanged();
						toReset.Add( toUpdate.Current );
					}
				}
				UnityEngine.Profiler.EndSample();
			}
			public void PostUpdate()
			{
				// Only entries that were handled this frame are reset; hasChanged is never cleared
				// for transforms that did not change.
				foreach( var tr in toReset )
					tr.transform.hasChanged = false;
				toReset.Clear();
			}

			public void Add( IEvilUpdateTransformChanged entry )
			{
				toUpdate.Add( new UpdateEntry<T>()
				{
					toUpdate = entry as T,
					transform = ( entry as MonoBehaviour ).transform
				} );
			}
			public bool Remove( IEvilUpdateTransformChanged entry )
			{
				var index = toUpdate.LastIndexOf( entry as T, IsEqual );
				if( index >= 0 )
				{
					toUpdate.RemoveAt( index );
					return true;
				}
				return false;
			}

			public bool IsEqual( UpdateEntry<T> entry, T compare )
			{
				return ReferenceEquals( entry.toUpdate, compare );
			}
		}

		///<summary>
		///Manages updates for those MonoBehaviours that indicate every frame needs to be updated with IEvilUpdate.
		///
		///<para>
		///This is using one list per frame of the interval, kept in an array. When a call to update is issued the currently active list is selected. 
		///This is repeated for every entry in for the given interval. To make this effective the entries are distributed round robin in the lists. 
		///The interval can never be lower than 1 (every frame).
		///</para>
		///
		///<para>
		///The array has an alignment that always guarantees that the active list can be entered even after the spread amount changes. 
		///If it is increased or decreased new elements are appended to the first array entry or removed from the array and appended to the first array entry respectively.
		///</para>
		///</summary>
		private class Updater<T> : IUpdater<IEvilUpdate> where T : MonoBehaviour, IEvilUpdate
		{
			string name;
			int nextSlot;
			List<UpdateList<T>> toUpdateSpread;
			UpdateList<T> toUpdateThisFrame;

			public Updater()
			{
				var typeName = typeof( T ).Name;
				name = string.Format( "Update: " + typeName );

				toUpdateSpread = new List<UpdateList<T>>();
				toUpdateSpread.Add( new UpdateList<T>() );

				var updatePriority = typeof( T ).GetCustomAttribute<UpdatePriority>();
				UpdatePriority = typeName.EndsWith( "UI" ) ? -100 : 0;
				UpdatePriority = updatePriority != null ? updatePriority.priority : UpdatePriority;

				var updateSpread = typeof( T ).GetCustomAttribute<UpdateSpread>();
				// A spread of zero or less is raised to 1, so the modulo in PreUpdate never
				// divides by zero.
				var frameCount = updateSpread != null ? MathEx.Max( 1, updateSpread.spread ) : 1;

				SetSpreadInterval( frameCount );
			}

			public int UpdatePriority { get; private set; }

			void SetNoSpread()
			{
				for( var a = toUpdateSpread.Count - 1; a >= 1; a-- )
				{
					//move all objects to the first list
					toUpdateSpread[ a ].StartIteration();
					while( toUpdateSpread[ a ].MoveNext() )
						toUpdateSpread[ 0 ].Add( toUpdateSpread[ a ].Current );
					toUpdateSpread.RemoveAt( a );
				}
			}
			void SetSpreadInterval( int frameCount )
			{
				SetNoSpread();

				//no spread, 1 interval (1 is the special case)
				if( frameCount <= 1 )
					return;

				//add all to a new list, then we fill the first and all others up to the needed count.
				var oldList = toUpdateSpread[ 0 ];
				toUpdateSpread[ 0 ] = new UpdateList<T>();

				while( toUpdateSpread.Count < frameCount )
					toUpdateSpread.Add( new UpdateList<T>() );

				var count = 0;
				oldList.StartIteration();
				while( oldList.MoveNext() )
				{
					toUpdateSpread[ count % frameCount ].Add( oldList.Current );
					count++;
				}
			}

			public void PreUpdate()
			{
				// Same slot rule as the culled updater: with a spread of 4, frameCount 8 runs
				// bucket 0 and frameCount 9 runs bucket 1.
				var slot = UnityEngine.Time.frameCount % toUpdateSpread.Count;
				toUpdateThisFrame = toUpdateSpread[ slot ];
				toUpdateThisFrame.StartIteration();
			}
			public void Update()
			{
				UnityEngine.Profiler.BeginSample( name );
				while( toUpdateThisFrame.MoveNext() )
				{
					try
					{
						toUpdateThisFrame.Current.EvilUpdate();
					}
					catch( Exception e )
					{
						LoggingBase<UnityEngine.Object>.Error( toUpdateThisFrame.Current, e );
						throw e;
					}
				}
				UnityEngine.Profiler.EndSample();
			}
			public void PostUpdate()
			{ }

			public void Add( IEvilUpdate entry )
			{
				// Round robin placement; the slot is advanced before adding, so with 3 buckets the
				// first entries land in buckets 1, 2, 0, 1 and so on.
				nextSlot = ( nextSlot + 1 ) % toUpdateSpread.Count;
				toUpdateSpread[ nextSlot ].Add( entry as T );
			}
			public bool Remove( IEvilUpdate entry )
			{
				for( var a = 0; a < toUpdateSpread.Count; a++ )
				{
					var list = toUpdateSpread[ a ];

					var index = list.LastIndexOf( entry as T );
					if( index >= 0 )
					{
						list.RemoveAt( index );
						return true;
					}
				}
				return false;
			}
		}

		///<summary>Keeps a list of entries per Type.
		///HandlePending must be called before active is accessed per frame, this merges the pending list into the active list.
		///</summary>
		private class TypeUpdaterList<T> where T : class
		{
			List<UpdaterEntry<IUpdater<T>>> pending = new List<UpdaterEntry<IUpdater<T>>>();
			List<UpdaterEntry<IUpdater<T>>> active = new List<UpdaterEntry<IUpdater<T>>>();
			/// <summary>
			/// A new wrapper is made on every read; callers should read it once per frame.
			/// </summary>
			public ROList<UpdaterEntry<IUpdater<T>>> Active { get { return new ROList<UpdaterEntry<IUpdater<T>>>( active ); } }

			public bool TryGet( Type type, out IUpdater<T> updater )
			{
				for( var a = 0; a < active.Count; a++ )
				{
					var element = active[ a ];
					if( element.forType == type )
					{
						updater = element.updater;
						return true;
					}
				}
				// Updaters added this frame are searched too, so a second Add in the same frame
				// does not create a second updater for the same type.
				for( var a = 0; a < pending.Count; a++ )
				{
					var element = pending[ a ];
					if( element.forType == type )
					{
						updater = element.updater;
						return true;
					}
				}
				updater = null;
				return false;
			}

			public void Add( UpdaterEntry<IUpdater<T>> updater )
			{
				pending.Add( updater );
			}

			public void HandlePending()
			{
				if( pending.Count > 0 )
				{
					active.Append( pending );
					// Sorted only when new updaters arrive; priorities are fixed once an updater
					// is built.
					active.Sort( SortByPriority );
					pending.Clear();
				}
			}

			static int SortByPriority<U>( UpdaterEntry<U> one, UpdaterEntry<U> two ) where U : IUpdaterBase
			{
				// Negated so higher priorities sort first; an updater with priority 100 runs
				// before one with 0, and "UI" types default to -100 and run after both.
				return -one.updater.UpdatePriority.CompareTo( two.updater.UpdatePriority );
			}
		}

		public enum UpdatePriorities
		{
			InputMode = 100,
			GodsCamera = 99,
			Picking = 98,
			EvilHand = 97,
			Default = 0,
			UI = -100,
			TileVisualization = -900,
			StaticGeometryManager = -901,
			BucketBaker = -1000,
		}
	}
}
