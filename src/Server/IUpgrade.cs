namespace Seltalia.Server{
using Seltalia.Shared;

/// <summary>
/// Upgrades are addressed by string id, so CanUpgrade and Upgrade must be given the same id.
/// </summary>
public interface IUpgrade
{
    /// <summary>
    /// Gib zurück, ob und warum das Upgrade durch wen gemacht werden kann.
    /// </summary>
    LocaContext CanUpgrade(string upgradeId);
    
    void Upgrade(string upgradeId);
}

}
