using System;
using InControl;
using UnityEngine;
using Mirror;

public class UsePlayerSlotColor : MonoBehaviour
{
    /// <summary>
    /// Index into PlayerManager.SlotColors.
    /// </summary>
    [Range(0, 4)]
    public int Slot;

    SpriteRenderer sprite;
    PlayerManager playerManager;

    // Use this for initialization
    void Start()
    {
        playerManager = Manager<PlayerManager>.Inst;
        sprite = GetComponent<SpriteRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        // Read every frame, so a change to the slot's colour shows immediately.
        sprite.color = playerManager.SlotColors[Slot];
    }
}
