using UnityEngine;

namespace WeaponFramework
{
    // Pulls the wielder's left hand towards the weapon's off-hand grip point (see
    // ModelBuilder.ApplyHeld). Local coordinates, so the point turns with the weapon.
    internal sealed class OffHand : MonoBehaviour
    {
        public Vector3 Local;

        /// <summary>
        /// The pull grows with distance: 0.1 units off at 60 frames a second gives about 0.1 ×
        /// 50000 / 60 ≈ 83 per frame.
        /// </summary>
        private const float Force = 50000f;

        private Fighting fighting;
        private Weapon weapon;
        private CharacterInformation info;
        private Rigidbody hand; // the wielder's left hand

        private void Update()
        {
            // The wielder's parts are looked up on the first frame instead of when the weapon
            // is created.
            if (fighting == null)
            {
                // If the root has no Fighting, these lookups repeat every frame.
                fighting = transform.root.GetComponent<Fighting>();
                info = transform.root.GetComponent<CharacterInformation>();
                weapon = GetComponent<Weapon>();
                var lh = transform.root.GetComponentInChildren<LeftHand>();
                if (lh != null) hand = lh.GetComponent<Rigidbody>();
            }

            // Pulls only while this is the wielded weapon, and never in a network match.
            if (fighting == null || hand == null || fighting.weapon != weapon
                || MatchmakingHandler.IsNetworkMatch) return;

            // Knocked down: no pull.
            if (info != null && info.sinceFallen < 0f) return;

            // A force step pulling the hand towards the grip point.
            Vector3 push = transform.TransformPoint(Local) - hand.worldCenterOfMass;
            hand.AddForce(push * Force * Time.deltaTime, ForceMode.Force);
        }
    }
}
