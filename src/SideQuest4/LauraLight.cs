/*
 * Recolours a light when Laura's state changes. Emergency and deactivate commands map to the
 * Active and Error states, and each visual handler fades the light to zero, swaps the colour and
 * fades it back up.
 */
using System.Collections;
using NetObjects;
using Transport;
using UnityEngine;

namespace SideQuest4
{
    public class LauraLight : Terminal
    {
        [SerializeField] private Color m_EmeregencyColor;
        [SerializeField] private Color m_SadColor;
        public override void CreateInitialData()
        {
            base.CreateInitialData();
            Subscribe(CustomMsgType.LauraEmergencyCmd);
            Subscribe(CustomMsgType.LauraDeactivateCmd);
        }

        public override void OnInit(bool hasAuthority)
        {
            base.OnInit(hasAuthority);
            Identity.RegisterCommandHandler<LauraEmergencyCmd>(ReceiveLauraEmergencyCmd);
            Identity.RegisterCommandHandler<LauraDeactivateCmd>(ReceiveLauraDeactivateCmd);
        }

        private void ReceiveLauraDeactivateCmd(LauraDeactivateCmd a)
        {
            AuthSetState(TerminalState.Error);
            AuthPerform();
        }

        private void ReceiveLauraEmergencyCmd(LauraEmergencyCmd a)
        {
            AuthSetState(TerminalState.Active);
            AuthPerform();
        }

        protected override void VisualPerformError(KeyValueStorage.UID sender)
        {
            base.VisualPerformError(sender);
            StartCoroutine(ChangeColor(m_SadColor));
        }

        protected override void VisualPerformActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformActive(sender);
            StartCoroutine(ChangeColor(m_EmeregencyColor));
        }


        private IEnumerator ChangeColor(Color p_Color)
        {
            Light l_Light = GetComponent<Light>();
            var l_Intensity = l_Light.intensity;
            // Step and wait are both 1/(intensity*10), so each fade lasts about intensity seconds:
            // for intensity 2 the step is 0.05, and about 40 steps of 0.05 s take about 2 s down
            // and 2 s up.
            for (float i = l_Intensity; i >= 0 ; i-=1/(l_Intensity*10))
            { 
                l_Light.intensity = i;
                yield return new WaitForSeconds(1 / (l_Intensity * 10));
            }
            // The colour changes only at the dark point, between the two ramps.
            l_Light.color = p_Color;
            // The ramp climbs back toward the intensity read at the start, restoring the original
            // brightness level.
            for (float i = 0; i <= l_Intensity ; i+=1/(l_Intensity*10))
            {
                l_Light.intensity = i;
                yield return new WaitForSeconds(1 / (l_Intensity * 10));
            }
            yield return null;
        }
    }
}
