using UnityEngine;

/// <summary>
/// Plays the game's sounds: each tag's clip is Resources/Sounds/{tag}.
/// </summary>
public static class AudioMgr
{
	private static AudioSource s_source;

	public static void Play(TagEnum tag)
	{
		AudioClip clip = Resources.Load<AudioClip>("Sounds/" + tag);
		if (clip == null)
		{
			DBG.Log("No sound for " + tag, DBG.LogSeverity.WARN);
			return;
		}
		if (s_source == null)
		{
			var go = new GameObject("AudioMgr");
			Object.DontDestroyOnLoad(go);
			s_source = go.AddComponent<AudioSource>();
		}
		s_source.PlayOneShot(clip);
	}
}
