using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's sound effects on one-shot AudioSource objects that it tracks and destroys
/// when their clip ends. Clips are loaded from Resources by path. The sounds follow the wanted
/// camera, or the main camera when none is wanted.
/// </summary>
public class SoundManager : MonoBehaviour
{
    private static SoundManager instance;

    public GameObject LastOneShotAudioGameObject;
    public List<GameObject> LastOneShotAudioGameObjectList = new List<GameObject>();

    private Camera wantedCamera;

    public static SoundManager Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject("SoundManager");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<SoundManager>();
            }
            return instance;
        }
    }

    /// <summary>
    /// Plays the clip at Resources/path and returns its length in seconds, 0 when there is none.
    /// </summary>
    public float PlaySound(string path)
    {
        return PlaySound(path, 1f);
    }

    public float PlaySound(string path, float volume)
    {
        AudioClip clip = Resources.Load<AudioClip>(path);
        if (clip == null)
        {
            Debug.LogWarning("SoundManager: no clip at " + path);
            return 0f;
        }
        PlaySound(clip, volume);
        return clip.length;
    }

    public void PlaySound(AudioClip clip)
    {
        PlaySound(clip, 1f);
    }

    public void PlaySound(AudioClip clip, float volume)
    {
        PlayOneShot(clip, volume, ListenerPosition());
    }

    public void PlaySoundAt(string path, Vector3 position)
    {
        AudioClip clip = Resources.Load<AudioClip>(path);
        if (clip != null)
        {
            PlayOneShot(clip, 1f, position);
        }
    }

    /// <summary>
    /// Plays one of the numbered variants "sfx/baseName_NN" (1 to count, or the given index). A
    /// voice stops the voice still playing. An x of 999 plays at the listener, any other x at that
    /// horizontal position.
    /// </summary>
    public void PlayAudioWithRandomVariance(string baseName, int count, int index, bool isVoice, float x)
    {
        int variant = index < 0 ? Random.Range(1, count + 1) : index;
        AudioClip clip = Resources.Load<AudioClip>("sfx/" + baseName + "_" + variant.ToString("00"));
        if (clip == null)
        {
            return;
        }
        if (isVoice && lastVoice != null)
        {
            Destroy(lastVoice);
        }
        Vector3 position = ListenerPosition();
        if (x != 999)
        {
            position.x = x;
        }
        GameObject go = PlayOneShot(clip, 1f, position);
        if (isVoice)
        {
            lastVoice = go;
        }
    }

    private GameObject lastVoice;

    /// <summary>
    /// Stops every one-shot sound still playing.
    /// </summary>
    public void StopSound()
    {
        foreach (GameObject go in LastOneShotAudioGameObjectList)
        {
            if (go != null)
            {
                go.GetComponent<AudioSource>().Stop();
                Destroy(go);
            }
        }
        LastOneShotAudioGameObjectList.Clear();
    }

    /// <summary>
    /// Forgets the wanted camera and follows the main camera again.
    /// </summary>
    public void RefreshCamera()
    {
        wantedCamera = null;
        transform.position = ListenerPosition();
    }

    public void SetWantedCamera(Camera camera)
    {
        wantedCamera = camera;
        transform.position = ListenerPosition();
    }

    private Vector3 ListenerPosition()
    {
        Camera camera = wantedCamera != null ? wantedCamera : Camera.main;
        return camera != null ? camera.transform.position : Vector3.zero;
    }

    private GameObject PlayOneShot(AudioClip clip, float volume, Vector3 position)
    {
        LastOneShotAudioGameObjectList.RemoveAll(go => go == null);
        GameObject audioGO = new GameObject("OneShotAudio_" + clip.name);
        audioGO.transform.position = position;
        AudioSource source = audioGO.AddComponent<AudioSource>();
        source.clip = clip;
        source.volume = volume;
        source.Play();
        Destroy(audioGO, clip.length);
        LastOneShotAudioGameObject = audioGO;
        LastOneShotAudioGameObjectList.Add(audioGO);
        return audioGO;
    }
}
