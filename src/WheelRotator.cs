/*
 * Spins and places a car wheel. The owning car calls ForceUpdate with its speed, and the next
 * LateUpdate applies the rotation. For non-obstacle cars, LateUpdate also snaps the wheel to the
 * position given by SetNewPos.
 */
using UnityEngine;

public class WheelRotator : MonoBehaviour 
{
	public Car car;
	private float wheelRadius;
	public Vector3 rotationVector;
	public float speedMultiplier;
	private Vector3 newEuler = Vector3.zero;
	private Vector3 basePos;
	private float groundOffset = 0.5f;	
	private Transform trans;
	public float clampHeight;
	public bool heightClamp = true;
	public float horizOffset;
	private Vector3 up = Vector3.zero;
	private bool doLateUpdate;
	private float lastRot;
	private bool updateWheelPos;
	private Vector3 lastPos = Vector3.zero;

	void Start () 
	{
        trans = transform;

        if (car != null) {
            car.AddWheel(this);
        }

		newEuler = trans.localEulerAngles;
		lastPos = trans.position;

		// Kept as the rest position the wheel returns to while the car is jumping.
		basePos = trans.localPosition;
	}

	public void ForceUpdate(float currentSpeed){
		if(car != null){
			// Rotation builds up in lastRot and is applied, then cleared, as one Rotate per LateUpdate,
			// only after ForceUpdate has been called that frame.
			lastRot += currentSpeed * Time.deltaTime * speedMultiplier;
			doLateUpdate = true;
		}
	}

	public void SetNewPos(Vector3 newPos){
		lastPos = newPos;
		updateWheelPos = true;
	}

	void LateUpdate(){
		if(doLateUpdate){
			trans.Rotate(rotationVector, lastRot, Space.Self);
			lastRot = 0f;
			if(!car.isObstacleCar){
				if(!car.IsJumping()){
					// Places the wheel at the last given position, shifted along its own right
					// axis. It then caps local height at clampHeight, so a y of 0.8 against a cap
					// of 0.5 becomes 0.5.
					trans.position = lastPos + (trans.right * horizOffset);
					if(heightClamp){
						Vector3 tempPos = trans.localPosition;
						if(tempPos.y > clampHeight){
							tempPos.y = clampHeight;
						}
						trans.localPosition = tempPos;
					}
				} else {
					trans.localPosition = basePos;
				}
			}
			doLateUpdate = false;
		}
	}
}
