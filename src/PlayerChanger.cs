/*
 * Replaces the character model under this object: SetPlayer stores an index, then old children
 * tagged PlayerMesh are destroyed and a prefab loaded from Resources is instantiated as a child.
 */
using UnityEngine;

public class PlayerChanger : MonoBehaviour {

	public enum Players {
		William,
		Cole,
		Oliver,
		Mandy
	}

	[SerializeField] private int currentPlayer = -1;

	[SerializeField] private string pathToPlayers = "";

	public void SetPlayer (int player) {
		currentPlayer = player;
		ChangePlayer();
	}

	private void ChangePlayer () {
		foreach (Transform child in transform) {
			if (child.CompareTag("PlayerMesh")) {
				Destroy(child.gameObject);
			}
		}

		// Index 2 loads pathToPlayers plus "Oliver".
		GameObject player = Instantiate(Resources.Load(pathToPlayers + ((Players) currentPlayer).ToString()) as GameObject);
		player.transform.parent = transform;
		player.transform.localPosition = new Vector3(0, -1.178f, 0);
		player.transform.localEulerAngles = Vector3.zero;
	}
}
