using System;
namespace Seltalia.Client
{
 [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
 public class SynchFromAttribute : Attribute
 {
 	public readonly ushort SynchID;
 	public readonly bool Mandatory;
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
