/*
 * Holds the inspector-assigned audio sources that other behaviours play by field; level holds the
 * music chosen by index.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour {
    public AudioSource menu;
    public AudioSource button;
    public AudioSource[] level;
    public AudioSource win;
    public AudioSource die;
    public AudioSource p_attack;
    public AudioSource p_die;
    public AudioSource p_start;
    public AudioSource p_star;
    public AudioSource p_teleport;
    public AudioSource e_attack;
    public AudioSource e_die;
    public AudioSource e_hit;
}
