// Stand-in for the game (Stick Fight): the fighter - controller, input actions, health, block,
// body parts and their markers. Plain behaviour only: input moves velocities, nothing simulates.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using InControl;
using UnityEngine;

// The game's kinds of damage.
public enum DamageType
{
    Blunt,
    Fire,
    Explosion
}

// One player's input actions, read from its own pad.
public class CharacterActions : PlayerActionSet
{
    public PlayerAction PunchOrFire;
    public PlayerAction Block;
    public PlayerAction Left;
    public PlayerAction Right;
    public PlayerAction Jump;

    public CharacterActions()
    {
        PunchOrFire = CreatePlayerAction("PunchOrFire");
        Block = CreatePlayerAction("Block");
        Left = CreatePlayerAction("Left");
        Right = CreatePlayerAction("Right");
        Jump = CreatePlayerAction("Jump");
    }
}

// The fighter's brain: reads its actions each frame and drives Fighting and the body.
public class Controller : MonoBehaviour
{
    public int playerID;
    public bool inactive;
    public bool isAI;
    // Velocity change per second of holding left or right, and of a jump.
    public float movementForce = 30f;
    public float jumpForce = 8f;

    private CharacterActions mPlayerActions;
    private bool mHasControl;
    private CharacterInformation info;
    private Fighting fighting;
    private BlockHandler blockHandler;
    private Rigidbody torso;
    private AimTarget aim;

    public CharacterActions PlayerActions
    {
        get { return mPlayerActions; }
    }

    public bool HasControl
    {
        get { return mHasControl; }
    }

    private void Awake()
    {
        Find();
    }

    private void Find()
    {
        if (info == null) info = GetComponent<CharacterInformation>();
        if (fighting == null) fighting = GetComponent<Fighting>();
        if (blockHandler == null) blockHandler = GetComponent<BlockHandler>();
        if (torso == null)
        {
            Torso t = GetComponentInChildren<Torso>(true);
            if (t != null) torso = t.GetComponent<Rigidbody>();
        }
        if (aim == null) aim = GetComponentInChildren<AimTarget>(true);
    }

    // Host's part: hands the player its actions and the control of it.
    internal void TakeControl(CharacterActions actions)
    {
        mPlayerActions = actions;
        mHasControl = actions != null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (!mHasControl || mPlayerActions == null || inactive || PauseManager.isPaused) return;
        Find();
        if (info != null && info.isDead) return;

        if (blockHandler != null)
        {
            if (mPlayerActions.Block.WasPressed) blockHandler.StartBlock(aim != null ? aim.transform.forward : transform.forward);
            else if (!mPlayerActions.Block.IsPressed && blockHandler.isBlocking) blockHandler.EndBlock();
        }
        if (mPlayerActions.PunchOrFire.IsPressed) Attack();
        if (mPlayerActions.Left.IsPressed) Left();
        if (mPlayerActions.Right.IsPressed) Right();
        if (mPlayerActions.Jump.WasPressed) Jump();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Attack()
    {
        Find();
        if (fighting != null) fighting.Attack();
    }

    // Pushes the torso along -z.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Left()
    {
        Find();
        if (torso != null) torso.AddForce(Vector3.back * movementForce * Time.deltaTime, ForceMode.VelocityChange);
    }

    // Pushes the torso along +z.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Right()
    {
        Find();
        if (torso != null) torso.AddForce(Vector3.forward * movementForce * Time.deltaTime, ForceMode.VelocityChange);
    }

    public void Jump()
    {
        Find();
        if (torso != null && (info == null || info.sinceFallen >= 0f))
            torso.AddForce(Vector3.up * jumpForce, ForceMode.VelocityChange);
    }
}

// What the game knows about a fighter's state.
public class CharacterInformation : MonoBehaviour
{
    public bool isDead;
    // Seconds since the last fall; below zero while knocked down.
    public float sinceFallen;

    private void Update()
    {
        sinceFallen += Time.deltaTime;
    }
}

// The fighter's health; the one way damage lands.
public class HealthHandler : MonoBehaviour
{
    public float health = 100f;
    public Controller lastDamager;

    // False when already dead; otherwise health falls, at 0 or less the fighter dies, true.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeDamage(float damage, Controller damager, DamageType damageType, bool playParticles, Vector3 hitPoint, Vector3 hitDirection)
    {
        CharacterInformation info = GetComponent<CharacterInformation>();
        if (info != null && info.isDead) return false;
        health -= damage;
        lastDamager = damager;
        if (health <= 0f && info != null) Die();
        return true;
    }

