/*
 * Fills a fixed set of save slots for a game, newest save first, and opens game creation with the
 * chosen save. Init wires the key hints to the root's mapping controller and subscribes to each
 * label. InitializeLabels then assigns the saves to the slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KeyValueStorage;
using UnityEngine;

namespace BrandNewUI
{
    [RequireComponent(typeof(CustomSelectableRoot))]
    [DisallowMultipleComponent]
    public class SaveSelectorMenu : MainMenuUIBehaviour
    {
        [SerializeField]
        private KeyHint[] m_Hints;
        [SerializeField]
        private List<SaveLabel> m_SaveLabels;
        [SerializeField]
        private Color m_DefaulInactiveLabelColor = new Color(0.5f, 0.5f, 0.5f, 1);

        public override void Init(MainMenuManager mainMenuManager, Action<MenuStateCode> changeStateAction, Action backAction)
        {
            base.Init(mainMenuManager, changeStateAction, backAction);

            foreach (var hint in m_Hints)
            {
                hint.Init(Root.MappingController);
            }

            foreach (var saveLabel in m_SaveLabels)
            {
                saveLabel.Init(m_DefaulInactiveLabelColor);
                saveLabel.SaveLabelSubmited += OnSaveLabelSubmited;
            }
        }

        public void OnDestroy()
        {
            foreach (var saveLabel in m_SaveLabels)
            {
                saveLabel.SaveLabelSubmited -= OnSaveLabelSubmited;
            }
        }

        public void InitializeLabels(string gameId)
        {
            // Subtracting a fixed date shifts every value equally, so the order is simply latest
            // write first.
            var loadableInfos = MainMenuManager.GetSaveGroup(gameId).OrderByDescending(kvsinfo => (kvsinfo.LastWriteTime - new DateTime(2010, 1, 1)).TotalSeconds).ToList();
            // Pads with nulls so each label gets an entry. With 2 saves and 4 labels, labels 0 and
            // 1 show saves and labels 2 and 3 show "-". Saves beyond the label count are not
            // shown.
            while (loadableInfos.Count < m_SaveLabels.Count)
            {
                loadableInfos.Add(null);
            }

            for (var i = 0; i < m_SaveLabels.Count; i++)
            {
                m_SaveLabels[i].SetSaveInfo(loadableInfos[i]);
            }
        }

        private void OnSaveLabelSubmited(SaveLabel saveLabel)
        {
            // Submits from empty slots do nothing.
            if (saveLabel.SaveInfo != null)
            {
                ChangeStateAction(MenuStateCode.CreateGame);
                // The save is handed to the CreateGame screen only after the state change to
                // CreateGame has been requested.
                MainMenuManager.CreateGame.SetSaveData(saveLabel.SaveInfo);
            }
        }
    }
}
