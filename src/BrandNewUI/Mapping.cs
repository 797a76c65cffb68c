/*
 * Binds input actions to handlers in named sets. MappingSet turns each dictionary entry into a
 * Mapping tagged with the set it came from. CombinedMappingSet chains other sets lazily, and Add
 * and Subtract return a new instance without changing the current one, so a combination can be
 * shared and rebuilt without side effects.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace BrandNewUI
{
    public struct Mapping : IEquatable<Mapping>
    {
        public string Name => Set.Name;
        public readonly IMappingSet Set;
        public readonly InputAction Input;
        public readonly Action<InputKeyActionType> Action;

        public Mapping(IMappingSet set, InputAction input, Action<InputKeyActionType> action)
        {
            Set = set;
            Input = input;
            Action = action;
        }

        /// <summary>
        /// Mappings are equal when they come from the same set object, bind the same input and hold
        /// equal delegates. Delegate equality compares target and method, so a separately created
        /// delegate to the same method still matches.
        /// </summary>
        public bool Equals(Mapping other) => other.Set == Set
                                             && (Delegate)other.Action == Action
                                             && other.Input == Input;
    }

    public class MappingSet : IMappingSet
    {
        private readonly Dictionary<InputAction, Action<InputKeyActionType>> m_Mappings;
        private readonly string m_Name;

        public MappingSet(string name, Dictionary<InputAction, Action<InputKeyActionType>> mappings)
        {
            m_Mappings = mappings;
            m_Name = name;
        }

        public MappingSet(string name) : this(name, new Dictionary<InputAction, Action<InputKeyActionType>>()) { }

        public IEnumerable<Mapping> GetMappings()
        {
            foreach (var kvPair in m_Mappings)
            {
                yield return new Mapping(this, kvPair.Key, kvPair.Value);
            }
        }

        public string Name => m_Name;
    }


    public class CombinedMappingSet : IMappingSet
    {
        private readonly IEnumerable<IMappingSet> m_SubSets;

        private CombinedMappingSet(IEnumerable<IMappingSet> subSets)
        {
            m_SubSets = subSets;
        }

        /// <summary>
        /// Starts empty; sets are added through Add, which returns a new combination.
        /// </summary>
        public CombinedMappingSet() : this(new IMappingSet[0]) { }

        public string Name => string.Join(" + ", m_SubSets.Select(s => s.Name).ToArray());

        public IEnumerable<Mapping> GetMappings()
        {
            foreach (var set in m_SubSets)
            {
                // Null sub-sets are skipped when mappings are listed.
                if (set == null)
                    continue;
                foreach (var mapping in set.GetMappings())
                    yield return mapping;
            }
        }

        public CombinedMappingSet Add(params IMappingSet[] set) =>
            new CombinedMappingSet(m_SubSets.Concat(set));

        /// <summary>
        /// Except drops every listed set and also collapses duplicates among the sets that remain.
        /// </summary>
        public CombinedMappingSet Subtract(params IMappingSet[] set) =>
            new CombinedMappingSet(m_SubSets.Except(set));
    }

}
