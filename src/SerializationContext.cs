using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Seltalia.Shared;
using UnityEngine;

/// <summary>
/// Per-operation state shared by every nested serializer call, mainly the reference table that
/// keeps shared objects shared.
/// </summary>
public class SerializationContext
{
  public System.Collections.Generic.List<System.Object> externalLinks;

  public SerializationContext()
  {
    RefAwareness = new RefAwareness();
  }

  /// <summary>
  /// Lets several operations share one reference table, so ids stay consistent across them.
  /// </summary>
  public SerializationContext(RefAwareness awareness)
  {
    this.RefAwareness = awareness;
  }

  public RefAwareness RefAwareness { get; private set; }

  /// <summary>
  /// Savegame Version of the File we are loading. 
  /// </summary>
  public int SavegameVersion { get; set; }

  /// <summary>
  /// Profile Version of the File we are loading. 
  /// </summary>
  public int ProfileVersion { get; set; }
}
