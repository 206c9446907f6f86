/*
 * Keeps what the HUD shows: a prompt that EnableSprite sets and shows and DisableSprite hides, its
 * text kept, and stamina.
 */
using UnityEngine;

namespace Invector.CharacterController;

public class HUDController : MonoBehaviour
{
    public bool showInteractiveText;
    public string message;
    // From 0 (empty) to 1 (full).
    public float stamina;

    public void EnableSprite(string message)
    {
        this.message = message;
        showInteractiveText = true;
    }

    public void DisableSprite()
    {
        showInteractiveText = false;
    }
}
