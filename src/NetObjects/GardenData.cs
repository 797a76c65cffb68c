/*
 * Synced store of crops keyed by plot id. The single DictionaryWrapper tells the NetDataAuto base
 * how to read and write the Planted dictionary. It handles the string keys itself and passes
 * Vegetable values to Vegetable's own Serialize and Deserialize.
 */
using System.Collections;
using System.Collections.Generic;

namespace NetObjects
{
    public sealed class GardenData : NetDataAuto, IEnumerable<Vegetable>
    {
        private readonly List<IWrapper> m_Wrappers;
        protected override List<IWrapper> GetWrappers()
        {
            return m_Wrappers;
        }   
        
        private Dictionary<string, Vegetable> m_Planted = new Dictionary<string, Vegetable>();

        public GardenData()
        {
            // The setter lambda lets the wrapper replace the whole dictionary, which is why
            // m_Planted is not readonly.
            m_Wrappers = new List<IWrapper>
            {
                new DictionaryWrapper<string, Vegetable>((v) => m_Planted = v, () => m_Planted, "Planted",
                    r => r.ReadString(), Vegetable.Deserialize,
                    (w, s) => w.Write(s), Vegetable.Serialize)    
            };
        }
        
        public override NetDataType DataType => NetDataType.Garden;

        public Vegetable Get(string placeId)
        {
            Vegetable vegetable = null;
            // TryGetValue leaves vegetable null when the plot is empty, so callers get null rather
            // than an exception.
            m_Planted.TryGetValue(placeId, out vegetable);
            return vegetable;
        }

        public bool Has(string placeId)
        {
            return m_Planted.ContainsKey(placeId);
        }

        public void Set(string placeId, Vegetable vegetable)
        {
            m_Planted[placeId] = vegetable;
        }
        
        public IEnumerator<Vegetable> GetEnumerator()
        {
            return m_Planted.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_Planted.Values.GetEnumerator();
        }
    }
}
