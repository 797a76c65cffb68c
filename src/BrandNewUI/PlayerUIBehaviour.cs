using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace BrandNewUI
{
    /// <summary>
    /// Parent class for ui objects attached to player user interface. Handles player initialization and auto uninitialization.
    /// </summary>
    // ReSharper disable once PartialTypeWithSinglePart
    // ReSharper disable once CheckNamespace
    // ReSharper disable once RedundantExtendsListEntry
    public abstract class PlayerUIBehaviour : MonoBehaviour 
	{
        /// <summary>
        /// Locally controlled player
        /// </summary>
        [NotNull]
        public Player Player { get; private set; }

        /// <summary>
        /// Managing mappings for the player to avoid social conflicts 
        /// </summary>
        [NotNull]
        protected MappingController MappingController { get; private set; }

        /// <summary>
        /// Global game resource locator.
        /// </summary>
        [NotNull]
        protected GameServiceLocator Locator { get; private set; }

        /// <summary>
        /// Player UI holder which controls all PlayerUIBehaviour objects
        /// </summary>
        [NotNull]
        protected PlayerUIRoot PlayerUIRoot { get; private set; }

        /// <summary>
        /// Checks if client is a host
        /// </summary>
        public bool UIOwnerIsHost => Initialized && 
                                     Locator.ObjectCreator.DirectorReplica.PlayerInfos.FirstOrDefault(i => i.PlayerUID == Player.UID).IsHost;

        /// <summary>
        /// Was behaviour fully initialized or not
        /// </summary>
        public bool Initialized { get; private set; }

        /// <summary>
        /// User-defiend method to perform an initialization steps
        /// </summary>
        protected abstract void OnInit();

        /// <summary>
        /// User-defined method to perform updates on player ui root update
        /// </summary>
        protected abstract void OnUpdate();

        /// <summary>
        /// User-defined method to perform uninitialization steps
        /// </summary>
        protected abstract void OnUninit();

        /// <summary>
        /// Repeated calls are ignored, so the first player and services bound stay for the object's
        /// lifetime.
        /// </summary>
        public void Init([NotNull] Player player, [NotNull] MappingController mappingController, [NotNull] GameServiceLocator locator, [NotNull] PlayerUIRoot root)
		{
			if (Initialized)
				return;

			Player = player;
			MappingController = mappingController;
			Locator = locator;

			PlayerUIRoot = root;

			// Initialized is set before OnInit, so during OnInit UIOwnerIsHost can already read
			// Locator.
			Initialized = true;

			OnInit();
		}

		/// <summary>
		/// OnUpdate and OnUninit run only after Init. A behaviour that was never initialized never
		/// runs its subclass hooks.
		/// </summary>
		protected void Update()
		{
			if (Initialized == false)
				return;

			OnUpdate();
		}

		private void OnDestroy()
		{
			if (Initialized == false)
				return;

			OnUninit();
		}
	}
}
