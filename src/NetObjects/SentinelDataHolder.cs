/*
 * Network behaviour that exposes a sentinel's replicated electric-hit flag and its list of
 * smokeguy UIDs; each setter changes the data and marks it dirty with a reason label.
 */
using System.Collections.Generic;
using KeyValueStorage;


namespace NetObjects
{
    public class SentinelDataHolder : NetBehaviour<SentinelDataHolderData>
    {
        public bool HittedByElectricity => Data.HittedByElectricity;
        
        public List<UID> Smokeguys => Data.Smokeguys;
        
        public override void OnUpdate()
        {
            base.OnUpdate(); 
        }
        
        public void AuthSetElectricHit()
        {
            Data.HittedByElectricity = true;
            SetDirty("Hitted by electricity");
        }
        
        public void AuthAddSmokeguy(UID uid)
        {
            // Only the authority may append, and duplicate UIDs are not filtered.
            if (!HasAuthority)
                return;

            Data.Smokeguys.Add(uid);
            SetDirty("Smokeguy added");
        }
    }
}
