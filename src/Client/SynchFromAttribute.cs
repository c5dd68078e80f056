using System;
namespace Seltalia.Client
{
 [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
 public class SynchFromAttribute : Attribute
 {
 	public readonly ushort SynchID;
 	public readonly bool Mandatory;
	/// <summary>
	/// The server member's name, where the generated code gave it.
	/// </summary>
	public readonly string SynchName;
	public readonly SynchFromFlags Flags;
	public readonly SynchFromType? Type;
	/// <summary>
	/// False marks a member the server no longer sends; it keeps its client-side value.
	/// </summary>
	public bool Synced = true;

	/// <summary>
	/// Without an id, the value is bound by the member's name (SynchID stays 0): RemotesClient gives the member the id
	/// the server registers for the member of that name of the server component the client class mirrors.
	/// </summary>
	public SynchFromAttribute()
		: this (true)
	{}

	public SynchFromAttribute(bool mandatory)
	{
		Mandatory = mandatory;
	}

	public SynchFromAttribute(SynchFromFlags flags)
		: this (true)
	{
		Flags = flags;
	}

	public SynchFromAttribute(SynchFromType type)
		: this (true)
	{
		Type = type;
	}

	public SynchFromAttribute(SynchableProperty property)
		: this ((ushort)property, true)
	{}

	public SynchFromAttribute(ushort synchID, bool mandatory, string synchName)
		: this (synchID, mandatory)
	{
		SynchName = synchName;
	}
 	/// <summary>
 	/// Omitted flag means mandatory.
 	/// </summary>
 	public SynchFromAttribute(ushort synchID)
		: this (synchID, true)
 	{}
	
 	public SynchFromAttribute(ushort synchID, bool mandatory)
 	{
 		SynchID = synchID;
 		Mandatory = mandatory;
 	}
	public SynchFromAttribute(string synchName)
		: this (synchName, true)
	{}
	
	public SynchFromAttribute(string synchName, bool mandatory)
	{
		// Keeps only the hash's low 16 bits, so different names can collide; a null name throws.
		SynchID = (ushort)synchName.GetHashCode();
		Mandatory = mandatory;
	}	 
 }
}
