/*
 * An asset holding audio clips that returns one at random.
 */
using UnityEngine;
using UnityEngine.Audio;

[CreateAssetMenu(fileName = "SOAudioPool", menuName = "SO/AudioPool")]
public class SOAudioPool : ScriptableObject
{
    public AudioClip[] Sounds;

    public AudioClip GetRandomSound()
    {
        // The integer Random.Range excludes the maximum, so any index from 0 to Length-1 can come
        // back.
        return Sounds[Random.Range(0, Sounds.Length)];
    }
}
