// Stand-in for the Unity engine's scene furniture with no behaviour here: Tree, WindZone and MovieTexture.
// Nothing is drawn, swayed or played; a movie is playing once played.
namespace UnityEngine
{
    public class Tree : Component
    {
    }

    public class WindZone : Component
    {
    }

    public sealed class MovieTexture : Texture
    {
        public AudioClip audioClip { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
    }
}
