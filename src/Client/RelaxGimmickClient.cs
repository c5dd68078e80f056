/*
 * Empty client behaviour that inherits all of its behaviour from EvilBehaviour.
 */
namespace Seltalia.Client
{
    public class RelaxGimmickClient : EvilBehaviour
    {
    }
}
