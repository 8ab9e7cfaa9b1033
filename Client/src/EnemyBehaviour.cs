/*
 * Drives one enemy: after a player's collider enters its trigger, it steers straight at that
 * player every frame and calls DecreaseLifes on every collision contact. While the player's fire
 * is active and the enemy is in fire range, hp drains each frame. At zero, Destroy stops the
 * logic, shows a particle burst and removes the object a second later.
 */
using System.Collections;
using UnityEngine;

public class EnemyBehaviour : MonoBehaviour
{
    public Collider2D collider;
    public Transform target;

    public float speed = 0.5f;
    public Animator animator;

    public ParticleSystem particleSystem;
    /// <summary>
    /// Gates Update; it turns false as soon as Destroy runs, so movement and damage stop during the
    /// death effect.
    /// </summary>
    private bool alive;

    public GameObject body;
    public Collider2D bodyCollider;
    public float hp = 100;
    /// <summary>
    /// Hp lost per second in fire range; with hp 100 the enemy dies after about a third of a
    /// second.
    /// </summary>
    private float damageFactor = 300;

    void Awake()
    {
        alive = true;
        particleSystem.gameObject.SetActive(false);
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        // Once a target is set, further trigger entries are ignored.
        if (!target)
        {
            var player = collider.transform.parent.GetComponent<PlayerBehaviour>();
            if (player)
            {
                Main.behaviour.soundManager.e_attack.Play();
                // The first such encounter shows a dialog and clears the flag without setting
                // target, so only the next entry starts the chase.
                if (Main.behaviour.worldBehaviour.firstCrong)
                {
                    Main.behaviour.dialogManager.onEndDialogLine = gameObject;
                    Main.behaviour.dialogManager.ShowDialog(14);
                    Main.behaviour.worldBehaviour.firstCrong = false;
                }
                else
                {
                    target = player.transform;
                }
            }
        }
    }

    void Update()
    {
        if (!alive) return;

        if (target)
        {
            var dir = target.transform.position - transform.position;
            // Fire range is d + (d / size) * value, with d = distanceToEnemyForFire and size and
            // value from the Size upgrade; e.g. d 2, size 4, value 2 gives 2 + 0.5 * 2 = 3 units.
            if (Main.behaviour.worldBehaviour.playerBehaviour.fireActive && dir.magnitude < Main.behaviour.worldBehaviour.distanceToEnemyForFire +
                (Main.behaviour.worldBehaviour.distanceToEnemyForFire / Main.currentChar.upgrades[UpgradeType.Size].size)* Main.currentChar.upgrades[UpgradeType.Size].value)
            {
                rigidbody2D.velocity = dir.normalized*speed;
                hp -= damageFactor*Time.deltaTime;
                if (hp <= 0)
                {
                    Destroy();
                }
            }
            else
            {
                rigidbody2D.velocity = dir.normalized * speed;
            }
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        var player = collision.collider.transform.parent.GetComponent<PlayerBehaviour>();
        if (player && !player.godMode)
        {
            // Toward the touching player, who may not be the target yet.
            var dir = player.transform.position - transform.position;
            Main.behaviour.worldBehaviour.playerBehaviour.DecreaseLifes(this, dir.normalized);
        }

    }

    /// <summary>
    /// Runs every physics step while touching, so damage keeps being requested for as long as
    /// contact lasts.
    /// </summary>
    void OnCollisionStay2D(Collision2D collision)
    {
        var player = collision.collider.transform.parent.GetComponent<PlayerBehaviour>();
        if (player && !player.godMode)
        {
            var dir = player.transform.position - transform.position;
            Main.behaviour.worldBehaviour.playerBehaviour.DecreaseLifes(this, dir.normalized);
        }

    }

    public void Destroy()
    {
        Main.behaviour.soundManager.e_die.Play();
        alive = false;
        bodyCollider.enabled = false;
        body.SetActive(false);
        particleSystem.gameObject.SetActive(true);
        particleSystem.Emit(60);
        rigidbody2D.velocity = Vector2.zero;
        // The one-second wait lets the 60 emitted particles play before the object is removed.
        StartCoroutine(DestroyAction());
    }

    IEnumerator DestroyAction()
    {
        yield return new WaitForSeconds(1.0f);
        Destroy(gameObject);
    }
}
