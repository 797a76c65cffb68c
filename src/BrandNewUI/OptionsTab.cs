/*
 * Base for an options tab: subclasses name the tab, give its type and options, and set
 * MappingController in Init, while SetActive shows or hides the whole tab object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrandNewUI
{
    public abstract class OptionsTab : MonoBehaviour, ITabController
    {
        public abstract string Name { get; }
        public abstract TabType TabType { get; }
        public abstract IEnumerable<Option> AllOptions { get; }

        public MappingController MappingController { get; protected set; }

        public abstract void Init(MappingController controller);

        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }
    }
}
