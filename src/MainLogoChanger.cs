/*
 * Plays the intro and can later run a black screen transition. On start, the object stays alive
 * across scene loads and runs a coroutine that loads the audio assets, starts loading the main
 * menu with activation held back, and fades a black overlay out. Once loading reaches 0.9 it lets
 * the scene activate. FadeOut fades the overlay in, hides the text and logo images, fades the
 * overlay out again, and then calls the caller's delegate. The static inst points to the instance
 * whose Start ran last.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.SceneManagement;

public class MainLogoChanger : MonoBehaviour {
	public static MainLogoChanger inst;

	[SerializeField] private Image obverel;
	[SerializeField] private Image jalnoro;
	[SerializeField] private Image black;
	[SerializeField] private Text text;
	private AsyncOperation ao;

	void Awake () {

	}

	void Start () {
		inst = this;
		StartCoroutine (textScreenAppear ());
		// Keeping the object alive means the overlay and inst remain usable after the main menu
		// scene replaces the current one.
		DontDestroyOnLoad (gameObject);
	}

	private IEnumerator textScreenAppear(){
		ResourceRequest requestAudios = Resources.LoadAsync<AudioAssets>("Data/Audios");
		yield return requestAudios;
		// The scene load starts only after the audio asset has loaded. Activation is then held
		// off, so AudioAssets.instance is set before the menu can activate.
		ao = SceneManager.LoadSceneAsync (Scenes.MainMenu);
		// While activation is disabled, Unity's AsyncOperation stops at a progress of 0.9, which
		// is the value the wait loop below polls for.
		ao.allowSceneActivation = false;
		AudioAssets.instance = (AudioAssets)requestAudios.asset;
		float time = 0;
		Color tmpc = Color.black;
		while (time < 1) {
			time += Time.deltaTime;
			// Alpha falls from 1 to 0 over about one second of frame time. For example, at time
			// 0.25 the alpha is 0.75.
			tmpc.a = 1 - time;
			black.color = tmpc; 
			yield return new WaitForEndOfFrame ();
		}
		// The last frame can push time past 1 and leave a slightly negative alpha, so the overlay
		// is set to exactly transparent here.
		tmpc.a = 0;
		black.color = tmpc;
		while (ao.progress != 0.9f) {
			yield return new WaitForEndOfFrame();
		}
		ao.allowSceneActivation = true;
		yield return null;
	}

	public delegate void SimpleDelegate();

	public void FadeOut(SimpleDelegate simple){
		StartCoroutine (textScreenDisappear (simple));
	}

	private IEnumerator textScreenDisappear(SimpleDelegate simple){
		float time = 0;
		Color tmpc = Color.black;
		// The do-while exits only once time exceeds 1, so the overlay ends fully black before the
		// images are hidden.
		do {
			time += Time.deltaTime;
			tmpc.a = time;
			black.color = tmpc; 
			yield return new WaitForEndOfFrame();
		} while(time <= 1);
		black.color = tmpc;
		text.gameObject.SetActive (false);
		jalnoro.gameObject.SetActive (false);
		obverel.gameObject.SetActive (false);
		// The fade back starts from the alpha that was reached and runs until it drops below zero.
		// The delegate runs only after both phases have finished.
		time = tmpc.a;
		do {
			time -= Time.deltaTime;
			tmpc.a = time;
			black.color = tmpc; 
			yield return new WaitForEndOfFrame();
		} while(time >= 0);
		simple ();
	}


	/// <summary>
	/// Each logo waits a second, fades in and out over a second each; the first call chains into
	/// obverel, which then fades to black and opens the main menu.
	/// </summary>
	private IEnumerator StartFadeLogo(Image image, bool go = false){
		float time = 0;
		Color tmpc = Color.white;
		tmpc.a = time;
		yield return new WaitForSeconds (1f);
		while (time < 1) {
			time += Time.deltaTime;
			tmpc.a = time;
			image.color = tmpc;
			yield return new WaitForEndOfFrame ();
		}
		yield return new WaitForSeconds (1f);
		while (time > 0) {
			time -= Time.deltaTime;
			tmpc.a = time;
			image.color = tmpc;
			yield return new WaitForEndOfFrame ();
		}
		if (go) {
			time = 0;
			tmpc = Color.black;
			while (time < 1) {
				time += Time.deltaTime;
				tmpc.a = time;
				black.color = tmpc;
				yield return new WaitForEndOfFrame ();
			}
			// This depends on ao having been created by textScreenAppear, and it waits in the same
			// way for progress 0.9.
			while (ao.progress != 0.9f) {
				yield return new WaitForEndOfFrame();
			}
			ao.allowSceneActivation = true;
		} else {
			StartCoroutine (StartFadeLogo (obverel, true));
		}
	}
}
