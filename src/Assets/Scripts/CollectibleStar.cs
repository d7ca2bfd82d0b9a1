/*
 * Collects a star when any collider enters its trigger: it hides the model, tells the level, plays
 * particles, then deactivates the object after 0.75 seconds. Initialize must run before any
 * trigger, since collection calls the level.
 */
using Rollercoaster;
using UnityEngine;

namespace Rollercoaster {
public class CollectibleStar : MonoBehaviour {
	Level activeLevel;
    public ParticleSystem pfx;
    public GameObject star;
    public BoxCollider collider;

	float timeToDisappear = -1;

	public void Initialize(Level level){
		activeLevel = level;
        timeToDisappear = -1;
        enabled = false;
        collider.enabled = true;
        star.SetActive(true);
	}

    public void Reset()
    {
        timeToDisappear = -1;
        enabled = false;
        collider.enabled = true;
        star.SetActive(true);
    }

    void OnTriggerEnter(Collider other)
    {
        star.SetActive(false);
        collider.enabled = false;
        timeToDisappear = .75F;
        // Enabling the script starts Update, which deactivates the object once the timer drops
        // below zero.
        enabled = true;
        activeLevel.CollectStar();
        pfx.Play();
    }

    void Update()
    {
        timeToDisappear -= Time.deltaTime;

        if(timeToDisappear < 0)
            gameObject.SetActive(false);
    }


    void OnDestroy(){
		if(activeLevel){
			activeLevel.DestroyStar(this);
		}
	}
}
}
