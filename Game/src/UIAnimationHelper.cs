/*
 * Switches the shared camera between zoom modes in step over a Mirror network. Each public method,
 * when run on the server, first sends a ClientRpc so clients make the same change, then applies
 * the change locally. Non-server callers change only their own camera. Start records the scoring
 * ball's CameraTarget on each goal report and hooks every spawned ball so that setting its
 * direction returns the camera to target mode.
 */
using Mirror;
using UnityEngine;

public class UIAnimationHelper : NetworkBehaviour
{
    private CameraTarget goalPuck;

    void Start()
    {
        // goalPuck stays null until the first goal is reported, so focusing the goal puck before
        // then assigns a null target.
        ScoreManager.Inst.OnGoalReported += (i, ball) => goalPuck = ball.GetComponent<CameraTarget>();
        Manager<BallManager>.Inst.RegisterOnBallInstantiated(ball => ball.OnBallSetDirection += (b, dir, isRacket) => CameraTargetsMode());
    }

    // not the best thing evard but probably plenty valid for our intents and purposes

    [ClientRpc]
    public void RpcCameraMaxMode()
    {
        DoCameraMaxMode();
    }

    public void CameraMaxMode()
    {
        if(isServer)
            RpcCameraMaxMode();
        DoCameraMaxMode();
    }

    private void DoCameraMaxMode()
    {
        Manager<BELTETRACamera>.Inst.Mode = ZoomMode.MaxLimit;
    }

    [ClientRpc]
    public void RpcCameraTargetsMode()
    {
        DoCameraTargetsMode();
    }
    
    public void CameraTargetsMode()
    {
        if(isServer)
            RpcCameraTargetsMode();
        DoCameraTargetsMode();
    }

    private void DoCameraTargetsMode()
    {
        Manager<BELTETRACamera>.Inst.Mode = ZoomMode.CameraTarget;
    }

    [ClientRpc]
    public void RpcCameraFocusNewPuck()
    {
        DoCameraFocusNewPuck();
    }
    
    public void CameraFocusNewPuck()
    {
        if(isServer)
            RpcCameraFocusNewPuck();
        DoCameraFocusNewPuck();
    }

    private void DoCameraFocusNewPuck()
    {
        // Focuses the first active ball in the scene. If no ball is active, Find returns null and
        // the GetComponent call throws.
        Manager<BELTETRACamera>.Inst.TargetToFocus = Ball.AllInCurrentScene.Find(b => b.gameObject.activeSelf).GetComponent<CameraTarget>();
        Manager<BELTETRACamera>.Inst.Mode = ZoomMode.FocusTarget;
    }

    [ClientRpc]
    public void RpcCameraFocusGoalPuck()
    {
        DoCameraFocusGoalPuck();
    }
    
    public void CameraFocusGoalPuck()
    {
        if(isServer)
            RpcCameraFocusGoalPuck();
        DoCameraFocusGoalPuck();
    }

    private void DoCameraFocusGoalPuck()
    {
        Manager<BELTETRACamera>.Inst.TargetToFocus = goalPuck;
        Manager<BELTETRACamera>.Inst.Mode = ZoomMode.FocusTarget;
    }
}
