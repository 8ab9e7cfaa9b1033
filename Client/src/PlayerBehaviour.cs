/*
 * Controls the player avatar. Each frame its rigidbody velocity follows the input axis unless the
 * player is dead, the game is paused or a dialog is open. SetColor swaps in a sprite prefab
 * matched by colour and tints the particles and fire with its secondary colour. DecreaseLifes
 * handles hits: it flashes the screen, dims a heart, and either grants a short invulnerability or
 * ends the level at zero lives. Destroy plays a death burst and then opens the level result
 * screen.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

public class PlayerBehaviour : MonoBehaviour {
    public Transform moved;
    public SpriteRenderer spriteRenderer;

    public ParticleSystem particleSystem;

    public Light light;
    public Transform body;

    public Transform glow;

    public UnityEngine.UI.Image hitEffect;

    public ColorSprite[] sprites;
    public float maxSpeed = 3f;
    public float speed = 1f;
    public float maxVelocity = 10f;
    public float glowFactor = 0.3f;

    public Color color = Color.white;
    public Color color2 = Color.white;

    public bool fireActive;
    public FireBehaviour fireBehaviour;

    public Animator animator;

    public bool godMode;

    public bool alive;

    /// <summary>
    /// Remaining lives, also used as the index of the heart to switch off after each hit.
    /// </summary>
    public int lifes;
    public int max_lifes = 3;

    float hitForce = 1000f;
    float invulTime = 1f;
    float hitTime = 0.9f;

    GameObject instance;

    public Animator bodyAnimator;

    void Update()
    {
        // Velocity is zeroed here so the body does not keep sliding while input is ignored.
        if(!alive || Main.behaviour.worldBehaviour.isPause || Main.behaviour.worldBehaviour.dialogMode)
        {
            rigidbody2D.velocity = Vector2.zero;
            return;
        }

        // Input is scaled by speed and assigned directly, so movement stops as soon as the axis
        // returns to zero.
        var axis = new Vector3(InputManager.axis.x * speed, InputManager.axis.y * speed);
        
        rigidbody2D.velocity = axis;
    }

    public void Init()
    {
        alive = true;
        rigidbody2D.isKinematic = false;
        // Restores the normal particle size and speed that Destroy enlarges for the death burst.
        particleSystem.startSize = 0.2f;
        particleSystem.startSpeed = 1f;
    }

    

    public void SetColor(Color color)
    {
        this.color = color;
        if(instance)
            Destroy(instance);
        // First throws if no entry in sprites has this colour.
        ColorSprite cs = sprites.First((i) => i.color == color);
        instance = (GameObject)Instantiate(cs.prefab);
        bodyAnimator = instance.GetComponent<Animator>();
        // Passing false keeps the prefab's local position, rotation and scale relative to the
        // sprite renderer's transform.
        instance.transform.SetParent(spriteRenderer.transform, false);
        color2 = cs.color2;
        particleSystem.startColor = cs.color2;
        fireBehaviour.SetColor(cs.color2);
    }

    public void Teleport(Vector3 position)
    {
        Main.behaviour.soundManager.p_teleport.Play();
        transform.position = position;
    }

    public void DecreaseLifes()
    {
        DecreaseLifes(Vector3.zero);
    }

    public void DecreaseLifes(EnemyBehaviour enemy, Vector3 direction)
    {
        enemy.animator.Play("Enemy_0_attack");
        DecreaseLifes(direction);
    }

    public void DecreaseLifes(Vector3 direction)
    {
        // Lives drop before the check, so hits after the count falls below zero are ignored. For
        // example, with 3 lives a hit leaves 2 and switches off hearts[2].
        lifes--;
        if (lifes < 0)
            return;
        Main.behaviour.soundManager.e_hit.Play();
        if (Main.behaviour.pushOnEnemyAttack)
            rigidbody2D.AddForce(direction * hitForce);
        StartCoroutine(StartHit());
        Main.behaviour.worldBehaviour.scoreBehaviour.LoseHeart(lifes);
        // On the last life the level ends with collectedStars set to -1; otherwise a one-second
        // godMode window follows.
        if(lifes == 0)
        {
            Main.behaviour.worldBehaviour.playerBehaviour.alive = false;
            Main.behaviour.worldBehaviour.collectedStars = -1;
            Main.behaviour.worldBehaviour.EndLevel();
        }
        else
        {
            StartCoroutine(StartInvul());
        }
    }

    /// <summary>
    /// Fades the hit overlay from alpha 0.5 to 0 over hitTime in 10 steps of 0.09 s, each lowering
    /// alpha by 0.05, then hides the overlay.
    /// </summary>
    IEnumerator StartHit()
    {
        float alpha = 0.5f;
        int steps = 10;
        float stepTime = hitTime / steps;
        var color = hitEffect.color;
        hitEffect.color = new Color(color.r, color.g, color.b, alpha);
        hitEffect.gameObject.SetActive(true);
        for(int i = 0; i < steps; i++)
        {
            yield return new WaitForSeconds(stepTime);
            hitEffect.color = new Color(color.r, color.g, color.b, hitEffect.color.a - (alpha / steps));
        }
        hitEffect.color = new Color(color.r, color.g, color.b, 0);
        hitEffect.gameObject.SetActive(false);
    }

    IEnumerator StartInvul()
    {
        godMode = true;
        yield return new WaitForSeconds(invulTime);
        godMode = false;
    }

    public void Destroy()
    {
        Main.behaviour.soundManager.p_die.Play();
        alive = false;
        rigidbody2D.isKinematic = true;
        instance.SetActive(false);
        particleSystem.startSize = 0.5f;
        particleSystem.startSpeed = 15f;
        particleSystem.Emit(60);
        StartCoroutine(DestroyAction());
    }

    /// <summary>
    /// Waits one second for the death burst, then clears the level and shows the result screen with
    /// -1 and 3.
    /// </summary>
    IEnumerator DestroyAction()
    {
        yield return new WaitForSeconds(1f);
        Main.behaviour.worldBehaviour.DestroyOnEndLevel();
        Main.behaviour.levelClearBehaviour.Show(-1, 3);
    }
}
