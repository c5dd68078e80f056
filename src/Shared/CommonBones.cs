/*
 * Common skeleton bones referenced by name, stored in a byte; None is 0, the default.
 */
namespace Seltalia.Shared{

    public enum CommonBones : byte
    {
        None,
        RightWeaponBone,
        LeftWeaponBone,
        Spine,
        Chest,
        Head,
        SkillEffektTarget,
        AboveHead,
        CustomBone1,
        CustomBone2,
        CustomBone3,
        CustomBone4
    }
}
