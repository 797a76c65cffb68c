/*
 * Debug component that records recent transform updates reported by the sibling
 * NetTransformBehaviour and shows them as points, with optional log lines and on-screen age
 * labels. Subscriptions to the update event and to camera post-render are made in OnEnable and
 * removed in OnDisable, so recording and GL drawing stop while the component is disabled. Each
 * update is drawn in a colour chosen by its type, with nine grey interpolated points between each
 * pair of consecutive buffered updates. Points are drawn through GL after each camera render and
 * through gizmos in the editor.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace NetObjects {
    [RequireComponent(typeof(NetTransformBehaviour))]
    public class NetTransformDebugger : MonoBehaviour {
        public bool DrawGizmos = true, DrawGL = true, DrawLabels;
        public bool WriteLogs = true;
        private NetTransformBehaviour m_NetTransform;
        /// <summary>
        /// Capacity of the update buffer.
        /// </summary>
        private const int UPDATES_AMOUNT = 50;

        private NetTransformBehaviour NetTransform {
            get { return m_NetTransform ?? (m_NetTransform = GetComponent<NetTransformBehaviour>()); }
        }

        private Color GetColor (NetTransformUpdate update) {
            // Receive data is green, receive RPC blue, send data red and send RPC yellow; any
            // other type throws, which aborts the whole draw pass.
            switch (update.Type) {
                case NetTransformUpdateType.ReceiveData:
                    return Color.green;
                case NetTransformUpdateType.ReceiveRpc:
                    return Color.blue;
                case NetTransformUpdateType.SendData:
                    return Color.red;
                case NetTransformUpdateType.SendRpc:
                    return Color.yellow;
                default:
                    throw new ArgumentException("Unknown update type: " + update.Type);
            }
        }

        private void OnDataUpdated (NetTransformUpdate obj) {
            if (WriteLogs) {
                // The dirty reasons are read from the behaviour at the moment of the event and
                // logged one per line.
                Debug.LogFormat("{0} update: pos {1} rot {2} time {3} type {4}\ndirty reasons:\n{5}", gameObject.name,
                    obj.Position, obj.Rotation,
                    obj.Time, obj.Type, string.Join("\n", NetTransform.DirtyReasons.ToArray()));
            }

            m_LastUpdates.Push(obj);
        }

        private void OnEnable () {
            Camera.onPostRender += PostRender;
            NetTransform.DataUpdated += OnDataUpdated;
        }

        private void OnDisable () {
            Camera.onPostRender -= PostRender;
            NetTransform.DataUpdated -= OnDataUpdated;
        }

        private void PostRender (Camera cam) {
            if (!DrawGL) {
                return;
            }

            // Called for every rendering camera, so the points appear in each of them.
            DrawPoints((pos, rot, col) => { DebugExtension.GLDrawPoint(pos, rot, col, cam); });
        }


        private void OnGUI () {
            if (!DrawLabels) {
                return;
            }

            foreach (NetTransformUpdate update in m_LastUpdates) {
                Vector3 pos = Camera.main.WorldToScreenPoint(update.Position);
                // The screen y is flipped because WorldToScreenPoint measures from the bottom of
                // the screen while GUI areas measure from the top.
                GUILayout.BeginArea(new Rect(new Vector2(pos.x, Screen.height - pos.y), new Vector2(500, 500)));
                GUI.color = GetColor(update);
                // Shows how many seconds of unscaled time have passed since the update's time
                // stamp.
                GUILayout.Label((Time.unscaledTime - update.Time).ToString());
                GUILayout.EndArea();
            }
        }

        private void OnDrawGizmos () {
            if (!DrawGizmos) {
                return;
            }

            DrawPoints((pos, rot, col) => { DebugExtension.GizmosDrawPoint(pos, rot, col); });
        }

        private void DrawPoints (Action<Vector3, Quaternion, Color> drawer) {
            for (int i = 0; i < m_LastUpdates.Size; i++) {
                NetTransformUpdate update = m_LastUpdates[i];
                drawer.Invoke(update.Position, update.Rotation, GetColor(update));

                // The last entry has no successor, so no connecting points are drawn after it.
                if (i != m_LastUpdates.Size - 1) {
                    const int DRAW_STEPS = 10;
                    NetTransformUpdate nextUpdate = m_LastUpdates[i + 1];
                    for (int j = 1; j < DRAW_STEPS; j++) {
                        // j runs from 1 to 9, so the points sit at 10% to 90% of the way between
                        // the two updates, leaving the ends to the coloured markers.
                        float part = (float)j / DRAW_STEPS;
                        Vector3 pos = Vector3.Lerp(update.Position, nextUpdate.Position, part);
                        Quaternion rot = Quaternion.Slerp(update.Rotation, nextUpdate.Rotation, part);
                        drawer.Invoke(pos, rot, m_BetweenColor);
                    }
                }
            }

        }

        private static readonly Color m_BetweenColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);

        private CircularBuffer<NetTransformUpdate> m_LastUpdates = new CircularBuffer<NetTransformUpdate>(UPDATES_AMOUNT);
    }
}
