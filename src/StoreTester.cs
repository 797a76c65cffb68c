/*
 * A base component with a GUI helper that shows a store's object count, optionally its hashes, and
 * a toggle that lists each object through ToString.
 */
using UnityEngine;

public class StoreTester : MonoBehaviour {
    protected void StoreGUI<T0, T1>(KeyValueStorage.KVStoreBase<T0, T1> store, ref bool openStore, bool analyze = true) where T0 : KeyValueStorage.KVObject, T1 where T1 : KeyValueStorage.IKVObject {
        GUILayout.BeginHorizontal();
        GUILayout.Label("Object count: " + store.Count);
        if (analyze) {
            GUILayout.Label("Average size: " + AverageSize(store));
            GUILayout.Label("Store UID hash: " + store.GetUIDHash() + " full hash: " + store.GetHashCode());
        }

        // openStore is passed by ref so the caller keeps the toggle state across frames; the
        // listing is drawn only while it is true.
        openStore = GUILayout.Toggle(openStore, "Display store");
        GUILayout.EndHorizontal();
        if (openStore) {
            GUILayout.BeginVertical();
            foreach (var obj in store) {
                GUILayout.Label(obj.ToString());
            }

            GUILayout.EndVertical();
        }
    }

    private int AverageSize<T0, T1>(KeyValueStorage.KVStoreBase<T0, T1> store) where T0 : KeyValueStorage.KVObject, T1 where T1 : KeyValueStorage.IKVObject { return 0; }
}
