using UnityEngine;

/// <summary>
/// The race's sound; GameManager stops it when the result screen opens.
/// </summary>
public class SoundManager : MonoBehaviour
{
    public void StopSound ()
    {
        GetComponent<AudioSource>().Stop();
    }
}
