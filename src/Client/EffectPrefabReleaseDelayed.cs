   using UnityEngine;

   namespace  Seltalia.Client {

   [AddComponentMenu( "Effects/Prefab: Release Delayed")]
   public class EffectPrefabReleaseDelayed : MonoBehaviour, IPoolLifetime {

       public float delayTime;

       bool wasReleased;
       EffectPool.ReleaseOptions options;

       /// <summary>
       /// The first release request only schedules the real release after delayTime and returns
       /// false to hold it back; the scheduled call comes back here and returns true.
       /// </summary>
       public bool OnTryRelease( EffectPool.ReleaseOptions options ) {
           // invoke may fail without slow rendering,
           // I would assume this is because the invoke list is not executed when the game object is deactivated.
           if( wasReleased ) {
               return true;
           }
           wasReleased = true;
           this.options = options;
           Invoke( "DelayedRelease", delayTime );
           return false;
       }

       void DelayedRelease() {
           Globals.ReleaseEffect( gameObject, options );
       }

       public void OnPoolClaim( Component template ) {
           // Reset on claim, otherwise a reused instance would skip the delay.
           wasReleased = false;
       }

       public void OnPoolRelease( ref float destroyTime ) {
       }
   }
}
