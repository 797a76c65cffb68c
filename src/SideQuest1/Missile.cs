/*
 * A missile item that explodes on its first collision. The authority peer marks it exploded and
 * kills it. The dead-state change then plays the light and particle effect on each peer, while the
 * authority stops it, hides the mesh, plays the blast sound and starts a timeout that removes the
 * object after 5.4 seconds.
 */
using System.Collections;
using NetObjects;
using Transport;
using UnityEngine;

namespace SideQuest1
{
    public class Missile : ItemModel<MissileData>
    {
        public Light m_Light;
        public ParticleSystem m_Parts;
        public Renderer m_Mesh;
        public Collider collider;

        private Sound m_Sound;
        
        protected override void Awake()
        {
            base.Awake();
            m_Sound = gameObject.GetComponent<Sound>();
        }

        public void OnCollisionEnter(Collision collision)
        {
            if(Data.IsExploded == false)
            {
                // The collider is turned off on every peer so further contacts do not repeat the
                // hit.
                collider.enabled = false;
                if (this.HasAuthority)
                {
                    Data.IsExploded = true;
                    SetDirty("Missile was explode");
                    AuthDie();
                }
            }
        }

        protected override void HandleDeadChangeEvent(ObjModelDeadChange rpc)
        {
            base.HandleDeadChangeEvent(rpc);
            StartCoroutine(Destroying());
            if (HasAuthority)
            {
                GetComponent<Rigidbody>().velocity = Vector3.zero;
                m_Mesh.enabled = false;
                m_Sound.CmdPlay("RocketExplosion", 35f);
                Data.TimeLeft = StartTimeout();
            }
        }

        private IEnumerator Destroying()
        {
            m_Parts.Play();
            // Raises the light from 0 to 8 in nine steps of 0.05 seconds, about 0.45 seconds in
            // all, then switches it off.
            for(float intensity = 0; intensity <= 8; intensity += 1) 
            {
                m_Light.intensity = intensity;
                yield return new WaitForSeconds(0.05f);
            }
            m_Light.intensity = 0;
        }

        public override void OnUpdate()
        {
            if (AuthCheckTimeout(ref Data.TimeLeft, 5.4f))
                Remove();
        }

    }
}
