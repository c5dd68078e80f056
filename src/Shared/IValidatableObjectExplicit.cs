/*
 * Validatable object with an additional explicit validity check.
 */
namespace Seltalia.Shared{
    public interface IValidatableObjectExplicit : IValidatableObject
    {
        bool IsValidExplicit();    
    }
}
