using UnityEngine;

namespace WeaponFramework
{
    /// <summary>
    /// The base class a mod derives from to give its weapon a behaviour of its own. The framework
    /// adds it to every player's copy of the weapon (WeaponDefinition.Behaviour) and calls these
    /// hooks in local matches only.
    /// </summary>
    public abstract class WeaponBehaviour : MonoBehaviour
    {
        /// <summary>
        /// How far a charging weapon is drawn, from 0 to 1; cleared after the release.
        /// </summary>
        public float Charge { get; internal set; }

        public WeaponInfo Info { get; internal set; }

        /// <summary>
        /// Called when the player attacks once the cooldown has passed; true takes the attack from
        /// the game, false lets the game's own attack run.
        /// </summary>
        public virtual bool OnAttack() { return false; }

        /// <summary>
        /// Whether an attack taken by OnAttack spends one round.
        /// </summary>
        public virtual bool CountsAsShot => true;

        public virtual void AfterAttack() { }
        public virtual void OnAttackHeld(float seconds) { }
        public virtual void OnAttackReleased(float seconds) { }
        public virtual void OnAltPressed() { }
        public virtual void OnAltHeld(float seconds) { }
        public virtual void OnAltReleased(float seconds) { }

        /// <summary>
        /// Each round the weapon spawns; only called when a subclass overrides it.
        /// </summary>
        public virtual void OnShot(GameObject shot) { }

        public virtual void OnEquip() { }
        public virtual void OnUnequip() { }

        /// <summary>
        /// The damage this weapon's holder deals to a victim; what it returns is dealt.
        /// </summary>
        public virtual float ModifyDamage(Controller victim, float damage) { return damage; }

        public virtual void OnDamageDealt(Controller victim, float damage, bool killed) { }

        /// <summary>
        /// Spends rounds of the holder's weapon; the count never goes below zero.
        /// </summary>
        internal void UseAmmoInternal(int n)
        {
            Fighting f = transform.root.GetComponent<Fighting>();
            if (f == null) return;
            Access.BulletsLeft.Invoke(f) = Mathf.Max(0, Access.BulletsLeft.Invoke(f) - n);
        }
    }
}
