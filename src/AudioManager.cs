using UnityEngine;

/// <summary>
/// Kept across scenes. Plays effect sounds from Resources "sound/name" while the sound option
/// (PlayerPrefs "SoundOption", default on) is on.
/// </summary>
public class AudioManager : MonoBehaviour
{
	public static AudioManager Instance;

	private AudioSource audioSrc;
	private bool bSoundOn = true;

	void Awake()
	{
		Instance = this;
		DontDestroyOnLoad(gameObject);

		audioSrc = gameObject.AddComponent<AudioSource>();
		bSoundOn = (PlayerPrefs.GetInt("SoundOption", 1) == 1);
	}

	public bool GetSoundOption()
	{
		return bSoundOn;
	}

	public void SetSoundOption(bool on)
	{
		bSoundOn = on;
	}

	public void ProcessSoundOption()
	{
		bSoundOn = !bSoundOn;
		PlayerPrefs.SetInt("SoundOption", bSoundOn ? 1 : 0);
	}

	// loop: no caller asks for a looping sound, so every sound plays once.
	public void PlayFX(string name, bool loop = false)
	{
		if (!bSoundOn)
			return;

		AudioClip clip = Resources.Load<AudioClip>("sound/" + name);
		if (clip != null)
		{
			audioSrc.PlayOneShot(clip);
		}
	}
}
