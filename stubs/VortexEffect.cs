// Stand-in for the Unity standard assets' VortexEffect, an image effect on the camera: it renders
// nothing and holds only the radius the game sets.
using UnityEngine;

public class VortexEffect : MonoBehaviour
{
	public Vector2 radius = new Vector2(0.4f, 0.4f);
}
