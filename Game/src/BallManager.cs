/*
 * Hands out pooled balls at shuffled spawn points and tracks which balls are live. Only the server
 * creates the pool, once the network connection is up. GetNewBall draws a spawn index from a
 * shuffled queue and probes forward to a free slot. The slot stays reserved until that ball first
 * gets a direction, collides or triggers. Update releases any ball that has been deactivated back
 * to the pool and drops it from the live list.
 */
using Mirror;
using System;
using System.Collections.Generic;
using UnityEngine;

public class BallManager : Manager<BallManager>
{
    /// <summary>
    /// Raised each time a ball is handed out, including a reused pooled instance.
    /// </summary>
    public event Action<Ball> OnNewBall = ball => { };

    /// <summary>
    /// Raised only the first time a given pooled instance is handed out.
    /// </summary>
    public event Action<Ball> OnBallInstantiated = ball => { };
    public GameObject BallPrefab;

    public List<Ball> Balls = new (9);
    /// <summary>
    /// Keeps the one-time setup in InitBall to once per instance, so a reused ball does not stack
    /// event handlers.
    /// </summary>
    private readonly HashSet<Ball> alreadyUsedBalls = new();

    private readonly HashSet<Ball> spawnedBalls = new();

    private readonly List<Vector3> spawnPositions = new();

    private Queue<int> spawnQueue = new (9);

    private ObjectPool ballPool;

    public bool BallsInitialized;
    private int[] spawnIndices;

    /// <summary>
    /// Parallel to spawnPositions: slot i holds the ball last placed at spawn i, or null once that
    /// ball has moved on.
    /// </summary>
    private Ball[] takenSpawnPositions;

    /// <summary>
    /// Replays the balls currently in Balls before subscribing, so a late subscriber also sees
    /// balls that already exist.
    /// </summary>
    public void RegisterOnBallInstantiated(Action<Ball> callback)
    {
        foreach (var ball in Balls) callback.Invoke(ball);
        OnBallInstantiated += callback;
    }

    private void Awake()
    {
        // Spawn points are the world positions of the direct children, captured once.
        foreach (Transform spawnPosition in transform) spawnPositions.Add(spawnPosition.position);
        takenSpawnPositions = new Ball[spawnPositions.Count];
        spawnIndices = new int[spawnPositions.Count];
        for (var i = 0; i < spawnIndices.Length; i++) spawnIndices[i] = i;
    }

    private void Update()
    {
        if (!BallsInitialized && BELTETRANetworkManager.Inst.Connected && NetworkInfo.LocalInfo.isServer)
        {
            ballPool = BallPrefab.GetObjectPool(9, false);
            BELTETRANetworkManager.Inst.ManagePoolSpawns(ballPool, 1);
            BallsInitialized = true;
        }

        // Stepping i back after RemoveAt keeps the shifted next element from being skipped.
        for (var i = 0; i < Balls.Count; i++)
            if (!Balls[i].gameObject.activeSelf)
            {
                Balls[i].gameObject.Release();
                Balls.RemoveAt(i);
                i--;
            }
    }

    private void untakeSpawnPosition(Ball ball)
    {
        // A ball from GetNewBallFromPool holds no slot, so nothing is cleared for it.
        var spawnIndex = takenSpawnPositions.IndexOf(ball);
        if (spawnIndex >= 0) takenSpawnPositions[spawnIndex] = null;
    }

    private void InitBall(Ball newBall)
    {
        Balls.Add(newBall);
        if (!alreadyUsedBalls.Contains(newBall))
        {
            alreadyUsedBalls.Add(newBall);
            OnBallInstantiated.Invoke(newBall);
            newBall.OnBallSetDirection += (ball, a, b) => untakeSpawnPosition(ball);
            newBall.OnBallCollide += (ball, d) => untakeSpawnPosition(ball);
            newBall.OnBallTrigger += (ball, d) => untakeSpawnPosition(ball);
        }

        OnNewBall.Invoke(newBall);
    }

    public Ball GetNewBallFromPool()
    {
        var newBall = ballPool.Obtain<Ball>();
        InitBall(newBall);
        return newBall;
    }

    public Ball GetNewBall()
    {
        // Each refill queues every spawn index once, so no index repeats within one pass.
        if (spawnQueue.Count == 0) spawnIndices.Shuffle().ForEach(spawnQueue.Enqueue);
        var index = spawnQueue.Dequeue();
        // Linear probe to the next free slot. With 4 spawns, dequeued index 2 and slots 2 and 3
        // taken, the index goes 2→3→0. If every slot is taken, the index wraps back to 2, and that
        // slot is reused and reassigned.
        for (var i = 0; i < spawnPositions.Count; i++)
        {
            if (takenSpawnPositions[index] == null) break;
            index = (index + 1) % spawnPositions.Count;
        }

        var newBall = ballPool.Obtain<Ball>(spawnPositions[index]);
        takenSpawnPositions[index] = newBall;
        newBall.ResetAtPosition(newBall.transform.position, true);
        InitBall(newBall);
        return newBall;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1f, 0.62f, 0f);
        foreach (Transform spawn in transform) Gizmos.DrawWireSphere(spawn.position, 0.5f);
    }
}
