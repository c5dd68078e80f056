/*
 * Validatable object updated through an argument-free Update call.
 */
namespace Seltalia.Shared{
public interface IUpdate : IValidatableObject
{
    void Update();
}

}
