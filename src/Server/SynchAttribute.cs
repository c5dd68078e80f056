/*
 * Declares two empty marker attributes for fields and properties; components in this code tag
 * their values with Synch.
 */
using System;

namespace Seltalia.Server
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SynchAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SynchDerivedAttribute : Attribute
    {
    }
}
