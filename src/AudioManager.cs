/*
 * Keeps one persistent audio object that plays looping background music on one source and
 * overlapping effects on another, and can also find an effect by name. The first instance to wake
 * becomes the shared instance and survives scene loads; any later copy destroys itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    [Header("Audio Sources")]
    [SerializeField] private AudioSource bgmSource;
    [SerializeField] private AudioSource sfxSource;

    [Header("Volume")]
    [SerializeField, Range(0f, 1f)] private float bgmVolume = 0.7f;
    [SerializeField, Range(0f, 1f)] private float sfxVolume = 1f;

    [SerializeField] private List<AudioClip> audioClips = new List<AudioClip>();
    /// <summary>
    /// Runs parallel to audioClips: the name at index i selects the clip at the same index, so both
    /// lists must be kept in the same order.
    /// </summary>
    [SerializeField] private List<string> audioClipNames = new List<string>();
    public static AudioManager Instance { get; private set; }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void PlayBGM(AudioClip clip)
    {
        if (bgmSource == null || clip == null) return;
        bgmSource.clip = clip;
        bgmSource.volume = bgmVolume;
        bgmSource.loop = true;
        bgmSource.Play();
    }

    public void StopBGM()
    {
        if (bgmSource != null)
            bgmSource.Stop();
    }
    
    public void PlaySFX(AudioClip clip)
    {
        if (sfxSource == null || clip == null) return;
        sfxSource.PlayOneShot(clip, sfxVolume);
    }
    
    public void PlaySFX(string clipName)
    {
        // IndexOf gives -1 for an unknown name, and the range check also skips a name whose index
        // has no clip, so nothing plays.
        int index = audioClipNames.IndexOf(clipName);
        if (index >= 0 && index < audioClips.Count)
            PlaySFX(audioClips[index]);
    }
}
