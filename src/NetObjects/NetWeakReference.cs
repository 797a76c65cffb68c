/*
 * Refers to a networked object by its UID and resolves it once through the object creator when
 * built from a behaviour and a UID. Equality and hashing use only the UID, so two references to
 * the same object compare equal whatever they cached.
 */
using System;

namespace NetObjects
{
    public class NetWeakReference<T> : IEquatable<NetWeakReference<T>>
        where T : class
    {
        private readonly NetObjectCreator m_ObjectCreator;
        private T m_Cache;

        /// <summary>
        /// Leaves UID at its default value and the cached object null.
        /// </summary>
        public NetWeakReference(NetObjectCreator objCreator)
        {
            m_ObjectCreator = objCreator;
        }
        
        public NetWeakReference (NetBehaviour behaviour, KeyValueStorage.UID uid) : this(behaviour.Locator.ObjectCreator)
        {
            UID = uid;
            // The object is looked up only here; later changes to UID do not refresh the cached
            // object.
            m_Cache = m_ObjectCreator.Get<T>(UID);
        }

        public KeyValueStorage.UID UID { get; set; }

        public static implicit operator T(NetWeakReference<T> reference)
        {
            return reference.AsReference();
        }
        
        public T AsReference()
        {
            return m_Cache;
        }
        
        public override int GetHashCode()
        {
            // The UID is taken as an unsigned 32-bit value and reinterpreted as an int, so values
            // above int.MaxValue become negative hash codes.
            return (int)(uint) UID;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            return obj is NetWeakReference<T> && (obj as NetWeakReference<T>).UID == UID;
        }
        
        public bool Equals(NetWeakReference<T> other)
        {
            if (other == null)
                return false;
            return other.UID == UID;
        }
    }
}
