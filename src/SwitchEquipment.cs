/*
 * Rebinds the skinned meshes of a wearable object onto a character's skeleton by matching bone
 * names, and places the copies under one container that is a child of the character. AddEquipment
 * builds the container, then ProcessBonedObject makes a new SkinnedMeshRenderer for each source
 * renderer, maps its bones through FindChildByName, and reports the container through the
 * callback.
 */
using UnityEngine;

public class SwitchEquipment
{

    public delegate void ReturnObject(ItemType itemType, GameObject obj);

    private GameObject wearableObject;
    private Transform parentTransform;
    private ItemType currentType;
    private GameObject wearsContainer;

    public SwitchEquipment(GameObject wear, Transform player, ItemType type)
    {
        this.currentType = type;
        this.wearableObject = wear;
        this.parentTransform = player;
    }

    public void AddEquipment(ReturnObject rObject)
    {
        // The container must exist before ProcessBonedObject runs, since each new renderer object
        // is parented to it.
        wearsContainer = new GameObject(wearableObject.name);
        wearsContainer.transform.parent = parentTransform;

        foreach (var bones in wearableObject.GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            ProcessBonedObject(bones, rObject);
        }

    }
    private void ProcessBonedObject(SkinnedMeshRenderer p_Renderer, ReturnObject rObject)
    {
        GameObject go_New = new GameObject(p_Renderer.gameObject.name);
        SkinnedMeshRenderer r_Renderer = go_New.AddComponent(typeof(SkinnedMeshRenderer)) as SkinnedMeshRenderer;

        Transform[] transHolder = new Transform[p_Renderer.bones.Length];
        Transform rootBone = null;

        for (int i = 0; i < p_Renderer.bones.Length; ++i)
        {
            transHolder[i] = FindChildByName(p_Renderer.bones[i].name, parentTransform);
            // The root bone is found by name among the bones, and it stays null if none matches.
            if (p_Renderer.bones[i].name == p_Renderer.rootBone.name)
            {
                rootBone = transHolder[i];
            }
        }

        r_Renderer.bones = transHolder;
        r_Renderer.rootBone = rootBone;
        r_Renderer.sharedMesh = p_Renderer.sharedMesh;
        r_Renderer.materials = p_Renderer.materials;
        go_New.transform.parent = wearsContainer.transform;
        go_New.layer = parentTransform.gameObject.layer;

        // The callback runs once per renderer, so a wearable with three renderers reports the same
        // container three times.
        if (rObject != null)
        {
            rObject(currentType, wearsContainer);
        }
    }

    /// <summary>
    /// A depth-first search that checks the node itself before its children and returns the first
    /// match, or null.
    /// </summary>
    private Transform FindChildByName(string ThisName, Transform ThisGObj)
    {
        if (ThisGObj.name == ThisName)
            return ThisGObj.transform;

        foreach (Transform child in ThisGObj)
        {
            var foundObj = FindChildByName(ThisName, child);
            if (foundObj != null)
            {
                return foundObj;
            }
        }
        return null;
    }
}
