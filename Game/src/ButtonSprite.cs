/*
 * Every frame, this copies the sprite that ControllerManager returns for the chosen controller
 * index and button onto this object's SpriteRenderer.
 */
using System;
using UnityEngine;

public class ButtonSprite : MonoBehaviour
{
    [Range(0, 5)]
    public int ControllerIndex;
    public ControllerButton Button;
    SpriteRenderer sprite;
    void Start()
    {
        sprite = GetComponent<SpriteRenderer>();
    }

    void Update()
    {
        // This lookup runs every frame, so the shown sprite follows any change in what the manager
        // returns.
        sprite.sprite = Manager<ControllerManager>.Inst[ControllerIndex, Button];
    }
}
