/*
 * Plays the game's button, music and effect sounds through AudioSources assigned in the inspector,
 * using a single globally reachable instance. Start reads the audio preference and then, after
 * audioLoadDelay seconds, loads an AudioClipsPack from Resources. Until that load succeeds, every
 * clip getter logs a warning and returns null. The play methods set their source's volume to 1 or
 * 0 from the stored preference on each call, so sound is silenced by volume rather than by
 * stopping sources. A Mute or Unmute call therefore lasts only until the next play call on that
 * source.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
	public static AudioManager Instance;

	public int startingAudioClipsPackIndexToLoad;
	public List<string> audioClipsPacksPaths;
	public float audioLoadDelay;

	public AudioSource buttonAudioSource = null;
	public AudioSource musicAudioSource = null;
	public AudioSource FXAudioSource = null;
	public AudioSource singleBlastAudioSource = null;
	public AudioSource blastAudioSource = null;
	public AudioSource loopAudioSource = null;
	public AudioSource sparklesAudioSource;

	public AudioClip lobbyMusic = null;

	private AudioClipsPack _audioClipsPack;
	private const float _MAX_VOLUME = 1;

	public bool isSoundOn
	{
		get;
		set;
	}

	#region UNITY_CALLBACKS
	// Use this for initialization
	void Awake()
	{
		// First we check if there are any other instances conflicting
		if (Instance != null)
		{
			// If that is the case, we destroy this one
			Destroy(gameObject);
		}
		else
		{
			// Instance is never cleared in this class, so once it is set, every later AudioManager
			// destroys its own GameObject in Awake.
			Instance = this;
		}
	}

	private void Start()
	{
		isSoundOn = System.Convert.ToBoolean(Prefs.appAudioActive);
		// Invoke finds the method by its name string, so renaming InitialAudioClipsPackLoad
		// without updating this string stops the pack from loading.
		Invoke("InitialAudioClipsPackLoad", audioLoadDelay);
	}
	#endregion

	private void InitialAudioClipsPackLoad()
	{
		// Both bounds are checked. For example, with two paths, index 0 or 1 loads a pack, while 2
		// or -1 leaves none loaded, and all clip getters then return null.
		if (audioClipsPacksPaths != null && audioClipsPacksPaths.Count > startingAudioClipsPackIndexToLoad && startingAudioClipsPackIndexToLoad >= 0)
		{
			LoadAudioPack(startingAudioClipsPackIndexToLoad);
		}
	}

	private void LoadAudioPack(int index)
	{
		// Only the upper bound is checked here; the caller supplies a non-negative index. A path
		// that loads nothing, or loads an asset of another type, leaves the current pack as it
		// was.
		if (audioClipsPacksPaths != null && audioClipsPacksPaths.Count > index)
		{
			string audioClipFilePath = audioClipsPacksPaths[index];

			Object loadObject = Resources.Load(audioClipFilePath);

			if (loadObject is AudioClipsPack)
			{
				_audioClipsPack = (AudioClipsPack)loadObject;
			}
		}
	}

	public void PlayButtonSound()
	{
		buttonAudioSource.volume = System.Convert.ToBoolean(Prefs.appAudioActive) ? _MAX_VOLUME : 0;
		buttonAudioSource.clip = GetAudioClip(AudioClipId.Button);
		buttonAudioSource.Play();
	}

	public void PlayLobbyMusic()
	{
		musicAudioSource.volume = System.Convert.ToBoolean(Prefs.appAudioActive) ? _MAX_VOLUME : 0;
		musicAudioSource.clip = lobbyMusic;
		musicAudioSource.Play();
	}

	public void PlayBlastSound(int blasts)
	{
		// The blast count picks the clip. A count of 1 draws a random single-blast clip on its own
		// source; 2, 3 and 4 map to double, mega and epic. Any other value, including 0, negatives
		// and 5 or more, falls to the legendary clip.
		if (blasts == 1)
		{
			singleBlastAudioSource.clip = GetRandomBlastAudioClip();
			singleBlastAudioSource.Play();
			singleBlastAudioSource.volume = System.Convert.ToBoolean(Prefs.appAudioActive) ? _MAX_VOLUME : 0;
		}
		else
		{
			blastAudioSource.volume = System.Convert.ToBoolean(Prefs.appAudioActive) ? _MAX_VOLUME : 0;

			switch (blasts)
			{
				case 2:
					blastAudioSource.clip = GetAudioClip(AudioClipId.DoubleBlastFX);
					break;

				case 3:
					blastAudioSource.clip = GetAudioClip(AudioClipId.MegaBlastFX);
					break;

				case 4:
					blastAudioSource.clip = GetAudioClip(AudioClipId.EpicBlastFX);
					break;

				default:
					blastAudioSource.clip = GetAudioClip(AudioClipId.LegendaryBlastFX);
					break;
			}

			blastAudioSource.Play();
		}
	}

	public void PlayLoopedSound(AudioClipId soundFX)
	{
	}

	public void MuteSparklesAudioSource()
	{
		sparklesAudioSource.volume = 0;
	}

	public void UnmuteSparklesAudioSource()
	{
		// Restores volume from the preference, whereas UnmuteMusicAudioSources and
		// UnmuteFXAudioSources set full volume regardless of it.
		sparklesAudioSource.volume = System.Convert.ToBoolean(Prefs.appAudioActive) ? _MAX_VOLUME : 0;
	}

	public void PlaySparklesSound()
	{
		sparklesAudioSource.clip = GetRandomSparksAudioClip();
		sparklesAudioSource.volume = System.Convert.ToBoolean(Prefs.appAudioActive) ? _MAX_VOLUME : 0;
		sparklesAudioSource.Play();
	}

	public void PlayGreyShapeSound()
	{
		FXAudioSource.clip = GetRandomGreyShapeAudioClip();
		FXAudioSource.volume = System.Convert.ToBoolean(Prefs.appAudioActive) ? _MAX_VOLUME : 0;
		FXAudioSource.Play();
	}

	public void StopLoopedSound()
	{
		loopAudioSource.Stop();
	}

	public void MuteMusicAudioSources()
	{
		musicAudioSource.volume = 0;
	}

	public void UnmuteMusicAudioSources()
	{
		musicAudioSource.volume = _MAX_VOLUME;
	}

	public void MuteFXAudioSources()
	{
		// Silences every effect source, including the button and sparkles sources but not music;
		// sources that are playing keep running at zero volume.
		FXAudioSource.volume = 0;
		loopAudioSource.volume = 0;
		blastAudioSource.volume = 0;
		singleBlastAudioSource.volume = 0;
		buttonAudioSource.volume = 0;
		sparklesAudioSource.volume = 0;
	}

	public void UnmuteFXAudioSources()
	{
		FXAudioSource.volume = _MAX_VOLUME;
		loopAudioSource.volume = _MAX_VOLUME;
		blastAudioSource.volume = _MAX_VOLUME;
		singleBlastAudioSource.volume = _MAX_VOLUME;
		buttonAudioSource.volume = _MAX_VOLUME;
		sparklesAudioSource.volume = _MAX_VOLUME;
	}

	public void PlaySoundFX(AudioClipId soundFX)
	{
		FXAudioSource.volume = System.Convert.ToBoolean(Prefs.appAudioActive) ? _MAX_VOLUME : 0;
		// PlayOneShot layers the clip over whatever the FX source is already playing and leaves
		// the source's clip property untouched.
		FXAudioSource.PlayOneShot(GetAudioClip(soundFX));
	}

	/// <summary>
	/// Returns null both when no pack is loaded, with a warning, and when the loaded pack has no
	/// clip for the id, without one.
	/// </summary>
	public AudioClip GetAudioClip(AudioClipId audioClipId)
	{
		if (_audioClipsPack != null)
		{
			return _audioClipsPack.GetAudioClip(audioClipId);
		}
		else
		{
			Debug.LogWarning("AudioClip " + audioClipId + " does not exists in the current AudioClipsPack loaded.");
		}

		return null;
	}

	public AudioClip GetRandomBlastAudioClip()
	{
		if (_audioClipsPack != null)
		{
			return _audioClipsPack.GetRandomBlastAudioClip();
		}
		else
		{
			Debug.LogWarning("AudioClip SingleBlast does not exists in the current AudioClipsPack loaded.");
		}

		return null;
	}

	public AudioClip GetRandomGreyShapeAudioClip()
	{
		if (_audioClipsPack != null)
		{
			return _audioClipsPack.GetRandomGreyShapeAudioClip();
		}
		else
		{
			Debug.LogWarning("AudioClip SingleBlast does not exists in the current AudioClipsPack loaded.");
		}

		return null;
	}

	public AudioClip GetRandomSparksAudioClip()
	{
		if (_audioClipsPack != null)
		{
			return _audioClipsPack.GetRandomSparksAudioClip();
		}
		else
		{
			Debug.LogWarning("AudioClip SingleBlast does not exists in the current AudioClipsPack loaded.");
		}

		return null;
	}
}
