/*
 * Unit order kinds; AttackObject and AttackLocation alias Attack and MoveAttack.
 */
namespace Seltalia.Shared{
    public enum OrderType
    {
        Stop,
        Move,
        MoveAttack,
        Follow,
        Attack,
        Interact,
        Hold,
        AttackObject = Attack,
        AttackLocation = MoveAttack,
    }
}
