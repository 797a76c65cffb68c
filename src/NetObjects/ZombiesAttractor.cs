/*
 * Redirects nearby enemies. On use it finds Creature components inside a sphere on the Enemy
 * layer, sends those with a matching id a command to go to the attraction point, and plays a
 * sound. Two static helpers return the components of a given type on colliders that overlap a box
 * or sphere collider's volume.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NetObjects {
  [RequireComponent(typeof(Sound))]
  public class ZombiesAttractor : UsableCmd {
    [SerializeField] private SphereCollider m_AttractionArea;
    [SerializeField] private Transform m_AttractionPoint;
    [SerializeField] private string m_SoundId;

    private Sound m_Sound;
    private Sound Sound { get { return m_Sound ?? (m_Sound = GetComponent<Sound>()); } }

    public override void AuthPerform(KeyValueStorage.UID sender) {
      base.AuthPerform(sender);

      var zoms = GetObjectsInArea<Creature>(m_AttractionArea, 1 << LayerMask.NameToLayer("Enemy"));
      foreach (var zom in zoms) {
        // Only creatures whose id equals this literal are redirected; others in range are ignored.
        if (zom.id == "Mutant") {
          zom.SendCommand(new Transport.CreatureSetDestinationPointCmd { DestinationPoint = m_AttractionPoint.position });
        }
      }

      // The sound plays even when no creature was found.
      Sound.CmdPlay(m_SoundId, 30f);
    }

    public static IEnumerable<T> GetObjectsInArea<T>(BoxCollider collider, int layerMask = -1) where T : Component {
      // Uses the box centre in world space and half extents. For example, a size of (4, 2, 6)
      // gives half extents of (2, 1, 3). Trigger colliders are ignored.
      var z = Physics.OverlapBox(collider.transform.TransformPoint(collider.center), collider.size / 2, collider.transform.rotation, layerMask, QueryTriggerInteraction.Ignore);
      // The overlap query runs at once, but GetComponent and the null filter run lazily each time
      // the result is enumerated. Colliders without a T are dropped.
      var f = z.Select(col => col.GetComponent<T>()).Where(obj => obj != null);
      return f;
    }

    public static IEnumerable<T> GetObjectsInArea<T>(SphereCollider collider, int layerMask = -1) where T : Component {
      // The sphere query uses the collider's radius as given and skips trigger colliders.
      var z = Physics.OverlapSphere(collider.transform.TransformPoint(collider.center), collider.radius, layerMask, QueryTriggerInteraction.Ignore);
      var f = z.Select(col => col.GetComponent<T>()).Where(obj => obj != null);
      return f;
    }
  }
}
