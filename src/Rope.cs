using UnityEngine;

namespace WeaponFramework
{
    public sealed class Rope : MonoBehaviour
    {
        private Transform a, b;       // b is null when the end is world-fixed
        private Vector3 bPoint;       // for when the end is world-fixed
        private bool bFixed;
        private LineRenderer lr;

        public static Rope Between(Transform from, Transform to, Vector3 fixedEnd, Color color, float width = 0.05f)
        {
            GameObject go = new GameObject("WF Rope");
            LevelBound.Mark(go);
            Rope r = go.AddComponent<Rope>();
            // With no target transform, the far end is the fixed world point.
            r.a = from; r.b = to; r.bPoint = fixedEnd; r.bFixed = to == null;
            r.lr = go.AddComponent<LineRenderer>();
            r.lr.sharedMaterial = Fx.Glow(1f);
            r.lr.useWorldSpace = true;
            r.lr.positionCount = 2;
            r.lr.startWidth = r.lr.endWidth = width;
            r.lr.startColor = r.lr.endColor = color;
            r.LateUpdate();
            return r;
        }

        // Fixes the far end at a world point.
        public void SetEnd(Vector3 point)
        {
            bPoint = point;
            bFixed = true;
            b = null;
        }

        public void Cut()
        {
            if (this != null) Destroy(gameObject);
        }

        // The rope goes away once either end is gone; otherwise it is drawn just in
        // front of the play plane.
        private void LateUpdate()
        {
            // A destroyed end compares equal to null under Unity, so the rope cuts itself the
            // frame after.
            if (a == null || !bFixed && b == null)
            {
                Cut();
                return;
            }
            // Pushed 0.1 along x so it draws over the plane instead of clipping into it.
            lr.SetPosition(0, Fx.Front(a.position) + Vector3.right * 0.1f);
            lr.SetPosition(1, Fx.Front(bFixed ? bPoint : b.position) + Vector3.right * 0.1f);
        }
    }
}
