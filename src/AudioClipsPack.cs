/*
 * Holds an asset of sound clips: one list keyed by AudioClipId for direct lookup, and three plain
 * lists from which a clip is picked at random. The keyed list is turned into a dictionary on the
 * first lookup, and that dictionary is kept for the life of the asset. CustomPairAudioClip gives
 * the generic pair a concrete, non-generic element type for the serialized list.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "AudioClipsPack", menuName = "Scriptable Objects/AudioClips Pack", order = 1)]
public class AudioClipsPack : ScriptableObject
{
    [SerializeField]
    public List<CustomPairAudioClip> audioClips;

    public List<AudioClip> singleBlastAudioClips;
    public List<AudioClip> sparklesAudioClips;
    public List<AudioClip> greyShapeAudioClips;

    /// <summary>
    /// Lookup cache that stays null until the first GetAudioClip call and is never rebuilt, so
    /// changes made to audioClips after that call are not seen.
    /// </summary>
    private Dictionary<AudioClipId, AudioClip> _audioClipsDictionary;
    private Dictionary<AudioClipId, AudioClip> audioClipsDictionary
    {
        get
        {
            if (_audioClipsDictionary == null)
            {
                _audioClipsDictionary = new Dictionary<AudioClipId, AudioClip>();
                foreach (CustomPair<AudioClipId, AudioClip> audioClipPair in audioClips)
                {
                    // When an id appears twice, the first clip listed wins; later entries are
                    // skipped with a warning.
                    if (_audioClipsDictionary.ContainsKey(audioClipPair.First))
                    {
                        Debug.LogWarning("The audio clip " + audioClipPair.First + " was already added, ignoring the new AudioClip. Check the audioClips list!");
                        continue;
                    }

                    _audioClipsDictionary.Add(audioClipPair.First, audioClipPair.Second);
                }
            }

            return _audioClipsDictionary;
        }
    }

    public AudioClip GetAudioClip(AudioClipId audioClipId)
    {
        AudioClip audioClip = null;

        // TryGetValue sets audioClip to null when the id has no entry, so callers get null rather
        // than an exception.
        audioClipsDictionary.TryGetValue(audioClipId, out audioClip);

        return audioClip;
    }

    public AudioClip GetRandomBlastAudioClip()
    {
        return RandomGenerator.RandomFromList(singleBlastAudioClips);
    }

    public AudioClip GetRandomSparksAudioClip()
    {
        return RandomGenerator.RandomFromList(sparklesAudioClips);
    }

    public AudioClip GetRandomGreyShapeAudioClip()
    {
        return RandomGenerator.RandomFromList(greyShapeAudioClips);
    }
}

[System.Serializable]
public class CustomPairAudioClip : CustomPair<AudioClipId, AudioClip>
{
    public CustomPairAudioClip(AudioClipId audioClipId, AudioClip audioClip) : base(audioClipId, audioClip)
    {
    }
}
