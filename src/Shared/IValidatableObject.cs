namespace Seltalia.Shared{
    /// <summary>
    /// An object whose validity ValidateObject.IsValid checks (destroyed entities, components and
    /// Unity objects report invalid); updaters and events drop callbacks of invalid targets.
    /// </summary>
    public interface IValidatableObject
    {
    }
}
