/*
 * Base for tab pages. Each subclass supplies its TabType, the display name comes from a serialized
 * localization key and is uppercased, and showing or hiding a tab toggles its GameObject.
 */
using UnityEngine;

namespace BrandNewUI
{
    public abstract class TabAbstractController : PlayerUIBehaviour, ITabController
    {
        [SerializeField] private string _tabNameID;

        public string Name => _tabNameID.T().ToUpper();

        public abstract TabType TabType { get; }

        public virtual void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }
    }
}
