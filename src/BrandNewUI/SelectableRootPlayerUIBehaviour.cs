/*
 * A PlayerUIBehaviour base that wraps the CustomSelectableRoot on the same object. Root fetches
 * that component lazily and initializes it with this behaviour's MappingController once this
 * behaviour is itself initialized. OnInit passes the root's selection and rebuild events on to
 * overridable methods. After a rebuild, any selectable whose PlayerUIBehaviour is not yet
 * initialized gets this behaviour's player, mapping controller, locator and UI root. Enumeration
 * and the implicit conversion both delegate to the root.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BrandNewUI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(CustomSelectableRoot))]
    public abstract class SelectableRootPlayerUIBehaviour : PlayerUIBehaviour, IEnumerable<CustomSelectable>
    {
        private CustomSelectableRoot m_Root;
        public CustomSelectableRoot Root
        {
            get
            {
                if (this.m_Root == null)
                {
                    this.m_Root = base.GetComponent<CustomSelectableRoot>();
                }
                // The root is initialized here as well as in OnInit, so it is ready however early
                // Root is read after this behaviour's own initialization.
                if (this.Initialized && !this.m_Root.Initialized)
                {
                    this.m_Root.Init(this.MappingController);
                }
                return this.m_Root;
            }
        }
        public CustomSelectable CurrentSelectable
        {
            get
            {
                return this.Root.CurrentSelectable;
            }
        }
        /// <summary>
        /// Unity calls this in the editor when values change or the script loads. A missing root
        /// component is added and then rebuilt, with an error logged so the change is visible.
        /// </summary>
        private void OnValidate()
        {
            if (base.GetComponent<CustomSelectableRoot>() != null)
            {
                return;
            }
            Debug.LogErrorFormat("Validating '{0}' on {1} game object: 'CustomSlectableRoot' component added.", new object[]
            {
                typeof(SelectableRootPlayerUIBehaviour).Name,
               base.gameObject.name
            });
            base.gameObject.AddComponent<CustomSelectableRoot>();
            this.Root.Rebuild();
        }
        protected override void OnInit()
        {
            this.Root.Init(this.MappingController);
            this.Root.WasSelected += this.WasSelected;
            this.Root.WasSelectedAfterAltMove += this.WasSelectedAfterAltMove;
            this.Root.BeforeRebuild += this.BeforeRebuild;
            this.Root.AfterRebuild += this.AfterRebuild;
        }
        protected override void OnUninit()
        {
            this.Root.WasSelected -= this.WasSelected;
            this.Root.WasSelectedAfterAltMove -= this.WasSelectedAfterAltMove;
            this.Root.BeforeRebuild -= this.BeforeRebuild;
            this.Root.AfterRebuild -= this.AfterRebuild;
        }
        /// <summary>
        /// Every subclass must handle selection changes reported by the root.
        /// </summary>
        protected abstract void WasSelected(CustomSelectable s);
        protected virtual void WasSelectedAfterAltMove(CustomSelectable s)
        {
        }
        protected virtual void BeforeRebuild()
        {
        }
        protected virtual void AfterRebuild()
        {
            // Before initialization there is no player, locator or UI root to pass on to the
            // children.
            if (!this.Initialized)
            {
                return;
            }
           
            using (IEnumerator<CustomSelectable> enumerator = this.Root.GetEnumerator())
            {
                while (enumerator.MoveNext() == true)
                {
                    CustomSelectable s = enumerator.Current;
                    PlayerUIBehaviour component = s.GetComponent<PlayerUIBehaviour>();
                    if (component != null && !component.Initialized)
                    {
                        // Only components not yet initialized are touched, so selectables that
                        // survive a rebuild are not initialized twice.
                        component.Init(this.Player, this.MappingController, this.Locator, this.PlayerUIRoot);
                    }
                }
            }
        }
        public bool BlockMoveSelection
        {
            get
            {
                return this.Root.BlockMoveSelection;
            }
            set
            {
                this.Root.BlockMoveSelection = value;
            }
        }
       public IEnumerator<CustomSelectable> GetEnumerator()
        {
            return this.Root.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.Root.GetEnumerator();
        }
        /// <summary>
        /// Lets a subclass be passed wherever a CustomSelectableRoot is expected; a null argument
        /// throws when Root is read.
        /// </summary>
        public static implicit operator CustomSelectableRoot(SelectableRootPlayerUIBehaviour b)
        {
            return b.Root;
        }
    }
}
