/*
 * Puts a MovieTexture on the object's RawImage and its sound on the AudioSource, and plays both on
 * request.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayVideo : MonoBehaviour {

	public MovieTexture movie;

	void Start () {
		GetComponent<RawImage>().texture = movie;
		GetComponent<AudioSource>().clip = movie.audioClip;
	}

	IEnumerator waitEndVideo()
	{
		// Polls once per frame until the movie stops.
		while(movie.isPlaying)
		{
			yield return new WaitForEndOfFrame();
		}
	}

	public void VideoPlay()
	{
		movie.Play();
		GetComponent<AudioSource>().PlayWithLog();
		StartCoroutine(waitEndVideo());
	}
}
