/*
 * Freezes a player's body for a limited time. Begin sets the deadline, clears the velocity of the
 * player's rigidbodies and marks a freeze as pending. FixedUpdate counts physics steps, then locks
 * the torso and hip with every position and rotation constraint. End restores each locked body's
 * earlier constraints and resets all state. OnDisable also calls End.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WeaponFramework
{
    // The body freezes: torso and hip are held in place while the limbs keep moving.
    // The freeze is applied on the second physics step after Begin, and released when
    // the time runs out, the player dies or the fight ends.
    internal sealed class Hanging : MonoBehaviour
    {
        private Controller owner;
        private float until;
        private bool pending;
        private int steps;
        /// <summary>
        /// Each locked body paired with the constraints it had before Hold, so End can put those
        /// exact settings back.
        /// </summary>
        private readonly List<KeyValuePair<Rigidbody, RigidbodyConstraints>> held =
            new List<KeyValuePair<Rigidbody, RigidbodyConstraints>>();

        /// <summary>
        /// True from Begin until End, both while waiting for the step count and while bodies are
        /// locked.
        /// </summary>
        public bool Active { get { return held.Count > 0 || pending; } }

        public void Begin(Controller c, float seconds)
        {
            owner = c;
            // Max keeps the later deadline, so a repeated Begin can lengthen a freeze but never
            // shorten it.
            until = Mathf.Max(until, Time.time + seconds);
            // When already pending or holding, only the deadline and owner change and velocities
            // are not cleared again.
            if (Active) return;
            Stop(c);
            pending = true;
        }

        private static void Stop(Controller c)
        {
            foreach (Rigidbody r in Players.Bodies(c))
                if (!r.isKinematic)
                {
                    r.velocity = Vector3.zero;
                    r.angularVelocity = Vector3.zero;
                }
        }

        private void Hold(Rigidbody r)
        {
            // Torso and Hip return null when the part is missing, and then nothing is recorded.
            if (r == null) return;
            held.Add(new KeyValuePair<Rigidbody, RigidbodyConstraints>(r, r.constraints));
            r.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY |
                            RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX |
                            RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;
        }

        public void End()
        {
            foreach (KeyValuePair<Rigidbody, RigidbodyConstraints> h in held)
                if (h.Key != null)
                {
                    h.Key.constraints = h.Value;
                    h.Key.velocity = Vector3.zero;
                }
            held.Clear();
            pending = false;
            steps = 0;
            // Reset so that the Mathf.Max in the next Begin starts from that call's duration
            // alone.
            until = 0f;
        }

        private void FixedUpdate()
        {
            if (!Active) return;
            // && binds tighter than ||, so being out of a fight ends the freeze only when the game
            // is not in the menu either.
            if (Time.time >= until || Players.IsDead(owner) || !GameManager.inFight && !GameManager.stillInMenu)
            {
                End();
                return;
            }
            // On the second step the torso/hip pair go stiff.
            if (pending && ++steps >= 2)
            {
                // Begin leaves steps at 0, so the first FixedUpdate raises it to 1 and the second
                // reaches 2 and runs this block.
                pending = false;
                steps = 0;
                // Clears velocity again so motion gained during the waiting steps does not carry
                // into the lock.
                Stop(owner);
                Hold(Players.Torso(owner));
                Hold(Players.Hip(owner));
            }
        }

        private void OnDisable() { End(); }
    }
}
