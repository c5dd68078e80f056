using UnityEngine; using Seltalia.Shared;


namespace Seltalia.Client { /// <summary>A resting place that provides rest to one monster, this one is also dirty or clean</summary>
/// <summary>
/// The enum values are the representation indices passed to VisualRepresentationController, so
/// their numbers must match its setup.
/// </summary>
[VisualRepresentationLabel(typeof(VisualControllerIndicies))]
 public class RestingPlaceClient : EvilBehaviour, ISynchDataUpdate { public enum VisualControllerIndicies { Hidden = 0, Dirty = 1, Clean = 2 }  [SynchFrom] bool ready, showVisualization;  public void OnAfterPropertySynch() { var vrc = this.GetComponent<VisualRepresentationController>(); if(vrc == null) return; if(!showVisualization) vrc.SetRepresentation((int)VisualControllerIndicies.Hidden); else if(ready) vrc.SetRepresentation((int)VisualControllerIndicies.Clean); else vrc.SetRepresentation((int)VisualControllerIndicies.Dirty); }     }


}
