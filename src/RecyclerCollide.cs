/*
 * When anything enters this object's trigger, it leaves a breaking-apart copy in place, jumps one
 * tunnel length forward, and shows barriers or sides according to the level's next set. The copy's
 * six side pieces drift and spin for four times the level's SPB in seconds, then the copy is
 * destroyed. Start must find the "Frame" object's FrameCode before any trigger fires.
 */
using UnityEngine;
using System.Collections;

public class RecyclerCollide : MonoBehaviour
{
	Transform sides;
	Transform barriers;

	FrameCode frameCode;
	float tunnelLength = 30.0f;
	float breakForce = 0.18f;

	void Start()
	{
		frameCode = GameObject.Find("Frame").GetComponent<FrameCode>();
	}

	void OnTriggerEnter(Collider other)
	{
		// StartCoroutine runs BreakupClone up to its first yield at once, so the clone copies the
		// old position and child states before they change below.
		StartCoroutine(BreakupClone(4 * frameCode.level.SPB));
		// Moves forward along z by tunnelLength; for example, z 10 becomes 40.
		gameObject.transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z + tunnelLength);

		TimeRunner.Levels.Set set = frameCode.level.NextSet();
		sides = gameObject.transform.GetChild(0);
		barriers = gameObject.transform.GetChild(1);
		// For each of the six slots, exactly one of the barrier and side children is active.
		for (int i = 0; i < 6; ++i) {
			bool barrier = (set[i] != 0);
			barriers.GetChild(i).gameObject.SetActive(barrier);
			sides.GetChild(i).gameObject.SetActive(!barrier);
		}
	}

	IEnumerator BreakupClone(float durationSecs)
	{
		float endTime = Time.time + durationSecs;

		GameObject clone = (GameObject)Instantiate(gameObject, gameObject.transform.position, gameObject.transform.rotation);
		clone.transform.parent = gameObject.transform.parent;
		// The clone carries this script too, so its trigger is switched off to keep it from
		// recycling itself.
		clone.GetComponent<BoxCollider>().enabled = false;
		Transform clone_sides = clone.transform.GetChild(0);

		float[] x_dir = {Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)};
		float[] y_dir = {Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)};
		float[] z_dir = {Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)};

		while(Time.time < endTime) {
			for (int i = 0; i < 6; i++)
			{
				Transform t = clone_sides.GetChild(i).gameObject.transform;
				// A piece moves equally along its three local axes; with z_dir 0.5 and deltaTime
				// 0.02, that is 0.0018 per axis per frame.
				t.Translate(new Vector3(1f, 1f, 1f) * breakForce * z_dir[i] * Time.deltaTime);
				t.Rotate(
					Random.Range(0f, breakForce * Time.deltaTime) * x_dir[i] * 200.0f, 
					Random.Range(0f, breakForce * Time.deltaTime) * y_dir[i] * 20.0f, 
					Random.Range(0f, breakForce * Time.deltaTime) * z_dir[i] * 40.0f);
			}
			yield return null;
		}
		Destroy(clone);
	}
}
