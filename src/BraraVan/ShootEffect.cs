/*
 * Animates a shot from its own position toward a target and destroys its GameObject when the
 * animation ends. With a LineRenderer it either stretches a laser from origin to target for the
 * whole duration using Timing, or slides a short segment along the path using LeanTween. Without
 * one it moves and turns the object itself, easing in. Every variant aims at a point on a circle
 * of circleRadius around the target, at an angle fixed once per effect, so misses land beside the
 * target.
 */
using UnityEngine;
using MovementEffects;

namespace BraraVan {
    public class ShootEffect : MonoBehaviour {
        [SerializeField]
        LineRenderer line;
        [SerializeField]
        bool laser;
        [SerializeField]
        float nonLaserLength = 0.25f;

        /// <summary>
        /// Angle in radians, picked once in Init so the aim point stays put between frames.
        /// </summary>
        float r;

        public void Init(Vector3 target, Vector3 offset, float time, float circleRadius) {
            r = Random.value * Mathf.PI * 2;
            if (line != null) {
                // Laser or normal line
                if (laser) {
                    Timing.CallContinuously(time, () => {
                        line.SetPosition(0, transform.position);
                        line.SetPosition(1, CirclePos(target + offset, circleRadius));
                    }, () => {
                        Destroy(gameObject);
                    });
                }
                else {
                    LeanTween.value(0, 1, time).setOnUpdate((float f) => {
                        // Updates are skipped once the object has been destroyed, since the tween
                        // can still be running.
                        if (transform == null) { return; }
                        Vector3 targetPos = CirclePos(target + offset, circleRadius);
                        Vector3 lineDir = (targetPos - transform.position).normalized;

                        Vector3 p = Vector3.Lerp(transform.position, targetPos, f);
                        // Centres a segment of nonLaserLength on p, along the direction of travel.
                        line.SetPosition(0, p - (nonLaserLength * 0.5f * lineDir));
                        line.SetPosition(1, p + (nonLaserLength * 0.5f * lineDir));
                    }).setOnComplete(() => {
                        Destroy(gameObject);
                    });
                }
            }
            else {
                // Flying element
                Vector3 startPos = transform.position;
                LeanTween.value(0, 1, time).setEase(LeanTweenType.easeInSine).setOnUpdate((float f) => {
                    if (transform == null) { return; }
                    Vector3 targetPos = CirclePos(target + offset, circleRadius);

                    transform.LookAt(targetPos);
                    transform.position = Vector3.Lerp(startPos, targetPos, f);
                }).setOnComplete(() => {
                    Destroy(gameObject);
                });
            }
        }

        Vector3 CirclePos(Vector3 targetPos, float circleRadius) {
            // Turning to face the target makes the effect's right and up axes span the circle's
            // plane; it also rotates the effect itself.
            transform.LookAt(targetPos);
            Vector3 offset = transform.right * Mathf.Cos(r) * circleRadius + transform.up * Mathf.Sin(r) * circleRadius;
            return targetPos + offset;
        }
    }
}
