/*
 * Moves the object by speed times direction while Running and destroys it once it passes left of
 * LeftLimitPositionX.
 */
using UnityEngine;

public class Scrollable : MonoBehaviour {
	
	public float LeftLimitPositionX;
	public Vector2 Speed = new Vector2(1f, 1f);
	public Vector2 Direction = new Vector2(-1, 0f);
	public bool Running;
	
	void Start () {
		Running = true;
	}
	
	void Update () {
		if(!Running)
			return;
		
		Vector3 movement = new Vector3(Speed.x * Direction.x, Speed.y * Direction.y, 0f);
		// Scaling by deltaTime makes the speed per second.
		movement *= Time.deltaTime;
		transform.Translate(movement);
		
		if(transform.position.x < LeftLimitPositionX)
		{
			Destroy(gameObject);
		}
	}
}
