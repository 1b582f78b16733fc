/*
 * Each frame creates and invokes Loops non-capturing delegates that double the loop index.
 */
using System;
using UnityEngine;

public class LoopWithLambdaTest : MonoBehaviour {
    public int Loops = 2;

    void Update() {
        for(int i = 0; i < Loops; ++i) {
            new Func<int, int>(x => x * 2).Invoke(i);
        }
    }
}
