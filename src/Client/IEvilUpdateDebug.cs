namespace Seltalia.Client
{
    /// <summary>
    /// Debug side of every EvilUpdate variant (IEvilUpdate inherits it); it adds no members.
    /// </summary>
    public interface IEvilUpdateDebug
    {
    }

    /// <summary>
    /// Marks a class that supplies the parameters of loca entries of type T (see LocaManagerExtensions).
    /// </summary>
    public interface ILocaProvider<T>
    {
    }
}
