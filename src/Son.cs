using System.Collections.Generic;
using System.Collections;
using UnityEngine;

/// <summary>
/// Plays the sounds by clip name, each on an AudioSource of this GameObject. Loops are kept under a
/// key, so that they can be replaced or stopped.
/// </summary>
public class Son : MonoBehaviour
{
    public static Son I;

    List<AudioSource> sources = new List<AudioSource>();
    Dictionary<string, AudioSource> loops = new Dictionary<string, AudioSource>();

    void Awake()
    {
        I = this;
    }

    public void PlaySound(string clip, float volume, bool randomPitch, float minPitch, float maxPitch)
    {
        Play(clip, volume, randomPitch ? Random.Range(minPitch, maxPitch) : 1, false);
    }

    /// <summary>
    /// The caller keeps the source to stop the sound itself.
    /// </summary>
    public AudioSource PlaySoundInteruptable(string clip, float volume, bool randomPitch)
    {
        return Play(clip, volume, randomPitch ? Random.Range(.9f, 1.1f) : 1, false);
    }

    public void PlayLooping(string clip, string key, float volume)
    {
        StopSound(key);
        loops[key] = Play(clip, volume, 1, true);
    }

    public void PlayLoopingFadeIn(string clip, string key, float volume, float fadeTime)
    {
        PlayLooping(clip, key, 0);
        StartCoroutine(FadeIn(loops[key], volume, fadeTime));
    }

    public void StopSound(string key)
    {
        if (loops.TryGetValue(key, out AudioSource _source))
        {
            _source.Stop();
            loops.Remove(key);
        }
    }

    public void StopAllSound()
    {
        foreach (AudioSource item in sources)
        {
            item.Stop();
        }
        loops.Clear();
    }

    /// <summary>
    /// A source is reused once its sound has ended.
    /// </summary>
    AudioSource Play(string clip, float volume, float pitch, bool loop)
    {
        AudioSource _source = sources.Find(s => !s.isPlaying);
        if (_source == null)
        {
            _source = gameObject.AddComponent<AudioSource>();
            sources.Add(_source);
        }
        _source.clip = Resources.Load<AudioClip>(clip);
        _source.volume = volume;
        _source.pitch = pitch;
        _source.loop = loop;
        _source.Play();
        return _source;
    }

    IEnumerator FadeIn(AudioSource _source, float volume, float fadeTime)
    {
        float _y = 0;
        while (_y < 1 && _source.isPlaying)
        {
            _source.volume = Mathf.Lerp(0, volume, _y);
            _y += Time.deltaTime / fadeTime;
            yield return null;
        }
        if (_source.isPlaying)
            _source.volume = volume;
    }
}
