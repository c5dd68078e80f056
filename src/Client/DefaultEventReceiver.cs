/*
 * Base event receiver whose virtual hooks for effects, attack trails, bone attachment, camera
 * shake and custom skill events all do nothing. Subclasses override only the hooks they need, and
 * VariationId returns null unless overridden.
 */
using UnityEngine;
using SageInternal;
using Seltalia.Shared;

namespace Seltalia.Client
{
  public abstract class DefaultEventReceiver : EvilBehaviour
  {
    public virtual void OnEffect()
    {
    }

    public virtual void OnAttackTrailEnable(AttackTrailGroupEn side)
    {
    }

    public virtual void OnAttackTrailDisable(AttackTrailGroupEn side)
    {
    }

    public virtual void OnAttachToBone(Transform bone)
    {
    }

    public virtual void OnDetach()
    {
    }

    public virtual void OnCameraShake(float force, float duration)
    {
    }

    public virtual void OnCustomEvent(SkillEvent ev)
    {
    }

    public virtual string VariationId
    {
      get
      {
        return null;
      }
    }
  }
}
