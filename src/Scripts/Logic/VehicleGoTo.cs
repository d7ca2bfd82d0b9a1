/*
 * A vehicle state that eases the vehicle toward a target point each update, then snaps it there
 * and parents it to the first animator's object. It then fires both animators' InAnimation trigger
 * and calls the supplied start callback. After that handoff it does nothing more.
 */
using UnityEngine;
using Rollercoaster;

public class VehicleGoTo : VehicleState
{
    private bool going;

    //TARGET
	Vector3 targetPoint;
    float lerpFactor;

    Animator animator1;
    Animator animator2;

    //STARTER
    VerticalDrop.AnimationStart animationStart;
    BezierRailPath path;
    float endT;
    
    
    public VehicleGoTo(Vector3 TargetPoint, float LerpFactor, Animator anim1, Animator anim2, VerticalDrop.AnimationStart animationstart, BezierRailPath Path, float EndT)
    {
		targetPoint = TargetPoint;
        lerpFactor = LerpFactor;

        animator1 = anim1;
        animator2 = anim2;

        animationStart = animationstart;
        endT = EndT;
        path = Path;


        going = true;
    }

	public override void Update()
	{
        if (going)
        {
            // Each call covers a fixed share of the remaining distance, so the vehicle slows near
            // the target and never lands on it exactly.
            vehicleController.transform.position = Vector3.Lerp(vehicleController.transform.position, targetPoint, Time.fixedDeltaTime * lerpFactor);

            // A squared distance under 0.001 means within about 0.03 units.
            if ((vehicleController.transform.position - targetPoint).sqrMagnitude < 0.001f)
            {
                //start animation;
                vehicleController.transform.position = targetPoint;
                // Passing true keeps the world position while reparenting.
                vehicleController.transform.SetParent(animator1.gameObject.transform, true);

                animator1.SetTrigger("InAnimation");
                animator2.SetTrigger("InAnimation");

                animationStart(vehicleController, endT, path, animator1, animator2);

                // Clearing the flag stops later updates from repeating the handoff.
                going = false;
            }
        }
	}
}
