/*
 * Positions a perspective camera that sits at negative z in front of the z = 0 plane, with zoom
 * expressed as the camera's z between limitZoomOUT (farther) and limitZoomIN. Each LateUpdate does
 * one of three things: play the head of a queue of timed position animations, follow a target's x
 * and y, or apply touch drag and pinch. After a move, UpdateLimit projects the screen edges into
 * the world to get x and y clamps for the current zoom, and ApplyLimit enforces them. SetLimit
 * supplies the horizontal world bounds. Queued animations lock input until the queue empties.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Rollercoaster
{
    public class CameraController : MonoBehaviour
    {
        class CameraAnimation
        {
            public Vector3 start;
            public Vector3 stop;
            public Timer timer = new Timer();
        };

        [Header("Animation")]
        public AnimationCurve movementAnimation;
        public GameObject eventSystem;
        [Header("Limit")]
        public float limitZoomIN;
        public float limitZoomOUT;
        static int LIMIT_MINIMUN_VERTICAL = 25;
        public float limitBottomMaxZoom = -18f;
        public float limitBottomMinZoom = -8f;
        public float limitTopMinZoom;
        public float limitTopMaxZoom;

        [HideInInspector]
        public bool dragOneTouch = false;
        [HideInInspector]
        public bool validInput = false;
        [HideInInspector]
        public bool validTouchZone = false;

        Transform target;
        Camera activeCamera;
        GridRender gridRender;

        /// <summary>
        /// World-space x bounds and a left margin in screen pixels, all from SetLimit. The four
        /// limits below are the camera clamps that UpdateLimit recomputes for the current position.
        /// </summary>
        float limitFrustrumLeft;
        float limitFrustrumRight;
        float limitLeft2D;
        float limitLeft;
        float limitRight;
        float limitBottom;
        float limitTop;

        [Header("Mobile")]
        public float swipeFactor = 1f;
        public float zoomFactor = 1f;

        List<CameraAnimation> animations = new List<CameraAnimation>();

        void Awake() {
            activeCamera = gameObject.GetComponent<Camera>();
            gridRender = GetComponent<GridRender>();
        }

        /// <summary>
        /// Stores the world x bounds l and r plus the left pixel margin, then may pull limitZoomOUT
        /// closer. The camera is moved temporarily to work this out and put back before the limits
        /// are recomputed and applied.
        /// </summary>
        public void SetLimit(float l, float r, float limitLeft2d = 0)
        {
            limitFrustrumLeft = l;
            limitFrustrumRight = r;
            limitLeft2D = limitLeft2d;

            Vector3 backupPosition = activeCamera.transform.position;
            Vector3 p = activeCamera.transform.position;
            p.x = (l + r) * 0.5f;
            activeCamera.transform.position = p;

            // A ray through the left-middle of the viewport is cut by the plane x = l. Shifting
            // the camera's z by minus the hit's z moves that hit onto z = 0, so the left edge of
            // the view meets l there.
            Ray frustrumRay = activeCamera.ViewportPointToRay(new Vector3(0f, 0.5f, 0f));
            float f;
            float frustrumDistance = 0f;
            Plane p1 = new Plane(Vector3.left, new Vector3(l, 0f, 0f));
            if (p1.Raycast(frustrumRay, out f))
                frustrumDistance = frustrumRay.GetPoint(f).z;
            float deltaZoom = p.z - frustrumDistance;
            p = activeCamera.transform.position;
            p.z = deltaZoom;
            activeCamera.transform.position = p;

            frustrumRay = activeCamera.ViewportPointToRay(new Vector3(0f, 0.5f, 0f));
            // Second pass from that z: the plane is placed at the world x lying limitLeft2D pixels
            // left of the screen edge, and three quarters of the ray's hit depth is taken off.
            Vector3 p2 = activeCamera.ScreenToWorldPoint(new Vector3(-limitLeft2D, Screen.height * 0.5f, -activeCamera.transform.position.z));
            p1 = new Plane(Vector3.left, new Vector3(p2.x, 0f, 0f));
            if (p1.Raycast(frustrumRay, out f))
                frustrumDistance = frustrumRay.GetPoint(f).z;
            deltaZoom = p.z - frustrumDistance * 0.75f;
            // Only a z nearer than the current zoom-out limit changes anything. limitBottomMaxZoom
            // is rescaled so the bottom bound keeps its slope over zoom. With zoom limits -10 and
            // -50, a bottom bound of -8 to -18 and a new limit of -30, f2 = 0.5 and the new bottom
            // maximum is -13, which is the value the old line gave at -30.
            if (deltaZoom > limitZoomOUT)
            {
                float iDistance = limitBottomMaxZoom - limitBottomMinZoom;
                float zDistance = limitZoomOUT - limitZoomIN;

                limitZoomOUT = deltaZoom;

                float f2 = (limitZoomOUT - limitZoomIN) / zDistance;
                limitBottomMaxZoom = limitBottomMinZoom + iDistance * f2;
            }
            activeCamera.transform.position = backupPosition;

            UpdateLimit();
            ApplyLimit();
        }

        public void SetTarget(Transform tg, float z) {
            target = tg;
            activeCamera.transform.position = new Vector3(tg.position.x, tg.position.y, z);
        }

        public void DisableTarget(Vector2 tg) {
            activeCamera.transform.position = new Vector3(tg.x, tg.y, activeCamera.transform.position.z);
            activeCamera.transform.rotation = Quaternion.identity;
            target = null;

            UpdateLimit();
            ApplyLimit();
        }

        void LateUpdate() {

            // A running animation takes over the camera entirely, so input and target following
            // are skipped for that frame.
            if (UpdateAnimations())
                return;

            if (target == null)
            {
                Vector3 movement = Vector3.zero;
                int touchCount = INPUT.TouchCount();
                // One-finger drag moves the camera only when both dragOneTouch and validInput are
                // set, and neither is set in this class.
                if(touchCount == 1 && dragOneTouch && validInput)
                {
                    movement = DragValue();
                }

                if(touchCount == 2 && validInput)
                {
                    // The pinch value is a ratio minus one, so 0 means no change. With a ratio of
                    // 1.1 at 60 frames per second and zoomFactor 1, the camera moves 0.1 × 1024 /
                    // 60 ≈ 1.7 units toward +z, which zooms in.
                    float pinch = INPUT.GetPinchValue() - 1f;
                    if (pinch != 0f) {
                        float zoomUnit = 1024f * Time.deltaTime * zoomFactor;
                        movement.z += pinch * zoomUnit;
                    }
                }

                activeCamera.transform.position += movement;
                // The limits depend on position and zoom, so they are recomputed only after a
                // move, while ApplyLimit still clamps every frame.
                if (movement.x != 0f || movement.y != 0f || movement.z != 0f)
                {
                    UpdateLimit();
                    if (movement.z != 0f)
                        gridRender.BeginLightening();
                }
                ApplyLimit();
            }
            else {
                Vector3 p = new Vector3(target.position.x, target.position.y, activeCamera.transform.position.z);
                activeCamera.transform.position = p;

                // With the margin zeroed, LimitX keeps the screen's own left edge at or right of
                // the left bound while following. The margin is restored afterwards for free
                // movement.
                float backup = limitLeft2D;
                limitLeft2D = 0;

                UpdateLimit();
                ApplyLimit();

                limitLeft2D = backup;
            }
        }

        /// <summary>
        /// Turns a pixel drag into world units at the camera's depth: the visible width there is
        /// 2|z| / m00, divided by the screen width. With z = -20, m00 = 1 and a 1000-pixel screen,
        /// a 100-pixel drag gives 100 × -40 / 1000 = -4. Because z is negative, the camera moves
        /// opposite to the finger.
        /// </summary>
        Vector3 DragValue() {
            Vector2 dragDistance = INPUT.GetDragValue();
            Vector3 v = new Vector3(dragDistance.x, dragDistance.y, 0f);

            Vector3 pos = transform.position;
            v *= pos.z * 2f;
            v.x /= activeCamera.projectionMatrix.m00;
            v.y /= activeCamera.projectionMatrix.m11;

            v.x /= Screen.width;
            v.y /= Screen.height;

            return v;
        }

        void ApplyLimit() {
            Vector3 p = activeCamera.transform.position;
            p.x = Mathf.Clamp(p.x, limitLeft, limitRight);
            p.y = Mathf.Clamp(p.y, limitBottom, limitTop );
            // Zoom is clamped between limitZoomOUT, the lower z, and limitZoomIN.
            p.z = Mathf.Clamp(p.z, limitZoomOUT, limitZoomIN);
            activeCamera.transform.position = p;
        }

        void UpdateLimit() {
            UpdateLimitX();
            UpdateLimitY();
        }

        void UpdateLimitY() {
            Vector2 t;
            t= LimitY(activeCamera.transform.position);
            limitBottom = t.x;
            limitTop = t.y;
        }

        /// <summary>
        /// Moves the camera to the given position so ScreenToWorldPoint reflects it, then restores
        /// the old position. The depth used is |z|, the distance to the z = 0 plane.
        /// </summary>
        public Vector2 LimitY(Vector3 position)
        {
            Vector3 backup = activeCamera.transform.position;
            activeCamera.transform.position = position;
            Vector2 limiter = new Vector2();
            Vector3 limits;
            // The factor is 0 at limitZoomIN and 1 at limitZoomOUT, and Mathf.Lerp clamps it, so
            // the bottom and top world bounds slide linearly with zoom.
            float zMin = Mathf.Lerp(limitBottomMinZoom, limitBottomMaxZoom, (position.z - limitZoomIN) / (limitZoomOUT - limitZoomIN));
            float zMax = Mathf.Lerp(limitTopMinZoom, limitTopMaxZoom, (position.z - limitZoomIN) / (limitZoomOUT - limitZoomIN));

            limits = activeCamera.ScreenToWorldPoint(new Vector3(Screen.width * 0.5f, 0f, Mathf.Abs(position.z)));
            // The offsets from the camera's y to the bottom and top screen edges turn the world
            // bounds into camera-y limits. This keeps the bottom edge at or above zMin and the top
            // edge at or below zMax.
            limiter.x = zMin + (position.y - limits.y);
            limits = activeCamera.ScreenToWorldPoint(new Vector3(Screen.width * 0.5f, Screen.height, Mathf.Abs(position.z)));
            limiter.y = zMax + (position.y - limits.y);

            // When the view is taller than the allowed band, both limits collapse to their
            // midpoint so the camera is centred.
            if (limiter.y < limiter.x) {
                limiter.x = limiter.y = (limiter.x + limiter.y) * 0.5f;
            }

            activeCamera.transform.position = backup;

            return limiter;
        }

        void UpdateLimitX() {
            Vector2 t;
            t = LimitX(activeCamera.transform.position);
            limitLeft = t.x;
            limitRight = t.y;
        }

        public Vector2 LimitX(Vector3 position)
        {
            Vector3 backup = activeCamera.transform.position;
            activeCamera.transform.position = position;
            Vector2 limiter = new Vector2();

            Vector3 limitLeft = activeCamera.ScreenToWorldPoint(new Vector3(limitLeft2D, Screen.height * 0.5f, Mathf.Abs(position.z)));
            Vector3 limits = activeCamera.ScreenToWorldPoint(new Vector3(0f, Screen.height * 0.5f, Mathf.Abs(position.z)));
            // Subtracting the margin point's offset from the screen edge keeps the point
            // limitLeft2D pixels in from the left edge at or right of limitFrustrumLeft, so that
            // strip may show past the bound. The local limitLeft hides the field of the same name.
            limiter.x = limitFrustrumLeft + (position.x - limits.x) - (limitLeft.x - limits.x);
            limits = activeCamera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height * 0.5f, Mathf.Abs(position.z)));
            limiter.y = limitFrustrumRight + (position.x - limits.x);

            if (limiter.y < limiter.x) {
                limiter.x = limiter.y = (limiter.x + limiter.y) * 0.5f;
            }

            activeCamera.transform.position = backup;
            return limiter;
        }

        /// <summary>
        /// Clamps an arbitrary position with the limits it would have there, without touching the
        /// stored limits. z is clamped first because the x and y limits depend on zoom.
        /// </summary>
        Vector3 ForceLimit(Vector3 position)
        {
            position.z = Mathf.Clamp(position.z, limitZoomOUT, limitZoomIN);

            Vector2 vl = LimitX(position);
            Vector2 vu =  LimitY(position);

            position.x = Mathf.Clamp(position.x, vl.x, vl.y);
            position.y = Mathf.Clamp(position.y, vu.x, vu.y);
            return position;
        }

        private void LockInput()
        {
            eventSystem.SetActive(false);
            INPUT.LOCK_INPUT = true;
        }
        private void UnlockInput()
        {
            eventSystem.SetActive(true);
            INPUT.LOCK_INPUT = false;
        }

        public void RemoveAnimations()
        {
            animations.Clear();
            UnlockInput();
        }

        public bool IsAnimationRunning
        {
            get { return animations.Count > 0; }
        }

        /// <summary>
        /// Returns the last queued stop, or the current position when nothing is queued, so chained
        /// AddAnimation calls continue from where the previous one ends.
        /// </summary>
        private Vector3 EndAnimationPosition()
        {
            Vector3 p = activeCamera.transform.position;
            if (animations.Count > 0)
                p = animations[animations.Count - 1].stop;

            return p;
        }

        public void AddAnimation(Vector3 start, Vector3 stop, float timer)
        {
            // Both endpoints are clamped up front so an animation never aims outside the bounds.
            // Each call locks input until the queue drains.
            start = ForceLimit(start);
            stop = ForceLimit(stop);

            CameraAnimation anim = new CameraAnimation();
            anim.start = start;
            anim.stop = stop;
            anim.timer.Start(timer,Timer.Type.NORMAL);
            animations.Add(anim);

            LockInput();
        }

        public void AddAnimation(Vector2 start, Vector2 stop, float timer)
        {
            Vector3 backup = EndAnimationPosition();
            Vector3 startV3 = new Vector3(start.x, start.y, backup.z);
            Vector3 stopV3 = new Vector3(stop.x, stop.y, backup.z);
            AddAnimation(startV3, stopV3, timer);
        }

        public void AddAnimation(Vector2 start, Vector2 stop, float deltaZoom,  float timer)
        {
            Vector3 backup = EndAnimationPosition();
            Vector3 startV3 = new Vector3(start.x, start.y, backup.z);
            Vector3 stopV3 = new Vector3(stop.x, stop.y, backup.z + deltaZoom);
            AddAnimation(startV3, stopV3, timer);
        }

        public void AddAnimation(Vector2 stop, float timer)
        {
            Vector3 backup = EndAnimationPosition();
            Vector3 stopV3 = new Vector3(stop.x, stop.y, backup.z);
            AddAnimation(backup, stopV3, timer);
        }

        public void AddAnimation(Vector2 stop, float deltaZoom, float timer)
        {
            Vector3 backup = EndAnimationPosition();
            Vector3 stopV3 = new Vector3(stop.x, stop.y, backup.z + deltaZoom);
            AddAnimation(backup, stopV3, timer);
        }

        public void AddZoomAnimation(float start, float stop, float timer)
        {
            Vector3 backup = EndAnimationPosition();
            Vector3 startV3 = new Vector3(backup.x, backup.y, start);
            Vector3 stopV3 = new Vector3(backup.x, backup.y, stop);
            AddAnimation(startV3, stopV3, timer);
        }

        public void AddZoomAnimation(float delta, float timer)
        {
            Vector3 backup = EndAnimationPosition();
            AddZoomAnimation(backup.z, backup.z + delta, timer);
        }

        public void AddWaitAnimation(float timer)
        {
            Vector3 backup = EndAnimationPosition();
            AddAnimation(backup, backup, timer);
        }

        /// <summary>
        /// Only the first queued animation advances each frame, because the loop returns after one
        /// pass, so the queue plays in order. Returns true whenever anything is queued.
        /// </summary>
        bool UpdateAnimations()
        {
            foreach(CameraAnimation anim in animations)
            {
                bool finish = anim.timer.Update();
                // The timer's progress is shaped by the movementAnimation curve before
                // interpolating, and the limits are reapplied at each step.
                Vector3 p = Vector3.Lerp(anim.start, anim.stop, movementAnimation.Evaluate(anim.timer.progress));
                activeCamera.transform.position = p;
                UpdateLimit();
                ApplyLimit();

                if (finish) {
                    // The list changes inside the foreach, but the return below ends the loop
                    // before it is enumerated any further. Input unlocks only when the last
                    // animation finishes.
                    animations.Remove(anim);
                    if (animations.Count == 0)
                        UnlockInput();
                }

                return true;
            }

            return false;
        }
    }
}
