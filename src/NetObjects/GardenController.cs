/*
 * Networked owner of a garden's planted crops. Changes go through the Auth methods, which act only
 * with authority. Each one updates the shared GardenData, marks it dirty and sends a
 * GardenChangedRpc naming the plot. Every peer's RPC handler turns that message into the
 * PlaceChanged event, so listeners learn which plot changed. The read methods work on any peer
 * against the synced data, and GetStatus turns elapsed time into a growth stage using the day
 * counts from GardenSystem.
 */
using System;
using Transport;
using UnityEngine;

namespace NetObjects
{
    public class GardenController : NetBehaviour<GardenData>
    {
        [SerializeField] private GardenSystem m_GardenSystem = null;
        
        public GardenSystem GardenSystem => m_GardenSystem;
        
        public override void OnInit(bool hasAuthority)
        {
            base.OnInit(hasAuthority);

            Identity.RegisterRPCHandler<GardenChangedRpc>(cmd =>
            {
                Invoke(cmd.PlaceId);
            });
        }

        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check.
        /// </summary>
        public event Action<string> PlaceChanged = a => { };

        private void Invoke(string placeId)
        {
            PlaceChanged(placeId);
        }
        
        public void AuthAdd(string placeId, string vegetableId, float time)
        {
            if(!HasAuthority)
            {
                Debug.LogError("Trying to add plant without authority");
                return;
            }

            // Replaces any crop already on this plot.
            Vegetable vegetable = new Vegetable(vegetableId, time, m_GardenSystem.GetVegetableCount(vegetableId));
            Data.Set(placeId, vegetable);

            SetDirty();

            SendChangeRpc(placeId);
        }

        public void AuthSetCount(string placeId, int count)
        {
            if(!HasAuthority)
            {
                Debug.LogError("Trying to change plant count without authority");
                return;
            }

            Vegetable vegetable = Data.Get(placeId);
            // Unplanted plots are ignored, and no RPC is sent.
            if (vegetable == null)
            {
                return;
            }

            vegetable.Count = count;
            SetDirty();

            SendChangeRpc(placeId);
        }

        public void AuthResetStatus(string placeId)
        {
            if(!HasAuthority)
            {
                Debug.LogError("Trying to reset status without authority");
                return;
            }

            Vegetable vegetable = Data.Get(placeId);
            if (vegetable == null)
            {
                return;
            }

            // Restarts the growth clock and refills the crop to its full count.
            vegetable.Time = StartTimeout();
            vegetable.Count = vegetable.MaxCount;
            SetDirty();

            SendChangeRpc(placeId);
        }

        private void SendChangeRpc(string placeId)
        {
            if(!HasAuthority)
            {
                Debug.LogError("Trying call SendChangeRpc without authority");
                return;
            }

            GardenChangedRpc rpc = new GardenChangedRpc();
            rpc.PlaceId = placeId;
            SendRpc(rpc);
        }

        public bool Has(string placeId)
        {
            return Data.Has(placeId);
        }

        public IVegetableReadOnly Get(string placeId)
        {
            // Returns null for an unplanted plot.
            return Data.Get(placeId);
        }

        public float GetTime(string placeId)
        {
            var garden = Data.Get(placeId);
            if (garden != null)
            {
                return garden.Time;
            }

            // Plots with no crop report a time of 0.
            return 0;
        }

        public VegetableStatus GetStatus(string placeId)
        {
            var garden = Data.Get(placeId);

            if (garden == null)
            {
                return VegetableStatus.NotPlanted;
            }

            // Elapsed time, in day cycles, since planting or the last reset.
            var days = (StartTimeout() - garden.Time) / Locator.DayNightControl.DayCycleLength;

            // With a four-day item, 1.5 days is Planted (under half), 3 days is Growing, and 4 or
            // more days is Growed.
            if (days < m_GardenSystem.GetDayCount(garden.Id) * 0.5f)
            {
                return VegetableStatus.Planted;
            }

            if (days >= m_GardenSystem.GetDayCount(garden.Id))
            {
                return VegetableStatus.Growed;
            }

            return VegetableStatus.Growing;
        }
    }
}
