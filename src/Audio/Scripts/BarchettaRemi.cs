using UnityEngine;

// A rowing boat of the European scenery: after Init it rows from where it is to `to`, rocking with the strokes,
// and starts again from `from` when it gets there.
public class BarchettaRemi : MonoBehaviour
{
	public Transform from;
	public Transform to;

	public float speed = 3f;
	public float strokesPerSecond = 0.5f;
	public float rockAngle = 3f;

	bool rowing = false;
	float strokeTime = 0f;
	Quaternion heading = Quaternion.identity;

	public void Init()
	{
		Vector3 direction = to.position - from.position;
		direction.y = 0f;
		if (direction.sqrMagnitude > 0f)
			heading = Quaternion.LookRotation(direction.normalized, Vector3.up);

		transform.rotation = heading;
		strokeTime = Random.Range(0f, 1f);
		rowing = true;
	}

	void Update()
	{
		if (!rowing || from == null || to == null)
			return;

		strokeTime += Time.deltaTime * strokesPerSecond;
		float stroke = Mathf.Sin(strokeTime * 2f * Mathf.PI);

		// it goes faster while the oars pull
		float step = speed * (1f + 0.5f * stroke) * Time.deltaTime;
		Vector3 toTarget = to.position - transform.position;
		float distance = toTarget.magnitude;
		if (step >= distance)
			transform.position = from.position;
		else
			transform.position += toTarget * (step / distance);

		transform.rotation = heading * Quaternion.AngleAxis(rockAngle * stroke, Vector3.forward);
	}
}
