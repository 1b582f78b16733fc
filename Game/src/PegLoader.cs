/*
 * Plays a teleport animation and respawns a peg after a delay, and repeats this on clients when
 * triggered on the server.
 */
using Mirror;
using Spine.Unity;
using UnityEngine;

public class PegLoader : NetworkBehaviour
{
    public Breakable peg;
    [Range(0, 1)]
    public float MinSpawnDelay;
    [Range(0, 1)] 
    public float MaxSpawnDelay = 0.5f;
    /// <summary>
    /// Chosen randomly in Awake; being a SyncVar, the server's value is the one clients end up
    /// with.
    /// </summary>
    [SyncVar] public float SpawnDelay;

    bool autospawnedAlready;
    int autospawnFrameDelay = 5;
    
    public string AnimName = "Teleport";
    SkeletonAnimation anim;
    Material animMaterial;
    
    [Range(0, 2)]
    public float PegResetDelay = 2.5f;

    void Awake()
    {
        anim = GetComponentInChildren<SkeletonAnimation>();
        ResetAnimation();

        SpawnDelay = Random.Range(MinSpawnDelay, MaxSpawnDelay);
    }

    void Start()
    {
        // Tints the animation with the slot colour of a Goal found under the same parent, indexed
        // by its GoalId.
        var goal = transform.parent ? transform.parent.GetComponentInChildren<Goal>() : null;
        if (goal)
        {
            var renderer = anim.GetComponent<Renderer>();
            var props = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(props);
            props.SetColor("_Color", Manager<PlayerManager>.Inst.SlotColors[goal.GoalId]);
            renderer.SetPropertyBlock(props);
        }
    }

    void Update()
    {
        if (autospawnFrameDelay > 0)
            autospawnFrameDelay--;

        // Waits five frames and then until all players are ready, then reloads exactly once.
        if (!autospawnedAlready && autospawnFrameDelay == 0 && BELTETRANetworkManager.Inst.AllPlayersReady)
        {
            autospawnedAlready = true;
            PegReload();
        }
    }

    public void PegReload()
    {
        // The server broadcasts the reload and also runs it locally.
        if (isServer)
            RpcPegReload();
        DoPegReload();
    }

    [ClientRpc]
    public void RpcPegReload()
    {
        DoPegReload();
    }

    void DoPegReload()
    {
        if (peg) peg.Disable();
        ResetAnimation();

        // Runs on a timeline. For example, with SpawnDelay 0.3 and PegResetDelay 2.5, the
        // animation appears at 0.3 s and the peg resets at 2.8 s.
        Manager<EventManager>.Inst.Delay(PlayAnimation, SpawnDelay);
        Manager<EventManager>.Inst.Delay(ResetPeg, SpawnDelay + PegResetDelay);
    }

    public void ResetAnimation()
    {
        anim.Reset();
        anim.gameObject.SetActive(false);
    }

    public void PlayAnimation()
    {
        anim.gameObject.SetActive(true);
        anim.AnimationName = AnimName;
    }

    public void ResetPeg()
    {
        if (peg) peg.Reset();
    }
}
