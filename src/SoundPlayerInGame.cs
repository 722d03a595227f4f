using UnityEngine;

/// <summary>
/// Plays the game's sounds: effects by name, the menu music and the early and late run music, and
/// the click. Pausing silences the music until it is restored; the sound setting mutes it all.
/// </summary>
public class SoundPlayerInGame : MonoBehaviour
{
	public AudioClip[] SfxClips;
	public AudioClip BgmClip;
	public AudioClip EarlyClip;
	public AudioClip LateClip;
	public AudioClip ClickClip;

	private AudioSource sfx;
	private AudioSource bgm;

	void Awake()
	{
		sfx = gameObject.AddComponent<AudioSource>();
		bgm = gameObject.AddComponent<AudioSource>();
		bgm.loop = true;
		ElretroEngine.i.soundPlayer = this;
	}

	void Start()
	{
		UpdateSound();
	}

	public void PlaySfx(string name)
	{
		PlaySfx(name, 1f);
	}

	public void PlaySfx(string name, float volume)
	{
		for (int i = 0; i < SfxClips.Length; i++)
		{
			if (SfxClips[i].name == name)
			{
				sfx.PlayOneShot(SfxClips[i], volume);
				return;
			}
		}
		Debug.LogWarning("No sound " + name);
	}

	/// <summary>
	/// The menu music.
	/// </summary>
	public void PlayBgm()
	{
		PlayMusic(BgmClip);
	}

	public void StopBgm()
	{
		bgm.Stop();
	}

	/// <summary>
	/// The music of a run's start.
	/// </summary>
	public void PlayEarly()
	{
		PlayMusic(EarlyClip);
	}

	/// <summary>
	/// The music from infamy 4 on.
	/// </summary>
	public void PlayLate()
	{
		PlayMusic(LateClip);
	}

	private void PlayMusic(AudioClip clip)
	{
		bgm.clip = clip;
		bgm.Play();
	}

	public void Click()
	{
		sfx.PlayOneShot(ClickClip);
	}

	public void StopAllSound()
	{
		bgm.Pause();
	}

	public void RestoreAllSound()
	{
		bgm.UnPause();
	}

	public void UpdateSound()
	{
		sfx.mute = !ElretroUserData.i.SoundEnabled;
		bgm.mute = !ElretroUserData.i.SoundEnabled;
	}
}
