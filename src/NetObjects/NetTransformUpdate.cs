/*
 * An immutable record of one sync event passed to DataUpdated: position, rotation, whether it was
 * sent or received as Data or RPC, the dirty flag, and Time.unscaledTime taken at construction.
 */
using System;
using UnityEngine;

namespace NetObjects
{
    public struct NetTransformUpdate
    {
        public readonly float Time;
        public readonly Vector3 Position;
        public readonly Quaternion Rotation;
        public readonly NetTransformUpdateType Type;

        public readonly bool Dirty;

        public NetTransformUpdate(
            Vector3 position,
            Quaternion rotation,
            NetTransformUpdateType type,
            bool dirty)
        {
            Position = position;
            Rotation = rotation;
            Type = type;

            Time = UnityEngine.Time.unscaledTime;
            Dirty = dirty;
        }
    }
}
