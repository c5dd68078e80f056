/*
 * Provides extension methods over the editor's access objects (entities, components, properties),
 * a flag store, and the Block text format. Properties form a tree through Parent and Childs, with
 * a component at the root of each tree and an entity owning the components. Entities can include
 * another entity, and several helpers walk that Include chain to find inherited values or
 * removals. Values are stored as strings and pass through SimpleSerializer, while ToBlock and
 * FromBlock turn whole entities to and from Block trees. FromBlock uses GetPathFromProperty and
 * GetPropertyFromPath together to find a property again after its DynamicType is replaced.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using Seltalia.Client;
using static Seltalia.Client.Template;
using Seltalia.Server;
using Seltalia.Shared;


using UnityEngine;
using Attribute = System.Attribute;
using Object = UnityEngine.Object;

#endregion

public static class GenericAccessExtensions {
	public static bool HasFlag( this ITokenDump self, string key ) {
		// A key counts as set when its stored string is neither null nor empty, so any non-empty
		// text reads as true, not only "true".
		return !string.IsNullOrEmpty( self.GetString( key ) );
	}
	public static bool HasFlag( this ITokenDump self, IChildAccess value, string key ) {
		return HasFlag( self, GetEditorPropertyId( value ) + "." + key );
	}
	public static void SetFlag( this ITokenDump self, string key, bool value ) {
		// Clearing passes null rather than "false", which HasFlag then reads as unset.
		self.SetString( key, value ? "true" : null );
	}
	public static void SetFlag( this ITokenDump self, IChildAccess property, string key, bool value ) {
		SetFlag( self, GetEditorPropertyId( property ) + "." + key, value );
	}
	public static void InvertFlag( this ITokenDump self, string key ) {
		// Reads the current state through HasFlag, so an existing non-empty value other than
		// "true" is cleared as well.
		self.SetString( key, HasFlag( self, key ) ? null : "true" );
	}
	public static void InvertFlag( this ITokenDump self, IChildAccess value, string key ) {
		InvertFlag( self, GetEditorPropertyId( value ) + "." + key );
	}
	public static void SetString( this ITokenDump self, IChildAccess property, string key, string value ) {
		self.SetString( GetEditorPropertyId( property ) + "." + key, value );
	}
	public static string GetString( this ITokenDump self, IChildAccess property, string key ) {
		return self.GetString( GetEditorPropertyId( property ) + "." + key );
	}
	public static void Clear( this ITokenDump self, IChildAccess property, string key ) {
		self.SetString( GetEditorPropertyId( property ) + "." + key, null );
	}
	public static void Set<T>( this ITokenDump self, IChildAccess property, string key, T value ) {
		SetString( self, property, key, SimpleSerializer.ToString( value ) );
	}
	public static T Get<T>( this ITokenDump self, IChildAccess property, string key ) {
		string s = GetString( self, property, key );
		// A missing key gives default(T) without calling the serializer, so an unset int reads as
		// 0.
		return s == null ? default( T ) : SimpleSerializer.FromString<T>( s );
	}
	public static IEnumerable<string> GetFlags( this ITokenDump self ) {
		// Returns the keys of every stored string, including values written through SetString or
		// Set, not only flags.
		return self.strings.Select( kv => kv.Key );
	}



	/// <summary>
	/// Builds a dotted key by walking up to the component and prefixing its entity name. For
	/// example, property "Health" under "Max" in component "Combat" on entity "Orc" gives
	/// "Orc.Combat.Max.Health". Without an entity the key starts at the component id.
	/// </summary>
	public static string GetEditorPropertyId( this IChildAccess self ) {
		// The cast runs before the null check, which still works because casting null with "as"
		// yields null.
		var ca = self as IComponentAccess;
		if ( ca != null ) {
			return ca.Entity == null ? ca.Id : ca.Entity.Name + "." + ca.Id;
		}
		if ( self == null ) {
			return null;
		}
		if ( self.Parent != null ) {
			return GetEditorPropertyId( self.Parent ) + "." + self.Id;
		}
		return self.Id;
	}



	public static string ToDisplayString( this IEntityAccess e ) {
		if ( e == null ) {
			return "<null>";
		}
		if ( e.Name == "Dynamic" ) {
			// Entities named "Dynamic" are shown by the id of their first component. If they have
			// no components, the name itself is shown.
			IComponentAccess cmp = e.Components.FirstOrDefault();
			if ( cmp != null ) {
				return cmp.Id;
			}
		}
		return e.Name;
	}
	public static string GetGroup( this IEntityAccess entityAccess ) {
		if ( entityAccess == null ) {
			return "Broken";
		}

		// Each test below uses IsAssignableFrom, so a component derived from a listed type also
		// counts. The first match wins, so an entity with both Door and Combat is grouped as
		// "Doors".
		var helper = new PerformanceGroupFinderHelper {
			Types = entityAccess.Components.Select( c => c.Type ).ToList()
		};
		if ( helper.Has<Projectile>() ) {
			return "Projectiles";
		}
		if ( helper.Has<Loot>() || helper.Has<CurrencyPile>() ) {
			return "Gold";
		}
		if ( helper.Has<Seltalia.Server.Scripting.ScriptContainer>() ) {
			return "Scripts";
		}
		if ( helper.Has<Seltalia.Server.Scripting.ScriptActivity>() ) {
			return "Scripts (Running)";
		}
		if ( helper.Has<Workplace>() || helper.Has<Workstation>() ) {
			return "Workplaces";
		}
		if ( helper.Has<WorldImpl>() || helper.Has<PlayerStats>() ) {
			return "System";
		}
		if ( helper.Has<Trap>() ) {
			return "Traps";
		}
		if ( helper.Has<Door>() ) {
			return "Doors";
		}
		if ( helper.Has<Combat>() ) {
			return "Unit";
		}
		if ( helper.Has<Room>() ) {
			return "Rooms";
		}
		if ( helper.Has<Waypoint>() ) {
			return "Waypoints";
		}
		if ( helper.Has<SelectionGroup>() ) {
			return "Selection Groups";
		}
		if ( helper.Has<Raid>() ) {
			return "Raids";
		}
		if ( helper.Has<PhxSensorComponent>() ) {
			return "Trigger Areas";
		}
		return "Other";
	}
	public struct PerformanceGroupFinderHelper {
		// More specific states need to come first.
		public List<Type> Types;
		public bool Has<T>() {
			// Throws if Types was never assigned, because a default struct leaves it null.
			return Types.Any( t => typeof( T ).IsAssignableFrom( t ) );
		}
	}

	public static GUIContent GetLabel( this IPropertyAccess property, bool drawLabel ) {
		if ( !drawLabel ) {
			return GUIContent.none;
		}
		if ( property == null ) {
			return GUIContent.none;
		}
		var descriptionAttribute = GetCustomAttribute<DescriptionAttribute>( property );
		// Without a description the tooltip repeats the label.
		if ( descriptionAttribute == null ) {
			return new GUIContent( Utils.Beautify( property.Id ), Utils.Beautify( property.Id ) );
		}
		// When ShowHelpText is on, the tooltip falls back to the beautified id even if a
		// description exists.
		if ( EvilSettings.ShowHelpText ) {
			return new GUIContent( Utils.Beautify( property.Id ), Utils.Beautify( property.Id ) );
		}
		return new GUIContent( Utils.Beautify( property.Id ), descriptionAttribute.description );
	}
	public static string GetDisplayName( this IComponentAccess self ) {
		if ( self == null ) {
			return "<null>";
		}
		return Utils.Beautify( self.Id );
	}

	/// <summary>
	/// Returns path from base to self.
	/// </summary>
	/// <param name="self"></param>
	/// <returns></returns>
	public static string[] GetPathFromProperty( this IChildAccess self ) {
		// Root accesses give null rather than an empty array. For example, a component gives null,
		// its child "Max" gives ["Max"], and "Max"'s child "Health" gives ["Max", "Health"].
		if ( self == null ) {
			return null;
		}

		if ( self.Parent == null ) {
			// is base
			return null;
		}

		var parent = GetPathFromProperty( self.Parent );
		if ( parent == null ) {
			// is child of base
			return new[] { self.Id };
		}

		return parent.Concat( new[] { self.Id } ).ToArray();
	}
	/// <summary>
	/// Reverses GetPathFromProperty by walking Get from self one id at a time. A null or empty path
	/// returns self, so a component's null path resolves back to the component.
	/// </summary>
	public static IChildAccess GetPropertyFromPath( this IChildAccess self, string[] path ) {
		if ( path == null || path.Length == 0 ) {
			return self;
		}
		var current = self;
		for ( int i = 0; i < path.Length; i++ ) {
			current = current.Get( path[ i ] );
			if ( current == null ) {
				return null;
			}
		}
		return current;
	}

	public static IEnumerable<IComponentAccess> CmpList<T>( this IServerAccess self ) {
		return CmpList( self, typeof( T ) );
	}
	public static IEnumerable<IComponentAccess> CmpList( this IServerAccess self, Type type ) {
		// Yields at most one component per entity, because Cmp stops at the first match.
		foreach ( var entity in self.All ) {
			var c = Cmp( entity, type );
			if ( c != null ) {
				yield return c;
			}
		}
	}

	public static bool Has( this IEntityAccess self, Type type ) {
		return Cmp( self, type ) != null;
	}
	public static bool HasExact<T>( this IEntityAccess self ) {
		var c = Cmp<T>( self );
		// Only the first component assignable to T is checked, so if a subclass of T comes first
		// the result is false even when an exact T exists later.
		return c != null && c.Type == c.DynamicType && c.Type == typeof( T );
	}
	public static bool Has<T>( this IEntityAccess self ) {
		return Has( self, typeof( T ) );
	}



	public static IComponentAccess Cmp( this IEntityAccess self, Type type ) {
		if ( self == null ) {
			return null;
		}
		// The requested type is normalized through TypeUtils.GetNonRemote before matching, but
		// component types are compared as they are.
		type = TypeUtils.GetNonRemote( type );
		foreach ( var component in self.Components ) {
			if ( type.IsAssignableFrom( component.Type ) ) {
				return component;
			}
		}
		return null;
	}
	public static IComponentAccess Cmp<T>( this IEntityAccess self ) {
		return Cmp( self, typeof( T ) );
	}
	public static IEnumerable<IComponentAccess> CmpList<T>( this IEntityAccess self ) {
		return CmpList( self, typeof( T ) );
	}
	public static IEnumerable<IComponentAccess> CmpList( this IEntityAccess self, Type type ) {
		// This is an iterator, so the null check and the search run only when the result is
		// enumerated.
		if ( self == null ) {
			yield break;
		}
		type = TypeUtils.GetNonRemote( type );
		foreach ( var component in self.Components ) {
			if ( type.IsAssignableFrom( component.Type ) ) {
				yield return component;
			}
		}
	}
	public static IEntityAccess GetChild( this IEntityAccess self, string name ) {
		if ( self == null ) {
			return null;
		}
		// Matches on the last dotted segment, so for the name "Arm", "Body.Arm" matches but
		// "Body.LeftArm" does not. The first match in Childs wins.
		var toSearch = "." + name;
		foreach ( var child in self.Childs ) {
			if ( child.Name.EndsWith( toSearch ) ) {
				return child;
			}
		}
		return null;
	}
	public static string GetSubChildName( this IEntityAccess self ) {
		if ( self == null ) {
			return null;
		}
		string s = self.Name;
		// With no dot, LastIndexOf gives -1 and the whole name is returned.
		return s.Substring( s.LastIndexOf( '.' ) + 1 );
	}
	public static void AddComponent<T>( this IEntityAccess self ) {
		self.AddComponent( typeof( T ) );
	}
	public static IComponentAccess CmpOrAdd<T>( this IEntityAccess self ) {
		return CmpOrAdd( self, typeof( T ) );
	}
	public static IComponentAccess CmpOrAdd( this IEntityAccess self, Type type ) {
		var c = Cmp( self, type );
		if ( c != null ) {
			return c;
		}
		// Looks the component up again after adding it, so the result is null if AddComponent did
		// not produce one assignable to the type.
		self.AddComponent( type );
		return Cmp( self, type );
	}



	public static T GetValue<T>( this IChildAccess self, string propertyName ) {
		if ( self == null ) {
			return default( T );
		}
		// A missing property comes back as null and yields default(T).
		return GetValue<T>( self.Get( propertyName ) );
	}
	public static object GetValue( this IPropertyAccess self ) {
		if ( self == null || self.Type == null ) {
			return null;
		}
		// Unlike the generic overload, this one deserializes into the property's own Type and
		// returns null when that Type is unknown.
		return SimpleSerializer.FromString( self.Type, self.Value );
	}
	public static T GetValue<T>( this IPropertyAccess self ) {
		if ( self == null ) {
			return default( T );
		}
		return SimpleSerializer.FromString<T>( self.Value );
	}
	public static void SetValue<T>( this IChildAccess self, string propertyName, T value ) {
		if ( self == null ) {
			return;
		}
		SetValue( self.Get( propertyName ), value );
	}
	public static void SetValueIfDifferent<T>( this IChildAccess self, string propertyName, T value ) {
		// Compares the deserialized current value with EqualityComparer<T>.Default and skips the
		// write when they are equal, so Value is not assigned again.
		if ( EqualityComparer<T>.Default.Equals( GetValue<T>( self, propertyName ), value ) ) {
			return;
		}
		SetValue( self, propertyName, value );
	}
	public static void SetValue<T>( this IPropertyAccess self, T value ) {
		self.Value = SimpleSerializer.ToString( value );
	}
	public static void SetValueIfDifferent<T>( this IPropertyAccess self, T value ) {
		if ( EqualityComparer<T>.Default.Equals( GetValue<T>( self ), value ) ) {
			return;
		}
		SetValue( self, value );
	}
	public static IEnumerable<T> GetList<T>( this IChildAccess self, string propertyName ) {
		if ( self == null ) {
			return EvilEnumerable.Empty<T>();
		}
		return GetList<T>( self.Get( propertyName ) );
	}
	public static IEnumerable<T> GetList<T>( this IChildAccess self ) {
		if ( self == null ) {
			yield break;
		}
		foreach ( var child in self.Childs ) {
			// Each child is deserialized on its own as T, in Childs order.
			yield return GetValue<T>( child );
		}
	}
	public static PosHead GetPosHead( this IComponentAccess self ) {
		var loc = Cmp<Location>( self.Entity );
		// Positions come from the entity's Location component and its "Location" property. Without
		// that component, PosHead.Zero is returned.
		return loc == null ? PosHead.Zero : GetValue<PosHead>( loc, "Location" );
	}
	public static PosHead GetPosHead( this IPropertyAccess self ) {
		// First climbs to the owning component, then reads that component's entity.
		var loc = Cmp<Location>( GetComponent( self ).Entity );
		return loc == null ? PosHead.Zero : GetValue<PosHead>( loc, "Location" );
	}

	public static Attribute GetCustomAttribute( this IChildAccess self, Type attrType ) {
		if ( self == null ) {
			return null;
		}
		foreach ( var atr in self.Attributes ) {
			// Returns the first attribute whose type is attrType or derives from it.
			if ( attrType.IsAssignableFrom( atr.GetType() ) ) {
				return atr;
			}
		}
		return null;
	}
	public static T GetCustomAttributeIncludingListParent<T>( this IChildAccess self ) where T : Attribute {
		var attribute = GetCustomAttribute<T>( self );
		// List elements with no attribute of their own fall back to the attributes declared on the
		// list property that contains them.
		if ( attribute == null && self is IPropertyAccess && ( (IPropertyAccess)self ).PropertyType == PropertyAccessType.ListElement ) {
			var parent = self.Parent;
			if ( parent != null ) {
				attribute = GetCustomAttribute<T>( parent );
			}
		}
		return attribute;
	}
	public static T GetCustomAttribute<T>( this IChildAccess self ) where T : Attribute {
		if ( self == null ) {
			return default( T );
		}
		foreach ( var atr in self.Attributes ) {
			if ( atr is T ) {
				return (T)atr;
			}
		}
		return null;
	}
	public static IEnumerable<T> GetCustomAttributes<T>( this IChildAccess self ) where T : Attribute {
		if ( self == null ) {
			return EvilEnumerable.Empty<T>();
		}
		return self.Attributes.OfType<T>();
	}
	public static Type GetComponentType( this IComponentAccess self ) {
		if ( self == null ) {
			return null;
		}
		// Resolves the type by the component's Id through TypeUtils, not from its Type property.
		return TypeUtils.Get( self.Id );
	}



	/// <summary>
	/// Works with GetAllIncludesAndSelf by mutual recursion along Include. For A including B
	/// including C, GetAllIncludes(A) gives B, C when latestFirst is true and C, B when it is
	/// false. A itself is never part of the result.
	/// </summary>
	public static IEnumerable<IEntityAccess> GetAllIncludes( this IEntityAccess self, bool latestFirst ) {
		if ( self == null ) {
			yield break;
		}
		if ( self.Include != null ) {
			foreach ( var i in GetAllIncludesAndSelf( self.Include, latestFirst ) ) {
				yield return i;
			}
		}
	}
	public static IEnumerable<IEntityAccess> GetAllIncludesAndSelf( this IEntityAccess self, bool latestFirst ) {
		if ( latestFirst ) {
			yield return self;
		}
		foreach ( var i in GetAllIncludes( self, latestFirst ) ) {
			yield return i;
		}
		if ( !latestFirst ) {
			yield return self;
		}
	}
	public static IEnumerable<string> GetRemovedComponentsEffective( this IEntityAccess entity ) {
		var resulting = new HashSet<string>();
		// Walks from the deepest include up to the entity itself. Each level adds its removals,
		// then a component that level sets again is taken off the set. So if C removes "Door" and
		// B sets Door, "Door" is not in the result. On a single level, setting a component wins
		// over removing it.
		foreach ( var inChain in entity.GetAllIncludesAndSelf( false ) ) {
			foreach ( var removed in inChain.RemovedComponents ) {
				resulting.Add( removed );
			}
			foreach ( var set in inChain.NonInheritedComponents ) {
				resulting.Remove( set.Id );
			}
		}
		return resulting;
	}
	public static IComponentAccess Get( this IEntityAccess self, string name ) {
		// Matches the exact Id string, whereas Cmp matches by type assignability.
		foreach ( var cmp in self.Components ) {
			if ( cmp.Id == name ) {
				return cmp;
			}
		}
		return null;
	}
	public static bool IsHiddenCompletely( this IChildAccess self ) {
		if ( self.Attributes.Any( a => a is HiddenCompletely ) ) {
			return true;
		}
		// Checks the declared type and each base type up to, but not including, object.
		for ( var type = self.Type; ( type != typeof( object ) ) && ( type != null ); type = type.BaseType ) {
			if ( TypeUtils.GetCustomAttribute<HiddenCompletely>( type ) != null ) {
				return true;
			}
		}
		return false;
	}

	public static bool IsHidden( this IChildAccess self ) {
		// An access that is null or has no Type is treated as hidden.
		if ( self == null || self.Type == null ) {
			return true;
		}
		if ( self.Attributes.Any( a => a is Hidden ) ) {
			return true;
		}
		for ( var type = self.Type; ( type != typeof( object ) ) && ( type != null ); type = type.BaseType ) {
			if ( TypeUtils.GetCustomAttribute<Hidden>( type ) != null ) {
				return true;
			}
		}
		var hiddenIf = GetCustomAttribute<HiddenIf>( self );
		if ( hiddenIf != null ) {
			// Without a Function name, HiddenIf hides the access when the named property equals
			// the given value.
			if ( string.IsNullOrEmpty( hiddenIf.Function ) ) {
				if ( IsMatchHidden( self, hiddenIf.Property, hiddenIf.Value, true ) ) {
					return true;
				}
			} else if ( self is IPropertyAccess && self.Parent != null ) {
				// The function is either "TypeName.Method", with the type resolved through
				// TypeUtils.Get, or a bare "Method" looked up on the parent's DynamicType. It must
				// be static and take a single IPropertyAccess. If the type or method is not found,
				// HiddenIf does not hide anything.
				var index = hiddenIf.Function.IndexOf( '.' );
				var type = index != -1 ? TypeUtils.Get( hiddenIf.Function.Substring( 0, index ) ) : self.Parent.DynamicType;
				if ( type != null ) {
					var meth = type.GetMethod( index != -1 ? hiddenIf.Function.Substring( index + 1 ) : hiddenIf.Function, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof( IPropertyAccess ) }, null );
					if ( meth != null ) {
						if ( (bool)meth.Invoke( null, new object[] { self }) ) {
							return true;
						}
					}
				}
			}
		}
		var hiddenUnless = GetCustomAttribute<HiddenUnless>( self );
		if ( hiddenUnless != null ) {
			// HiddenUnless passes equals as false, so it hides the access when the property does
			// not hold the value.
			if ( IsMatchHidden( self, hiddenUnless.Property, hiddenUnless.Value, false ) ) {
				return true;
			}
		}
		return false;
	}
	private static bool IsMatchHidden( IChildAccess self, string property, string value, bool equals ) {
		// "Entity.Has" is a pseudo property. It tests whether the owning entity has a component
		// with Id equal to value. If that test does not decide, the code still goes on to look for
		// a sibling property with that name.
		if ( property == "Entity.Has" && ( ( GetComponent( self ).Entity.Get( value ) != null ) == equals ) ) {
			return true;
		}
		var prop = self.Parent.Get( property );
		// The comparison uses the raw serialized Value string, so "1.0" and "1" differ.
		if ( prop != null && ( ( prop.Value == value ) == equals ) ) {
			return true;
		}
		return false;
	}
	public static IChildAccess GetOriginal( this IChildAccess self ) {
		if ( self == null ) {
			return null;
		}
		// A component's original is the component with the same Id on the directly included
		// entity.
		if ( self is IComponentAccess ) {
			var entity = ( (IComponentAccess)self ).Entity;
			if ( entity == null || entity.Include == null ) {
				return null;
			}
			return entity.Include.Get( self.Id );
		}
		// A property's original is the child with the same Id under its parent's original, found
		// recursively up to the component.
		var prevParent = GetOriginal( self.Parent );
		if ( prevParent == null ) {
			return null;
		}
		return prevParent.Get( self.Id );
	}
	public static IEnumerable<IChildAccess> GetOriginals( this IComponentAccess self, bool latestFirst ) {
		if ( self == null ) {
			yield break;
		}
		var entity = self.Entity;
		if ( entity == null ) {
			yield break;
		}
		if ( entity.Include == null ) {
			yield break;
		}
		// Only the directly included entity is checked, so at most one original is yielded.
		IComponentAccess c = entity.Include.Get( self.Id );
		if ( c != null ) {
			yield return c;
		}
	}
	public static IEnumerable<IChildAccess> GetOriginalsLatestFirst( this IChildAccess self ) {
		var current = self.DynamicType;
		foreach ( var o in GetOriginals_Intern( self, true ) ) {
			var next = o.DynamicType;
			// Stops at the first original whose DynamicType differs from the previous one. That
			// original and every later one are left out.
			if ( current != next ) {
				yield break;
			}
			current = next;
			yield return o;
		}
	}
	private static IEnumerable<IChildAccess> GetOriginals_Intern( this IChildAccess self, bool latestFirst ) {
		if ( self == null ) {
			return EvilEnumerable.Empty<IChildAccess>();
		}
		// List elements have no originals here, so positional entries are never matched against
		// included data.
		if ( self is IPropertyAccess && ( (IPropertyAccess)self ).PropertyType == PropertyAccessType.ListElement ) {
			return EvilEnumerable.Empty<IChildAccess>();
		}
		if ( self.Parent == null && self is IComponentAccess ) {
			return GetOriginals( (IComponentAccess)self, latestFirst );
		}
		// Maps each original of the parent to its child with the same Id and drops those that lack
		// it.
		return GetOriginals_Intern( self.Parent, latestFirst ).Select( c => c.Get( self.Id ) ).Where( c => c != null );
	}



	/// <summary>
	/// Returns the parent component up to you, or self if self is component.
	/// </summary>
	/// <param name="self"></param>
	/// <returns></returns>
	public static IComponentAccess GetComponent( this IChildAccess self ) {
		var current = self;
		while ( current != null ) {
			if ( current is IComponentAccess ) {
				return (IComponentAccess)current;
			}
			current = current.Parent;
		}
		return null;
	}




	public static Block ToBlock( this IEntityAccess self ) {
		if ( self == null ) {
			return Block.Null;
		}
		// Produces a block named after the entity, with one child block per component.
		var ret = Block.Empty.Named( self.Name );
		foreach ( var c in self.Components ) {
			ret = ret.Add( ToBlock( c ) );
		}
		return ret;
	}
	public static Block ToBlock( this IChildAccess self ) {
		var prop = self as IPropertyAccess;
		Block ret = Block.Empty;
		// The DynamicType entry is only written when it differs from the declared Type. It is kept
		// only when the access has children, because the leaf and null branches replace ret.
		if ( self.DynamicType != self.Type ) {
			ret = ret.Add( "DynamicType", (Block)TypeUtils.GetStorage( self.DynamicType ) );
		}
		if ( self.Childs != null && self.Childs.Any() ) {
			foreach ( var c in self.Childs ) {
				ret = ret.Add( ToBlock( c ) );
			}
		} else if ( prop != null && prop.Value != null ) {
			ret = Block.Simple( prop.Value );
		} else {
			ret = Block.Null;
		}
		return ret.Named( self.Id );
	}
	private static Block EncodeChilds( IEnumerable<IPropertyAccess> childs ) {
		Block potentialRealComposite = Block.Empty;
		bool isAllOneLine = true;
		foreach ( var child in childs ) {
			var block = ToBlock( child );
			// A child counts as one-line only when its block Value is non-empty and has no space.
			isAllOneLine = isAllOneLine && !string.IsNullOrEmpty( block.Value ) && !block.Value.Contains( ' ' );
			potentialRealComposite = potentialRealComposite.Add( block );
		}

		if ( isAllOneLine ) {
			// Compact form: when every child is one-line, the children become a single
			// space-separated string, such as "1 2 3". ReadChildren splits that form back apart.
			return (Block)string.Join( " ", potentialRealComposite.Children.Select( c => c.Value ).ToArray() );
		}
		return potentialRealComposite;
	}



	public static void FromBlock( this IEntityAccess self, Block b ) {
		if ( !b.IsValid || b.IsNull || self == null ) {
			return;
		}
		foreach ( var child in b.Children ) {
			// Each child block name is resolved as a component type. Names that do not resolve are
			// skipped, and the rest are found or added and then filled.
			var type = TypeUtils.Get( child.Name );
			if ( type != null ) {
				var comp = self.CmpOrAdd( type );
				comp.FromBlock( child );
			}
		}
	}
	public static void FromBlock( this IChildAccess self, Block b ) {
		if ( !b.IsValid || b.IsNull || self == null ) {
			return;
		}
		if ( b.IsSimple ) {
			var prop = self as IPropertyAccess;
			// Leaf blocks only assign Value when it actually differs.
			if ( prop != null && prop.Value != b.Value ) {
				prop.Value = b.Value;
			}
			return;
		}

		var reset = b.FindChild( "DynamicType" );
		var otherType = !reset.IsValid ? self.Type : TypeUtils.Get( reset.Value );
		if ( null != otherType && self.DynamicType != otherType ) {
			// The path and the component are captured before DynamicType is assigned. Afterwards
			// self is looked up again from the component by that path, so the following steps act
			// on whatever the path resolves to under the new type. For a component, the path is
			// null and the component itself is returned.
			var path = self.GetPathFromProperty();
			var prevComp = self.GetComponent();
			self.DynamicType = otherType;
			self = prevComp.GetPropertyFromPath( path );
		}

		switch ( GenericReflection.Get( otherType ?? self.Type ).Type ) {
			case GenericReflection.TypeEn.List: {
					ReadChildren( self, b, PropertyAccessType.ListElement );
				}
				break;

			default: {
					// Revert all...
					foreach ( var set in self.Childs ) {
						// Every child is reverted first, so fields the block does not mention end
						// up reverted, while named fields are then overwritten. Field names with
						// no matching child are ignored.
						set.Revert();
					}

					// Go through fields.
					foreach ( var field in b.Children ) {
						if ( field.Name == "DynamicType" ) {
							continue;
						}
						var myChild = self.Get( field.Name );
						if ( myChild != null ) {
							myChild.FromBlock( field );
						}
					}
				}
				break;
		}
	}
	private static void ReadChildren( IChildAccess self, Block data, PropertyAccessType propertyType ) {
		// Old or new format.
		IEnumerable<Block> dataChilds;
		// A non-empty Value means the compact space-separated form written by EncodeChilds, and
		// each token becomes a simple block. Otherwise the child blocks are read directly.
		if ( string.IsNullOrEmpty( data.Value ) ) {
			dataChilds = data.Children;
		} else {
			dataChilds = data.Value.Split( ' ' ).Select( s => Block.Simple( s ) );
		}

		bool readAgain = true;
		while ( readAgain ) {
			readAgain = false;
			var di = dataChilds.GetEnumerator();
			var si = ( self.Childs != null ) ? self.Childs.GetEnumerator() : null;
			// Walks existing children and data entries in pairs until both run out. Pairs are
			// updated in place, extra children are trimmed, and extra data entries are added.
			while ( ( di != null ) || ( si != null ) ) {
				if ( ( si != null ) && ( !si.MoveNext() ) ) {
					si = null;
				}
				if ( ( di != null ) && ( !di.MoveNext() ) ) {
					di = null;
				}
				// Remove remaining childs.
				if ( ( di == null ) && ( si != null ) ) {
					if ( si.Current.PropertyType == PropertyAccessType.ListElement ) {
						// A successful Remove changes Childs, so the pass stops and starts over
						// from the first entry. For example, with 3 existing elements and 2 data
						// entries, the first pass updates two elements and removes the third. The
						// second pass updates the two again and finds nothing left over.
						if ( si.Current.Remove() ) {
							// Do not add new childs, repeat with different data.
							readAgain = true;
							break;
						}
					} else {
						// Revert non list children.
						si.Current.Revert();
					}
					continue;
				}
				// Add missing childs.
				if ( ( si == null ) && ( di != null ) ) {
					// New children can only be added under a property access. For other parents,
					// surplus data is skipped.
					if ( self is IPropertyAccess ) {
						var added = ( (IPropertyAccess)self ).AddChild();
						// The new child is marked with the requested property type before it is
						// filled, so nested list handling sees it as a list element.
						if ( added is PropertyAccess ) {
							( added as PropertyAccess )._internalPropertyType = propertyType;
						}
						added.FromBlock( di.Current );
					}
					continue;
				}
				// Edit existing.
				if ( ( si != null ) && ( di != null ) ) {
					si.Current.FromBlock( di.Current );
				}
			}
		}
	}
}
