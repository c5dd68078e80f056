using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Collections;
using Seltalia.Client;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Internal.Client
{

	/// <summary>
	/// Describes one member bound to a synchronized value by ID; instances sort so that, for the
	/// same derived type, field and property targets come before method callbacks.
	/// </summary>
	public class SynchFromInfo : IComparable<SynchFromInfo>{
		public readonly ushort SynchID;
		public readonly MemberInfo MemberInfo;
		public readonly Type DerivedClassType;
		public readonly bool Mandatory;

		public SynchFromInfo(SynchFromAttribute synchFromAttr, MemberInfo mi, Type derivedClassType){
			SynchID = synchFromAttr.SynchID;
			Mandatory = synchFromAttr.Mandatory;
			MemberInfo = mi;
			DerivedClassType = derivedClassType;
		}
		
		public SynchFromInfo(ushort synchID, MemberInfo mi, Type derivedClassType, bool mandatory) {
			SynchID = synchID;
			MemberInfo = mi;
			DerivedClassType = derivedClassType;
			Mandatory = mandatory;
		}

		/// <summary>
		/// Order keys are derived type name, then non-method before method, then member name,
		/// declaring type name and finally SynchID; equal on all of them returns 0.
		/// </summary>
		public int CompareTo(SynchFromInfo other) {
			if (other == null) { return 1; } 
			
			// Names are compared rather than types, so two types with the same short name in
			// different namespaces tie here and fall through to the later keys.
			int typecmp = DerivedClassType.Name.CompareTo(other.DerivedClassType.Name);
			if (typecmp != 0) { return typecmp; } // If the types are different, we just compare them, nothing else

			// They have the same derived type but could have different members that they use. 
			// This is the case when one of them is a method and the other not.
			if ( (MemberInfo is MethodInfo) && !(other.MemberInfo is MethodInfo)) { return 1; } // make other entries be before the callbacks
			if (!(MemberInfo is MethodInfo) &&  (other.MemberInfo is MethodInfo)) { return -1; } // make other entries be before the callbacks

			// If both are non-methods or both are methods we don't care, next sorting criterium:
			typecmp = MemberInfo.Name.CompareTo(other.MemberInfo.Name);
			if (typecmp != 0) { return typecmp; } // if the member infos are different, we can just compare them and return
			
			// Okay, it's the same method names now. So, we need to look at the class the MethodInfos may reside in 
			// (because the can be ambiguous in that case)
			typecmp = MemberInfo.DeclaringType.Name.CompareTo(other.MemberInfo.DeclaringType.Name);
			if (typecmp != 0) { return typecmp; } // if the declaring types are different, it's okay to not care anymore

			// This is now becoming philosophical. Assume that the precise MethodInfos are the same, all we've got left is the 
			// either the synchID (if public) or the attribute SynchID (if 'hidden'). These have priority.
			typecmp = SynchID.CompareTo(other.SynchID);
			if (typecmp != 0) { return typecmp; }

			return 0; // Alas, they are the same on all accounts, so let's see what we can do with it.
		}

	}

	/// <summary>
	/// Immutable identity of one synchronized value: its ID, its name and the client type it is
	/// stored as.
	/// </summary>
	public class SynchInfoHeader {
		public readonly ushort SynchID;
		public readonly string Name;
		public readonly Type ClientType;

		public SynchInfoHeader(ushort synchID, string synchName, Type clientType) {
			this.SynchID = synchID;
			this.Name = synchName;
			this.ClientType = clientType;
		}
	}
	
	/// <summary>
	/// Base for one synchronized value on the client; subclasses keep the current and previous
	/// value and push them into bound members and callbacks.
	/// </summary>
	public abstract class SynchInfoClient {
		public readonly SynchInfoHeader header;

		public ushort SynchID { get { return header.SynchID; } }
		public string Name { get { return header.Name; } }
		public Type ClientType { get { return header.ClientType; } }

		/// <summary>
		/// Clone shares this header, so copies keep the same ID, name and client type.
		/// </summary>
		protected SynchInfoClient(SynchInfoHeader header) { this.header = header; }

		public override string ToString() { return Name; }
		// Keep the following methods non-static, since they need to be overridden
		
		public abstract SynchInfoClient Clone();
		public abstract object RegisterSynchFrom(object clientComponent, MemberInfo memberInfo);
		public abstract void UpdatePending();
		
		public abstract void Deserialize(System.IO.BinaryReader inStream); 
		public abstract void SetSynchFrom();
		public abstract void SetSynchFrom(object compInstance, MemberInfo memberInfo);
		
		public abstract void CallCallbacks();
		public abstract void CallCallback(object callback);
		

		/// <summary>
		/// Returns null when the type name does not resolve on the client, so callers must accept a
		/// null entry for that ID.
		/// </summary>
		public static SynchInfoClient CreateSynchInfoClient(ushort synchID, string synchName, string clientTypeName) {
			return CreateSynchInfoClient(synchID, synchName, TypeUtils.Get(clientTypeName, true));
		}

		public static SynchInfoClient CreateSynchInfoClient(ushort synchID, string synchName, Type clientType) {
			SynchInfoClient synchInfo = null;

			// It was decided that it's not an error to have an ID that does not exist on the client 

			if (clientType != null) { // Allow type be null, the server might have outdated functionality, just ignore it, but keep track of the callbacks

				// Only a generic type or array that is also IEnumerable is treated as a list; a
				// non-enumerable generic takes the single-value path below.
				if ((clientType.IsGenericType || clientType.IsArray) && typeof(IEnumerable).IsAssignableFrom(clientType)) {
					Type genType = null;
					if (clientType.IsGenericType) {
						Type[] genericArguments = clientType.GetGenericArguments();
						DebugUtils.Assert(genericArguments.Length == 1, 
						                  "Do we allow more than one generic Type for an IEnumerable [Synch]? -- Ask Sam");

						// With more than one generic argument genType stays null and the value
						// is read as one plain value, as the server writes it.
						if (genericArguments.Length == 1) { // Allow generic types of only length 1
							genType = genericArguments[0];
						}
					} else { 
						if (clientType.IsArray) { genType = clientType.GetElementType(); }
					}
					if (genType == null) {
						return (SynchInfoClient) Activator.CreateInstance(typeof(SynchItemClient<>).MakeGenericType(clientType), new object[] { new SynchInfoHeader(synchID, synchName, clientType) } );
					}

					// Lists of Component or GameObject are stored as List<GameObject> so each
					// element can later be turned into the component the target field wants.
					if( genType == typeof(Component) || genType == typeof(GameObject) ) {
						// We know we want to use this special case for cross-references 
						Type changedSynchType = typeof(List<>).MakeGenericType(typeof(GameObject));
						SynchInfoHeader newHeader = new SynchInfoHeader(synchID, synchName, changedSynchType);
						synchInfo = new SynchItemIEnumerableGameObjectClient(newHeader);
					} else {
						// Here we need to check the type and instantiate what's best to handle that type
						Type changedSynchType = typeof(List<>).MakeGenericType(genType);
						SynchInfoHeader newHeader = new SynchInfoHeader(synchID, synchName, changedSynchType);

						Type scType = null;
						// Non-enum value types get the struct variant, which uses a different
						// containment test when diffing the list.
						if (genType.IsValueType && !genType.IsEnum && Nullable.GetUnderlyingType(genType) == null) {
							scType = typeof(SynchItemIEnumerableStructClient<>).MakeGenericType(genType);
						} else {
							scType = typeof(SynchItemIEnumerableClient<>).MakeGenericType(genType);
						}

						synchInfo = (SynchInfoClient) Activator.CreateInstance(scType, new object[] {newHeader} );
					}
				} else { // Neither an enumerable generic nor an array Type
					// The client Types need to be special cased first before the initializer will take the next best type
					if (clientType == typeof(Component) || clientType == typeof(GameObject)) {
						// Make a GameObject type here, extend by Component on the client end
						SynchInfoHeader newHeader = new SynchInfoHeader(synchID, synchName, typeof(GameObject));
						synchInfo = new SynchItemUnityComponentClient(newHeader);
					} else {
						SynchInfoHeader newHeader = new SynchInfoHeader(synchID, synchName, clientType);
						// Simple type should accept all else
						Type scType = typeof(SynchItemClient<>).MakeGenericType(clientType);
						synchInfo = (SynchInfoClient) Activator.CreateInstance(scType, new object[] { newHeader } );
					}
				}
			} // The client type was non-null
			return synchInfo;
		} // function CreateSynchInfoClient 
		
	} //class SynchInfoClient
	
	
	/// <summary>
	/// Holds the current and previous value of type T plus callbacks taking (old, new) and member
	/// targets written on each update.
	/// </summary>
	public class SynchItemClient<T> : SynchInfoClient {
		public T OldValue { get; protected set; }
		public T Value { get; protected set; }
		NOMClient.OnValueChangedHandler<T> callbacks;
		List<NOMClient.OnValueChangedHandler<T>> pendingCallbacks;
		
		protected List<Pair<object, MemberInfo>> synchFrom;


		public SynchItemClient(SynchInfoHeader header) : base(header) { }

		public override SynchInfoClient Clone() {
			return new SynchItemClient<T>(header);
		}
		
		/// <summary>
		/// Callbacks are only queued here; they take effect after UpdatePending, so a registration
		/// made during dispatch does not fire in that same dispatch.
		/// </summary>
		public object RegisterCallback(NOMClient.OnValueChangedHandler<T> callback) {
			if (pendingCallbacks == null) { pendingCallbacks = new List<NOMClient.OnValueChangedHandler<T>>(); }
			pendingCallbacks.Add(callback);
			
			return callback;
		}
		
		public  override void UpdatePending() {
			if (pendingCallbacks != null) {
				for(int i = 0; i < pendingCallbacks.Count; i++) { callbacks += pendingCallbacks[i]; }
				pendingCallbacks = null;
			}
		}
		
		
		/// <summary>
		/// A method with 0, 1 or 2 parameters becomes a callback and its delegate is returned as a
		/// handle; a field or property is stored, written at once with the current value, and null
		/// is returned.
		/// </summary>
		public override object RegisterSynchFrom(object clientComponent, MemberInfo memberInfo) {
			MethodInfo mi = memberInfo as MethodInfo;
			if (mi != null) {
				if (mi.GetParameters().Length == 0) {
					// CreateDelegate throws if the method does not match the delegate type
					// exactly, e.g. a one-parameter method whose parameter is not T.
					var del = (Action) Delegate.CreateDelegate(typeof(Action), clientComponent, mi);
					return RegisterCallback((T oldValue, T newValue) => del());
				}
				else if (mi.GetParameters().Length == 1 ) {
					var del = (Action<T>) Delegate.CreateDelegate(typeof(Action<T>), clientComponent, mi);
					return RegisterCallback((T oldValue, T newValue) => del(newValue));
				}
				else if (mi.GetParameters().Length == 2) {
					var del = Delegate.CreateDelegate(typeof(NOMClient.OnValueChangedHandler<T>), clientComponent, mi);
					return RegisterCallback(del as NOMClient.OnValueChangedHandler<T>);
				}
				else
				{
					// With more than two parameters nothing is registered and null is returned
					// once the assert passes.
					DebugUtils.Assert(false, "Unsupported [SynchFrom] method: {0}.{1}", memberInfo.DeclaringType, memberInfo.Name);
				}
			} else {
				if (synchFrom == null) { synchFrom = new List<Pair<object, MemberInfo>>(); }
				synchFrom.Add(new Pair<object, MemberInfo>(clientComponent, memberInfo));
				SetSynchFrom(clientComponent, memberInfo);
			}
			return null;
		}
		
		public override void Deserialize(System.IO.BinaryReader inStream) {
			// The previous value must be saved before reading, otherwise callbacks would see the
			// new value as both old and new.
			OldValue = Value;
			Value = Factory<T>.Instance.Deserialize(inStream, null);
		}
		
		/// <summary>
		/// Writes the current value into every stored member target in registration order; does
		/// nothing if none were registered.
		/// </summary>
		public override void SetSynchFrom() { 
			// This should run last of all netmessages in the instance creation batch in order for 
			// all the synchronized values to trigger
			if (synchFrom == null) { return; }
			for(int i = 0; i < synchFrom.Count; i++) {
				Pair<object, MemberInfo> pair = synchFrom[i];
				SetSynchFrom(pair.First, pair.Second);
			}
		}

		public override void SetSynchFrom(object compInstance, MemberInfo memberInfo) {
			DebugUtils.Assert(memberInfo.GetMemberType().IsAssignableFrom(typeof(T)),
			                  "Mismatch in types for SynchFrom in {0}.{1}. Server: {2}, Client: {3}",
			                  memberInfo.DeclaringType.Name, memberInfo.GetPropertyName(),
			                  typeof(T).Name, memberInfo.GetMemberType());
			// The value is assigned as is, so a reference-type value is shared between this item
			// and the target member.
			memberInfo.SetValue(compInstance, Value);
		}
		
		/// <summary>
		/// Passes (OldValue, Value) to all merged callbacks; profiling runs only when at least one
		/// callback exists.
		/// </summary>
		public override void CallCallbacks() {
			if (callbacks != null) {
				ProfilerShared.Start(ProfilerType.ClientHandleRPC, header.Name);
				callbacks(OldValue, Value);
				ProfilerShared.Stop(ProfilerType.ClientHandleRPC, header.Name);
			}
		}
		
		/// <summary>
		/// Used to fire a single callback, such as a newly registered one, without calling the
		/// others.
		/// </summary>
		public override void CallCallback(object callback) { 
			ProfilerShared.Start(ProfilerType.ClientHandleRPC, header.Name);
			var oppon = callback as NOMClient.OnValueChangedHandler<T>;
			DebugUtils.Assert(oppon != null);
			if (oppon != null) {
				oppon(OldValue, Value);
			}
			ProfilerShared.Stop(ProfilerType.ClientHandleRPC, header.Name);
		}
		
	} // class SynchItemClient<T>
	
	
	
	/// <summary>
	/// Carries a GameObject; a target field of another type gets the component of that type looked
	/// up on it.
	/// </summary>
	public class SynchItemUnityComponentClient : SynchItemClient<GameObject> {
		public SynchItemUnityComponentClient(SynchInfoHeader header) : base(header) { }

		public override SynchInfoClient Clone() {
			return new SynchItemUnityComponentClient(header);
		}

		public override void SetSynchFrom(object compInstance, MemberInfo memberInfo) {			
			// Special case here, we need to check the type of the value to see if its set correctly
			if ( Value == null ) { 
				memberInfo.SetValue(compInstance, null);
				return;
			}
			if (memberInfo.GetMemberType() == typeof(GameObject)) {
				memberInfo.SetValue(compInstance, Value);
			} else {
				// GetComponent gives null when the GameObject has no component of that type, so
				// the field becomes null.
				memberInfo.SetValue(compInstance, Value.GetComponent(memberInfo.GetMemberType()));
			}
		}
	}
	

	///////
	
	public class SynchItemIEnumerableStructClient<U> : SynchItemIEnumerableClient<U> where U : struct {
		public SynchItemIEnumerableStructClient(SynchInfoHeader header) : base(header) { }

		public override SynchInfoClient Clone() {
			return new SynchItemIEnumerableStructClient<U>(header);
		}
		
		/// <summary>
		/// Contains with a struct-specific helper, used by the added and removed diff of the list.
		/// </summary>
		protected override bool ListContains(List<U> list, U item) {
			return list.ContainsStruct(item);
		}
		
	}
	
	/// <summary>
	/// A list value; on top of the (old, new) callbacks it can report each added or removed
	/// element.
	/// </summary>
	public class SynchItemIEnumerableClient<U> : SynchItemClient<List<U> > {
		Action<U, CollectionChanged> listChangedCallbacks;
		List<Action<U, CollectionChanged> > pendingListChangedCallbacks;

		public SynchItemIEnumerableClient(SynchInfoHeader header) : base(header) { }

		public override SynchInfoClient Clone() {
			return new SynchItemIEnumerableClient<U>(header);
		}
		
		protected virtual bool ListContains(List<U> list, U item) {
			return list.Contains(item);
		}

		public override object RegisterSynchFrom(object clientComponent, MemberInfo memberInfo) {
			MethodInfo mi = memberInfo as MethodInfo;
			// Only a two-parameter method whose second parameter is CollectionChanged becomes a
			// per-element callback; everything else goes to the base handling.
			if (mi != null && mi.GetParameters().Length == 2 && mi.GetParameters()[1].ParameterType == typeof(CollectionChanged)) {
				var del = (Action<U, CollectionChanged>) Delegate.CreateDelegate(typeof(Action<U, CollectionChanged>), clientComponent, mi);
				if (pendingListChangedCallbacks == null) { pendingListChangedCallbacks = new List<Action<U, CollectionChanged>>(); }
				pendingListChangedCallbacks.Add(del);
				return del;
			}
			return base.RegisterSynchFrom(clientComponent, memberInfo);
		}

		/// <summary>
		/// Per-element callbacks are merged first, then the base merges the (old, new) ones.
		/// </summary>
		public override void UpdatePending() {
			if (pendingListChangedCallbacks != null) {
				for(int i = 0; i < pendingListChangedCallbacks.Count; i++) { listChangedCallbacks += pendingListChangedCallbacks[i]; }
				pendingListChangedCallbacks = null;
			}
			base.UpdatePending();
		}
		
		/// <summary>
		/// Arrays get a fresh copy of the list; other collections are cleared and refilled in
		/// place, so outside references to that collection see the new contents.
		/// </summary>
		public override void SetSynchFrom(object compInstance, MemberInfo memberInfo) {
			Type cntType = memberInfo.GetMemberType ();
			
			// Special case here, we need to check the type of the value to see if its set correctly
			if (Value == null) { 
				memberInfo.SetValue(compInstance, null);
				return;
			}
			if ( cntType.IsArray ) {
				memberInfo.SetValue(compInstance, Value.ToArray());
			} else {
				// For non-array targets the first generic argument is read before the assert, so a
				// non-generic member type throws here.
				Type genArg = cntType.GetGenericArguments()[0];
				DebugUtils.Assert( typeof(ICollection<U>).IsAssignableFrom(memberInfo.GetMemberType()), 
				                  "Incompatible Enumerable type in SynchFrom of {0}.{1}. Should be: {2}", 
				                  memberInfo.DeclaringType.Name, memberInfo.Name, typeof(U).Name );

				var instance = (ICollection<U>) memberInfo.GetValue(compInstance);
				// By some mischance the collection wasn't constructed.
				if (instance == null) {
					// A HashSet of value types is built with a custom comparer instead of the
					// default one.
					if (typeof(U).IsValueType && cntType.GetGenericTypeDefinition() == typeof(HashSet<>)) {
						instance = (ICollection<U>) Activator.CreateInstance(cntType, EvilGenericComparer<U>.Default);
					} else {
						instance = (ICollection<U>) Activator.CreateInstance(cntType);
					}
					memberInfo.SetValue(compInstance, instance);
				} else {
					instance.Clear(); // We really might want to be able to override this on the client side
				}

				for(int i = 0; i < Value.Count; i++) {
					U add = Value[i];
					instance.Add(add);
				}
			}
		}
		
		/// <summary>
		/// Fires Removed for each old element missing from the new list, then Added for each new
		/// element missing from the old list, and always ends with Reset carrying default(U).
		/// </summary>
		private void CallListChangedCallbacks(Action<U, CollectionChanged> listChangedCallbacks) {
			// When we receive to callbacks, the names and their order implies:
			// The oldValue was deserialized from the net, then the old value was moved over,
			// and then the new value was read from the net
			// Callbacks ideally come in pairs, when we get an Add, we would also get a Remove if something changed
			// -- still running these checks in case we DO get any options that are not normal
			if (OldValue != null) {
				// Membership is by containment only, so a change in how many times an item appears
				// raises no Added or Removed.
				for (int i = 0; i < OldValue.Count; i++) {
					U item = OldValue[i];
					// if we don't have the item, or if we do and it's NOT true that we have it
					if ( Value == null || ! ListContains (Value, item) ) {
						listChangedCallbacks(item, CollectionChanged.Removed);
					}
				}
			}
			if (Value != null) {
				for (int i = 0; i < Value.Count; i++) {
					U item = Value[i];
					// if we don't have the item, or if we do and it's NOT true that we have it
					if ( OldValue == null || ! ListContains (OldValue, item) ) {
						listChangedCallbacks(item, CollectionChanged.Added);
					}
				}
			}
			// Reset is sent even when nothing changed, so handlers can treat it as the end of one
			// update.
			listChangedCallbacks(default(U), CollectionChanged.Reset);
		}
		
		/// <summary>
		/// The (old, new) callbacks run before the per-element ones.
		/// </summary>
		public override void CallCallbacks() {
			base.CallCallbacks();
			if (listChangedCallbacks != null) {
				ProfilerShared.Start(ProfilerType.ClientHandleRPC, header.Name);
				CallListChangedCallbacks(listChangedCallbacks);
				ProfilerShared.Stop(ProfilerType.ClientHandleRPC, header.Name);
			}
		}
		
		public override void CallCallback(object callback) {
			var callCallbacks = callback as Action<U, CollectionChanged>;
			if (callCallbacks != null) {
				ProfilerShared.Start(ProfilerType.ClientHandleRPC, header.Name);
				CallListChangedCallbacks(callCallbacks);
				ProfilerShared.Stop(ProfilerType.ClientHandleRPC, header.Name);
			} else {
				// Handles that are not per-element delegates are passed to the base, which asserts
				// they are (old, new) handlers.
				base.CallCallback(callback); // We can sneak this past the callback handler, it has different arity
			}
		}
		
	}

	///// Convenient wrong type casting leak ^^
	public class SynchItemIEnumerableGameObjectClient : SynchItemIEnumerableClient<GameObject>
	{
			public SynchItemIEnumerableGameObjectClient(SynchInfoHeader header) : base(header) { }

			public override SynchInfoClient Clone() {
					return new SynchItemIEnumerableGameObjectClient(header);
			}

			/// <summary>
			/// Target must be an array; each GameObject is put in as is, as its component of the
			/// element type, or as the last matching component found on it.
			/// </summary>
			public override void SetSynchFrom(object compInstance, MemberInfo memberInfo) {
					Type cntType = memberInfo.GetMemberType ();
					
					// Special case here, we need to check the type of the value to see if its set correctly
					if (Value == null) { 
							memberInfo.SetValue(compInstance, null);
						
							return;
					}
					// special case here: It's known that Value is List<GameObject>
					if (cntType.IsArray) {
							Type genArg = cntType.GetElementType();
							bool isGameObject = ( genArg == typeof(GameObject));
							// Component subtypes use a direct GetComponent; any other element
							// type, such as an interface, is looked up by scanning all components.
							bool isComponent = !isGameObject && typeof(Component).IsAssignableFrom(genArg);
							Array newArray = Array.CreateInstance (cntType.GetElementType(), Value.Count);
							for (int i = 0; i < Value.Count; i++) { 
								// Null entries and objects with no matching component leave the
								// array slot null.
								if ( Value[i] != null ) {
									if(isGameObject ) {
										newArray.SetValue(Value[i], i);
									} else if (isComponent ) {
										newArray.SetValue(Value[i].GetComponent(genArg), i);
									} else { // Search for something compatible, now that is some cool magic :-)
										foreach( Component comp in Value[i].GetComponents<Component>()) {
											if (genArg.IsAssignableFrom(comp.GetType())) {
												// No break here, so when several components match,
												// the last one in GetComponents order ends up in the
												// slot.
												newArray.SetValue(comp, i); // We really might want to be able to override this on the client side
											}
										}
									}
								}
							}
							memberInfo.SetValue (compInstance, newArray);
					} else {
							// List or HashSet targets of GameObjects are not supported and throw
							// instead of being filled.
							throw new NotSupportedException("Only arrays can receive a synchronized GameObject list");
					}
			}
	}

} // namespace Seltalia.Internal.Client

namespace Seltalia.Client
{
	/// <summary>
	/// Client-side stub for the server type named in the attribute; it has no remote calls.
	/// </summary>
	[RemoteStubForAttribute("BuildCost")]
	public class RBuildCost
	{
		public RBuildCost () {}	}

}
