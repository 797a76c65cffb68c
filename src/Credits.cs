/*
 * Credits screen that sends the Back input to the OnLeaveCredits event: Start builds a mapping set
 * and registers it with the mapping controller, and OnDestroy unregisters that same set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Credits : MonoBehaviour
{
    public LoadingController loaderPrefab;

    public BrandNewUI.MappingController MappingController;

    public BrandNewUI.KeyHint BackHint;

    private BrandNewUI.MappingSet m_Mappings;

    public event Action OnLeaveCredits;

    private void Start()
    {
        m_Mappings = new BrandNewUI.MappingSet(
            nameof(Credits),
            new Dictionary<BrandNewUI.InputAction, Action<BrandNewUI.InputKeyActionType>>
            {
                {
                    BrandNewUI.InputAction.Back, t =>
                    {
                        // Only the Down action type goes on to LoadMainScene, so other Back key
                        // action types do nothing.
                        if (t != BrandNewUI.InputKeyActionType.Down)
                        {
                            return;
                        }

                        LoadMainScene();
                    }
                }
            });

        MappingController.RegisterMapping(m_Mappings);

        BackHint.Init(MappingController);
    }

    private void OnDestroy()
    {
        // Passes the MappingSet instance that Start registered.
        MappingController.UnregisterMapping(m_Mappings);
    }

    public void LoadMainScene()
    {
        // If nothing is subscribed, nothing happens.
        OnLeaveCredits?.Invoke();
    }

    public Credits()
    {
    }
}
