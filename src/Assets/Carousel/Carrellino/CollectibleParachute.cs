using UnityEngine;
using Rollercoaster;
namespace Rollercoaster{
public class CollectibleParachute : MonoBehaviour {
	Level activeLevel;

	BoxCollider box;
	VehicleController rollercoaster;
	Rigidbody rollercoasterBody;
	Rigidbody carrellino1Body;
	Rigidbody carrellino2Body;
	public float deceleration = 2;
	public float speedFall = 5;
	public AudioClip sfx;

	public void Initialize(Level level){
		activeLevel = level;
		box = gameObject.GetComponent<BoxCollider> ();
	}

	void OnTriggerEnter(Collider other){
		if (!other.CompareTag ("Cart"))
			return;

		box.enabled = false;
		foreach(Transform t in transform){
			t.gameObject.SetActive(false);
		}
		AudioManager.Play (sfx, 1, false);


		rollercoaster = other.attachedRigidbody.gameObject.GetComponent<VehicleController> ();

		if (rollercoaster == null && other.transform.parent.GetComponent<Carrellino> () != null) {
			rollercoaster = FindObjectOfType<VehicleController> ();
			if (rollercoaster == null) {
				return;
			}
		}

		rollercoasterBody = rollercoaster.transform.GetComponent<Rigidbody> ();
		carrellino1Body = rollercoaster.carrellino1.gameObject.GetComponent<Rigidbody> ();
		carrellino2Body = rollercoaster.carrellino2.gameObject.GetComponent<Rigidbody> ();

		if (StateGame.instance != null) {
			StateGame.instance.PickUpParachute (this);
		}



	}

	void FixedUpdate () {
		if (rollercoaster != null) {

			FreeFallVechicleState freeFallState = rollercoaster.GetCurrentState () as FreeFallVechicleState;
			if(freeFallState == null){
				if (StateGame.instance != null) {
					StateGame.instance.DeselectParachute ();
				} else {
					Deactivate ();
				}
			}else{

				//previous speed of carousel (min speed above given speed)
				Vector3 velocity = rollercoasterBody.velocity;
				velocity.x = Mathf.Clamp(velocity.x -= deceleration * Time.fixedDeltaTime, 0, velocity.x);
				velocity.y = Mathf.Clamp(velocity.y, -speedFall / 3.6f, velocity.y);

				//the direction of heading. x values are flipped for clamped velocity
				float sign = Mathf.Sign(Vector3.Dot(Vector3.right, rollercoaster.transform.right));
				Quaternion qForward = Quaternion.LookRotation(Vector3.forward * sign, Vector3.up);

				//we rotate towards horizontal forward or backward, toward ground while slowing down.
				rollercoasterBody.rotation = Quaternion.Slerp(rollercoasterBody.rotation, qForward, Time.deltaTime);

				//set velocity to the clamped value and no rotation
				rollercoasterBody.velocity = velocity;
				rollercoasterBody.angularVelocity = Vector3.zero;




				CarrellinoFreeFall carrellino1State = rollercoaster.carrellino1.currentState as CarrellinoFreeFall;
				if(carrellino1State != null){

					//previous speed of carousel (min speed above given speed)
					velocity = carrellino1Body.velocity;
					velocity.x = Mathf.Clamp(velocity.x -= deceleration * Time.fixedDeltaTime, 0, velocity.x);
					velocity.y = Mathf.Clamp(velocity.y, -speedFall / 3.6f, velocity.y);

					//the direction of heading. x values are flipped for clamped velocity
					sign = Mathf.Sign(Vector3.Dot(Vector3.right, rollercoaster.transform.right));
					qForward = Quaternion.LookRotation(Vector3.forward * sign, Vector3.up);

					//we rotate towards horizontal forward or backward, toward ground while slowing down.
					carrellino1Body.rotation = Quaternion.Slerp(carrellino1Body.rotation, qForward, Time.deltaTime);

					//set velocity to the clamped value and no rotation
					carrellino1Body.velocity = velocity;
					carrellino1Body.angularVelocity = Vector3.zero;
				}
					
				CarrellinoFreeFall carrellino2State = rollercoaster.carrellino2.currentState as CarrellinoFreeFall;
				if(carrellino2State != null){

					velocity = carrellino2Body.velocity;
					velocity.x = Mathf.Clamp(velocity.x -= deceleration * Time.fixedDeltaTime, 0, velocity.x);
					velocity.y = Mathf.Clamp(velocity.y, -speedFall / 3.6f, velocity.y);

					//the direction of heading. x values are flipped for clamped velocity
					sign = Mathf.Sign(Vector3.Dot(Vector3.right, rollercoaster.transform.right));
					qForward = Quaternion.LookRotation(Vector3.forward * sign, Vector3.up);

					//we rotate towards horizontal forward or backward, toward ground while slowing down.
					carrellino2Body.rotation = Quaternion.Slerp(carrellino2Body.rotation, qForward, Time.deltaTime);

					//set velocity to the clamped value and no rotation
					carrellino2Body.velocity = velocity;
					carrellino2Body.angularVelocity = Vector3.zero;
				}
			}
		}
	}

	public void Reset (){
		gameObject.SetActive(true);
		Deactivate ();
		box.enabled = true;
		foreach(Transform t in transform){
			t.gameObject.SetActive(true);
		}
	}

	public void Deactivate(){
		rollercoaster = null;
	}

	void OnDestroy(){
		if(activeLevel){
			activeLevel.DestroyParachute(this);
		}
	}
}
}
