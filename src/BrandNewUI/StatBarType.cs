/*
 * Stat bar kinds; each picks a main color, and stamina bars survive at zero.
 */
using UnityEngine;

namespace BrandNewUI
{
    public enum StatBarType
    {
        HealthBar,
        StaminaBar,
        CampfireBar
    }
}
