/*
 * Plays this object's AudioSource timeTillStart seconds after Start runs.
 */
using UnityEngine;

public class MusicStart : MonoBehaviour
{
    public float timeTillStart;
    void Start()
    {
        Invoke("StartMusic", timeTillStart);
    }

    void StartMusic()
    {
        gameObject.GetComponent<AudioSource>().Play();
    }
}
