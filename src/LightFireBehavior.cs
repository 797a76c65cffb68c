/*
 * On use, tells the ILightFire component found on this object at Start to light, and logs an error
 * when none exists.
 */
using UnityEngine;

public class LightFireBehavior : Usable
{
    private ILightFire m_Fire;

    private void Start()
    {
        m_Fire = GetComponent<ILightFire>();
    }

    public override void Perform(KeyValueStorage.UID sender)
    {
        base.Perform(sender);

        if (m_Fire != null)
        {
            m_Fire.LightFire();
        }
        else
        {
            Debug.LogError("LightFire is null!");
        }
    }
}
