using UnityEngine;

public class LocalQuestReachTrigger : MonoBehaviour
{
#if UNITY_EDITOR
    public Color DebugColor;

    protected void OnDrawGizmos()
    {
        Gizmos.color = DebugColor;
        Gizmos.DrawSphere(transform.position, transform.localScale.x / 2f);
    }
#endif

    [SerializeField]
    private string ReachStepId;

    private void OnTriggerEnter(Collider other)
    {
        var player = other.GetComponent<Player>();
        if (player == null)
            return;

        if (player.HasAuthority)
            player.QuestSystem.NotifyEvent(new QuestEvent.Reach(ReachStepId));
    }
}