    private void Die()
    {
        CharacterInformation info = GetComponent<CharacterInformation>();
        if (info != null) info.isDead = true;
        Fighting f = GetComponent<Fighting>();
        if (f != null && f.weapon != null) f.Dissarm();
    }
}

// The guard: up while block is held; sinceBlockStart counts from the moment it went up.
public class BlockHandler : MonoBehaviour
{
    public bool isBlocking;
    public float sinceBlockStart = 10f;
    // The direction the guard faces.
    public Vector3 blockAngle = Vector3.forward;
    // The guard covers blockForce * 40 degrees around blockAngle.
    public float blockForce = 1f;
    public int blockCount;

    private void Update()
    {
        sinceBlockStart += Time.deltaTime;
    }

    public void StartBlock(Vector3 facing)
    {
        isBlocking = true;
        sinceBlockStart = 0f;
        if (facing.sqrMagnitude > 1e-6f) blockAngle = facing.normalized;
    }

    public void EndBlock()
    {
        isBlocking = false;
    }

    // A hit taken on the guard.
    public void DoBlock()
    {
        blockCount++;
    }
}

// Keeps the drag handlers of the fighter's bodies.
public class RigidbodySettings : MonoBehaviour
{
    public DragHandler[] dragHandlers;
}

// Sets its body's drag.
public class DragHandler : MonoBehaviour
{
    public void setDragNow(float d)
    {
        Rigidbody rb = GetComponent<Rigidbody>();
        if (rb != null) rb.drag = d;
    }
}

// A body of the fighter (or, isGun, the body of a held weapon): damage goes to the root's health.
public class BodyPart : MonoBehaviour
{
    public bool isGun;

    private HealthHandler Health()
    {
        return transform.root.GetComponent<HealthHandler>();
    }

    public void TakeDamage(float damage, Controller damager)
    {
        // A gun part absorbs what hits it.
        if (isGun) return;
        HealthHandler h = Health();
        if (h != null) h.TakeDamage(damage, damager, DamageType.Blunt, false, transform.position, Vector3.zero);
    }

    public void TakeDamageWithParticle(float damage, Vector3 point, Vector3 direction, Controller damager, DamageType damageType)
    {
        if (isGun) return;
        HealthHandler h = Health();
        if (h != null) h.TakeDamage(damage, damager, damageType, true, point, direction);
    }
}

// Markers on the body parts and the aim.
public class Torso : MonoBehaviour { }
public class Hip : MonoBehaviour { }
public class Head : MonoBehaviour { }
public class LeftHand : MonoBehaviour { }
public class AimTarget : MonoBehaviour { }

// The fighter's drawing: sprites and world-space lines that follow the bodies.
public class Renderers : MonoBehaviour
{
    // Bodies in drawing order and, per line, the indices of the bodies it joins.
    public Transform[] bodies;
    public LineRenderer[] lines;
    public int[] lineStarts;
    public int[] lineCounts;
    public int[] lineBodies;
    public SpriteRenderer[] sprites;
    public int[] spriteBodies;

    private void LateUpdate()
    {
        Redraw();
    }

    internal void Redraw()
    {
        if (bodies == null) return;
        if (lines != null && lineStarts != null && lineCounts != null && lineBodies != null)
            for (int l = 0; l < lines.Length; l++)
            {
                LineRenderer lr = lines[l];
                if (lr == null) continue;
                lr.positionCount = lineCounts[l];
                for (int p = 0; p < lineCounts[l]; p++)
                {
                    Transform b = bodies[lineBodies[lineStarts[l] + p]];
                    if (b != null) lr.SetPosition(p, b.position);
                }
            }
        if (sprites != null && spriteBodies != null)
            for (int s = 0; s < sprites.Length; s++)
            {
                Transform b = bodies[spriteBodies[s]];
                if (sprites[s] != null && b != null) sprites[s].transform.position = b.position;
            }
    }
}

// Fades the sprite or line on its object out (the game's after-images).
public class FadeSprite : MonoBehaviour
{
    // Seconds to fade out completely.
    public float fadeTime = 0.5f;

    private void Update()
    {
        float step = fadeTime > 0f ? Time.deltaTime / fadeTime : 1f;
        SpriteRenderer sr = GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            Color c = sr.color;
            c.a = Mathf.Max(0f, c.a - step);
            sr.color = c;
        }
        LineRenderer lr = GetComponent<LineRenderer>();
        if (lr != null)
        {
            Color a = lr.startColor;
            Color b = lr.endColor;
            a.a = Mathf.Max(0f, a.a - step);
            b.a = Mathf.Max(0f, b.a - step);
            lr.startColor = a;
            lr.endColor = b;
        }
    }
}
