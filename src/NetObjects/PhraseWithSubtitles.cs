/*
 * Serializable spoken line with a speaker name, text and a float lifetime.
 */
using System;

namespace NetObjects
{
	[Serializable]
	public struct PhraseWithSubtitles
	{
		public string SpeakerName;

		public string Text;

		public float LifeTime;
	}
}
