/*
 * Holds three inspector-assignable audio clips: a ding and two death sounds.
 */
using UnityEngine;

public class SoundEffects : MonoBehaviour
{
	public AudioClip ding;
	public AudioClip dieSound1;
	public AudioClip dieSound2;
}
