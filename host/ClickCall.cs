// A clickable part of a scene whose click calls a method of a component of the scene, as a Button's listener set in
// the scene file does (the engine keeps such a call with the object and retargets it in copies). The start uses it
// where the game's code has a public method for a part of a scene that it does not wire itself.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    public class ClickCall : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] Component m_Target;
        [SerializeField] string m_Method;

        // A child with a label (a fixed text) whose left click calls the method of the target.
        public static ClickCall Make(Transform parent, string name, string label, Component target, string method)
        {
            GameObject go = SceneBuilder.Obj(name, parent);
            MenuScenes.Label(go.transform, "Label", label, true);
            var call = go.AddComponent<ClickCall>();
            call.m_Target = target;
            call.m_Method = method;
            return call;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && m_Target != null && isActiveAndEnabled)
                m_Target.SendMessage(m_Method, SendMessageOptions.RequireReceiver);
        }
    }
}
