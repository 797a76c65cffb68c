/*
 * Shows a subtitle once per trigger to the players standing in a notify area. The first Player to
 * enter the trigger marks the synced SubtitlesTriggerData as used. It then sends ShowSubtitlesCmd
 * to every Player on the Player layer found inside m_SubtitlesAreaOfNotify.
 */
using System.Collections.Generic;
using System.Linq;
using Transport;
using UnityEngine;

namespace NetObjects
{
	/// <summary>
	/// Carries a single flag, which Serialize and Deserialize must keep writing and reading in the
	/// same position.
	/// </summary>
	public class SubtitlesTriggerData : NetData
	{
		public bool Used;

		public override NetDataType DataType
		{
			get
			{
				return NetDataType.SubtitlesTriggerData;
			}
		}

		public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
		{
			this.Used = reader.ReadBoolean();
		}

		public override void Serialize(NetworkWriter writer)
		{
			writer.Write(this.Used);
		}
	}

	public class SubtitlesTrigger : NetBehaviour<SubtitlesTriggerData>
	{
		[SerializeField]
		private BoxCollider m_SubtitlesAreaOfNotify;

		[SerializeField]
		private string m_SubtitlesNameKey;

		[SerializeField]
		private string m_SubtitlesTextKey;

		[SerializeField]
		private float m_LifeTime;

		private void OnTriggerEnter(Collider other)
		{
			// Requires authority, an unused trigger and a collider with a Player component. Used
			// is set and marked dirty before sending, so later entries are ignored.
			if (base.HasAuthority && !base.Data.Used && !(other.GetComponent<Player>() == null))
			{
				base.Data.Used = true;
				base.SetDirty();
				foreach (Player objectsInArea in GetObjectsInArea<Player>(this.m_SubtitlesAreaOfNotify, 1 << LayerMask.NameToLayer("Player")))
				{
					ShowSubtitlesCmd cmd = new ShowSubtitlesCmd
					{
						Name = this.m_SubtitlesNameKey,
						Text = this.m_SubtitlesTextKey,
						Time = this.m_LifeTime
					};
					objectsInArea.SendCommand(cmd);
				}
			}
		}

		/// <summary>
		/// Queries a box at the collider's world center with half extents of size / 2 (size (4, 2,
		/// 6) gives (2, 1, 3)). The query ignores trigger colliders and drops hits without a T
		/// component.
		/// </summary>
		public static IEnumerable<T> GetObjectsInArea<T>(BoxCollider collider, int layerMask = -1) where T : Component
		{
			Collider[] source = Physics.OverlapBox(collider.transform.TransformPoint(collider.center), collider.size / 2f, collider.transform.rotation, layerMask, QueryTriggerInteraction.Ignore);
			return from x in (from col in source
			select col.GetComponent<T>()).Where(delegate(T obj)
			{
				return obj != null;
			})
			select x;
		}

		/// <summary>
		/// Same query with a sphere of the collider's radius around its world center.
		/// </summary>
		public static IEnumerable<T> GetObjectsInArea<T>(SphereCollider collider, int layerMask = -1) where T : Component
		{
			Collider[] source = Physics.OverlapSphere(collider.transform.TransformPoint(collider.center), collider.radius, layerMask, QueryTriggerInteraction.Ignore);
			return from x in (from col in source
			select col.GetComponent<T>()).Where(delegate(T obj)
			{
				return obj != null;
			})
			select x;
		}
	}
}
