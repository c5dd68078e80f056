using Seltalia.Shared;

namespace Seltalia.Shared{
/// <summary>
/// Game time synchronized over the network; frameCount should match the frame count that Unity
/// reports.
/// </summary>
public interface ITimer
{
    float time{get;}
    // the time, the network it synching
    float deltaTime{get;}
    // should be equal than UnityEngine.Time.frameCount

    int frameCount{get;}
    Updater Updater{get;}
}
}
