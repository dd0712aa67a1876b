/*
 * Plays one fixed track, named by musicFile relative to StreamingAssets, as looping background
 * music when the "useMusic" preference is 1. Start and RestartBGM launch the MusicPlayer coroutine
 * and keep its handle in musicRoutine. This lets StopBGM cancel only that load instead of every
 * coroutine on the object. The coroutine loads the file as an MPEG clip through UnityWebRequest
 * and logs the error on failure. Otherwise it replaces any existing clip on the AudioSource and
 * plays the new one, looping at volume 0.3.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class BGMLoaderSingle : MonoBehaviour
{
    public string musicFile;
    public AudioSource audioSource;
    /// <summary>
    /// Handle of the latest load. It is cleared on stop, so a second StopBGM call skips
    /// StopCoroutine.
    /// </summary>
    private Coroutine musicRoutine;
    public int musicToggle;

    void Start() 
    {
        musicToggle = PlayerPrefs.GetInt("useMusic");
        if (musicToggle == 1){
            musicRoutine = StartCoroutine(MusicPlayer());
        }
    }

    public static string GetFileLocation(string relativePath)
    {
        return "file://" + Path.Combine(Application.streamingAssetsPath, relativePath);
    }

    void Update()
    {
        
    }

    public void StopBGM()
    {
        if (musicToggle == 1){
            if (musicRoutine != null)
            {
                StopCoroutine(musicRoutine);
                musicRoutine = null;
            }
            audioSource.Stop();
        }
    }

    public void RestartBGM()
    {
        // Reads the preference again, so a toggle changed since Start takes effect here.
        musicToggle = PlayerPrefs.GetInt("useMusic");
        if (musicToggle == 1){
            musicRoutine = StartCoroutine(MusicPlayer());
        }
    }

    IEnumerator MusicPlayer()
    {
        using (UnityWebRequest uwr = UnityWebRequestMultimedia.GetAudioClip(GetFileLocation(musicFile), AudioType.MPEG))
        {
            yield return uwr.SendWebRequest();

            if (uwr.isNetworkError || uwr.isHttpError)
            {
                Debug.Log(uwr.error);
            }
            else
            {
                // attach to game object and play
                // A corresponding AudioSource component needs to be attached to the game object
                audioSource = gameObject.GetComponent<AudioSource>();
                if (audioSource == null)
                {
                    audioSource = gameObject.AddComponent<AudioSource>();
                }
                else if (audioSource.clip != null)
                {
                    // Make sure existing is unloaded
                    audioSource.Stop();
                    var clip = audioSource.clip;
                    audioSource.clip = null;
                    clip.UnloadAudioData();
                    // Destroying the previous clip before assigning the new one keeps memory from
                    // growing across restarts.
                    UnityEngine.Object.DestroyImmediate(clip, false);
                }

                // Set Config Settings
                audioSource.loop = true;
                audioSource.volume = 0.3f;
                audioSource.clip = DownloadHandlerAudioClip.GetContent(uwr);
                audioSource.Play();

                yield return null;
            }
        }
    }
}
