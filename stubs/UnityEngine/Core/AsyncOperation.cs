// Stand-in for the Unity engine's AsyncOperation and ResourceRequest.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        // A new operation is finished; scene loads set their own progress as they go.
        public AsyncOperation() { }

        internal AsyncOperation(float progress)
        {
            this.progress = progress;
            isDone = false;
        }

        public bool isDone { get; private set; } = true;

        public float progress { get; internal set; } = 1f;

        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            progress = 1f;
            isDone = true;
            completed?.Invoke(this);
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal ResourceRequest(Object asset) => this.asset = asset;

        public Object asset { get; }
    }
}
