/*
 * Static slots for the user, the current character and the main behaviour, shared by every script.
 */
using UnityEngine;

public class Main
{
    public static User user;
    public static Character currentChar;
    public static MainBehaviour behaviour;
}
