using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Moves this object every frame. When isLooping is set, it also moves the leftmost child to the
/// right end once that child has left the camera.
/// </summary>
public class Parallax : MonoBehaviour
{
	public Vector2 speed = new Vector2(1f, 1f);
	public Vector2 direction = new Vector2(-1, 0f);
	public bool isLooping = false;
	
	private bool isRunning;
	/// <summary>
	/// Ordered from left to right by world x. It is only created in Start when isLooping is set, so
	/// Update reads it only under the same flag.
	/// </summary>
	private List<Transform> backgroundPart;
	
	private void Start()
	{
		isRunning = true;
		
		// Populate the background list with background part that we want to use for looping
		if (isLooping)
		{
			backgroundPart = new List<Transform>();
			
			for(int i = 0; i < transform.childCount; i++)
			{
				Transform child = transform.GetChild(i);
				backgroundPart.Add(child);				
			}
			
			// Sort by position so we are 100% sure that the fisrt background is the leftmost one and the last background is te rightmost one
			backgroundPart = backgroundPart.OrderBy(t => t.position.x).ToList();
		}
	}
		
	private void Update()
	{
		if(!isRunning)
			return;
		
		// Movement
		Vector3 movement = new Vector3(speed.x * direction.x, speed.y * direction.y, 0f);
		movement *= Time.deltaTime;
		transform.Translate(movement);
		
		// Looping
		if(isLooping)
		{
			// Get first object, which is the leftmost one
			Transform firstChild = backgroundPart.FirstOrDefault();
			
			if(firstChild != null)
			{
				// Check if the sprite can be cycled (if it's outside of camera and it's on the left respect to camera)
				if(firstChild.position.x < Camera.main.transform.position.x)
				{
					// The child must be both left of the camera centre and not visible. A part on
					// the right that has not yet scrolled into view is therefore never moved.
					if(!firstChild.renderer.IsVisibleFrom(Camera.main))
					{
						// Get last child position
						Transform lastChild = backgroundPart.LastOrDefault();
						Vector3 lastPosition = lastChild.transform.position;
						
						// Get last child size (width)
						Vector3 lastSize = lastChild.renderer.bounds.max - lastChild.renderer.bounds.min;
						
						// Set the position of the first object to be behind the last object
						firstChild.position = new Vector3(lastPosition.x + lastSize.x, firstChild.position.y, firstChild.position.z);
		
						// Set the modified child object as last
						backgroundPart.Remove(firstChild);
						// Moving the part to the end keeps the list sorted left to right, so the
						// next frame checks the new leftmost part.
						backgroundPart.Add(firstChild);
					}
				}
			}
		}	
	}
	
	public void SetRunning(bool running)
	{
		isRunning = running;
	}
}
