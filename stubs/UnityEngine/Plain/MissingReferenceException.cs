// Stand-in for the Unity engine's MissingReferenceException: what the engine throws when a destroyed object is
// used.
using System;

namespace UnityEngine
{
    public class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }

        public MissingReferenceException(string message) : base(message) { }
    }
}
