/*
 * Two activities that install a fight transition on push and remove it on pop, differing only in
 * the flag passed to InstallFightTransition.
 */
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
  public class ActivityFightAwareMoveWhenHit : Activity
  {
    public override void OnPush()
    {
      base.OnPush();

      // The true flag is the only difference from ActivityFightAware.
      Fight.InstallFightTransition(this, true);
    }

    public override void OnPop()
    {
      base.OnPop();

      Fight.UninstallFightTransition();
    }
  }

  public class ActivityFightAware : Activity
  {
    public override void OnPush()
    {
      base.OnPush();

      Fight.InstallFightTransition(this, false);
    }

    public override void OnPop()
    {
      base.OnPop();

      Fight.UninstallFightTransition();
    }
  }
}
