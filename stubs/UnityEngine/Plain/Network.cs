// Stand-in for the Unity engine's WWW and Ping. This machine has no internet and no request leaves it: a WWW
// request completes at once with an error and no text; a ping is never sent, so it never completes and its time
// stays -1.
namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        public WWW(string url) { }

        public bool isDone => true;
        public string text => "";
        public string error => "no network";

        public override bool keepWaiting => !isDone;
    }

    public sealed class Ping
    {
        public Ping(string address) { }

        public bool isDone => false;
        public int time => -1;

        public void DestroyPing() { }
    }
}
