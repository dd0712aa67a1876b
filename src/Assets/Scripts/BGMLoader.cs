/*
 * Streams a looping background track from StreamingAssets when the saved "useMusic" preference is
 * 1. Start and RestartBGM pick a random folder and load its bgm1.mp3. ChangeBGM swaps to another
 * numbered track in that same folder, and StopBGM halts playback. Each load runs through the
 * MusicPlayer coroutine, which fetches the file as an MPEG clip with UnityWebRequest, releases any
 * previous clip on the AudioSource, and plays the new one at volume 0.3. musicToggle is cached by
 * Start or RestartBGM and gates every public action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class BGMLoader : MonoBehaviour
{
    public string musicFile = "BGM\\1\\bgm1.mp3";
    public AudioSource audioSource;
    public int musicFolder = 1;
    public int musicToggle;

    void Start() 
    {
        musicToggle = PlayerPrefs.GetInt("useMusic");
        if (musicToggle == 1){
            // The int overload of Random.Range excludes its upper bound, so the folder is 1 to 6.
            musicFolder = UnityEngine.Random.Range(1, 7);
            musicFile = "BGM\\" + musicFolder.ToString() + "\\bgm1.mp3";
            StartCoroutine(MusicPlayer());
        }
    }

    public static string GetFileLocation(string relativePath)
    {
        return "file://" + Path.Combine(Application.streamingAssetsPath, relativePath);
    }

    void Update()
    {
        
    }

    public void ChangeBGM(int musicNumber)
    {
        if (musicToggle == 1){
            StopAllCoroutines();
            // Reuses the folder picked at start, so folder 3 with musicNumber 2 gives
            // BGM\3\bgm2.mp3. Stopping coroutines first keeps an earlier load from finishing later
            // and replacing this track.
            musicFile = "BGM\\" + musicFolder.ToString() + "\\bgm" + musicNumber.ToString() + ".mp3";
            StartCoroutine(MusicPlayer());
        }
    }

    public void StopBGM()
    {
        if (musicToggle == 1){
            StopAllCoroutines();
            audioSource.Stop();
        }
    }

    public void RestartBGM()
    {
        musicToggle = PlayerPrefs.GetInt("useMusic");
        if (musicToggle == 1){
            musicFolder = UnityEngine.Random.Range(1, 7);
            musicFile = "BGM\\" + musicFolder.ToString() + "\\bgm1.mp3";
            StartCoroutine(MusicPlayer());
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
                    // Frees the old clip's audio data and destroys it at once, so repeated track
                    // changes do not pile up loaded clips.
                    clip.UnloadAudioData();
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
