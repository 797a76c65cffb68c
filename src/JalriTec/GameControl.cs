using UnityEngine;

namespace JalriTec {
    public class GameControl : MonoBehaviour {

        // Update is called once per frame
        void Update() {
            if (Input.GetKeyDown(KeyCode.Escape)) { Application.Quit(); }
            // Submit reloads the scene at build index 0, which restarts the game.
            if (Input.GetButtonDown("Submit")) { Application.LoadLevel(0); }
        }
    }
}
