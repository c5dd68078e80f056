/*
 * Client data saved with a game: screenshot bytes, FowTexture bytes, camera look-at position.
 */
using Seltalia.Shared;
namespace Seltalia.Shared{
    public struct SavedClientData{
        public byte[] ScreenShot;
        public byte[] FowTexture;
        public Pos CameraLookatPos;
    }
}
