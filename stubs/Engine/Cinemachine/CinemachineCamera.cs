// Stand-in for Cinemachine's camera and 2D confiner (Unity.Cinemachine): follows its tracking target each LateUpdate, kept inside the confiner's shape. Written from the project's callers.
using UnityEngine;

namespace Unity.Cinemachine
{
    public struct CameraTarget
    {
        public Transform TrackingTarget;
    }

    public class CinemachineCamera : MonoBehaviour
    {
        public CameraTarget Target;

        public void ForceCameraPosition(Vector3 position, Quaternion rotation)
        {
            transform.rotation = rotation;
            transform.position = Confined(position);
        }

        void LateUpdate()
        {
            Transform target = Target.TrackingTarget;
            if (target == null)
            {
                return;
            }
            Vector3 p = target.position;
            transform.position = Confined(new Vector3(p.x, p.y, transform.position.z));
        }

        Vector3 Confined(Vector3 position)
        {
            CinemachineConfiner2D confiner = GetComponent<CinemachineConfiner2D>();
            if (confiner == null || !confiner.enabled || confiner.BoundingShape2D == null)
            {
                return position;
            }
            Vector2 inside = confiner.BoundingShape2D.Box.Clamp(position);
            return new Vector3(inside.x, inside.y, position.z);
        }
    }

    // Keeps the camera's centre inside the bounding shape's world box (the view's size is not taken off).
    public class CinemachineConfiner2D : MonoBehaviour
    {
        public Collider2D BoundingShape2D;
    }
}
