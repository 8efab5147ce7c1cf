/*
 * Kills the player on touching a trigger tagged "Barrier": it zeroes forward speed, knocks the
 * player back and plays death sounds, then after delays hides the player camera and Character
 * layer and stops the level. Start caches the scene objects these steps use.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerBarrierCollide : MonoBehaviour {

    private GameObject player;
    private FrameCode frameCode;
    /// <summary>
    /// Set on the first hit and never reset, so later barrier contacts do nothing.
    /// </summary>
    private bool alreadyCollided;
    private AudioSource music;
    private AudioSource sound;
    private SoundEffects effects;

    public PlayerBarrierCollide() {
        
    }
	// Use this for initialization
	void Start () {
        music = GameObject.Find("Music").GetComponent<AudioSource>();
        sound = GameObject.Find("Sound").GetComponent<AudioSource>();
        effects = GameObject.Find("Sound").GetComponent<SoundEffects>();

        frameCode = GameObject.Find("Frame").GetComponent<FrameCode>();
        player = GameObject.Find("Player");
    }
    void OnTriggerEnter(Collider other)
    {
        // No hit registers while four or more touches are down.
        if(other.tag == "Barrier" && !alreadyCollided && Input.touchCount < 4)
        {
            alreadyCollided = true;
            frameCode.playerForwardSpeed = 0f;
            player.GetComponent<Rigidbody>().AddForceAtPosition(player.transform.forward * -50f, player.transform.position, ForceMode.Impulse);
            Invoke("HitVortex",1f);
            music.Stop();
            music.PlayOneShot(effects.dieSound1, 1f);
            sound.PlayOneShot(effects.dieSound2, 1f);
            Invoke("EndSoon", 1.8f);
        }
    }
    void HitVortex()
    {
        GameObject.Find("PlayerCam").SetActive(false);
        // XOR flips the Character bit, so this hides that layer only if it was visible.
        GameObject.Find("Camera").GetComponent<Camera>().cullingMask ^= 1 << LayerMask.NameToLayer("Character");
    }
    void EndSoon() {
        frameCode.StopLevel();
    }
}
