/*
 * Plays a clip chosen by its index into soundEffects, either through one shared AudioSource, where
 * a new sound cuts off the last, or as a one-shot at this object's position.
 */
using UnityEngine;

public enum SoundEffectNames
{
    Shuffle = 1
}

public class SoundEffectFactory : MonoBehaviour
{
    //Indexed by sound id: 0 draw, 1 shuffle, ... 12 turn start, 13 win, 14 lose
    public AudioClip[] soundEffects;
    public AudioSource audioSource;

    void Awake()
    {
        // An AudioSource already on the object is reused; one is added only if none exists.
        audioSource = gameObject.GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
    }

    public void playSound(int soundId)
    {
        // An id outside soundEffects throws IndexOutOfRangeException.
        audioSource.clip = soundEffects[soundId];
        audioSource.Play();
    }

    public void playSoundAtPoint(int soundId)
    {
        AudioSource.PlayClipAtPoint(soundEffects[soundId], transform.position);
    }
}
