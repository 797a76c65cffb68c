/*
 * When used, asks every ceiling fade terminal in the inspector-assigned list to unfade; the sender
 * is ignored.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NetObjects {
	public class CeilingUsableUnfader : UsableBehaviour {

        [SerializeField]
        private List<CeilingFadeTerminal> m_CeilingTerminals;

        public override void Perform(KeyValueStorage.UID sender)
        {
            foreach(var terminal in m_CeilingTerminals)
                terminal.CmdUnfade();
        }
    }
}
