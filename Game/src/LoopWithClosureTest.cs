/*
 * Each frame creates and invokes Loops delegates, and all of them capture the same local counter
 * i.
 */
using System;
using UnityEngine;

public class LoopWithClosureTest : MonoBehaviour {
    public int Loops = 2;

    void Update() {
        int i = 0;
        while(i < Loops) {
            new Func<int, int>(x => x + i).Invoke(5);
            i++;
        }
    }
}
