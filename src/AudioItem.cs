/*
 * Destroys its own game object once the AudioSource cached in Start is no longer playing, checking
 * every frame.
 */
using UnityEngine;

public class AudioItem : MonoBehaviour
{
    private AudioSource source;

    // Start is called before the first frame update
    void Start()
    {
        source = GetComponent<AudioSource>();
    }

    private void Update()
    {
        if (source.isPlaying) return;
        Destroy(gameObject);
    }
}
