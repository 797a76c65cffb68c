// Stand-in for the Unity engine's UnityEngine.Playables PlayableDirector. Its timeline asset is not here, so
// its duration is 0 and playing it plays nothing; it keeps the start time it is given.
namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour
    {
        public double duration => 0d;
        public double initialTime { get; set; }

        public void Play() { }
    }
}
