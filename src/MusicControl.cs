using UnityEngine;

/// <summary>
/// Holds the level songs, assigned in the inspector.
/// </summary>
public class MusicControl : MonoBehaviour
{
	public AudioClip[] songs;
}
