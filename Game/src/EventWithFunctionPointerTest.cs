/*
 * Each frame fires an event Calls times; its single handler is an empty instance method.
 */
using UnityEngine;

public class EventWithFunctionPointerTest : MonoBehaviour {
    public int Calls = 2;

    object test;

    public event System.Action Test1;

    void Start()
    {
        Test1 += Thing;
    }

    void Thing() {}

    void Update() {
        for(var i = 0; i < Calls; ++i) {
            Test1();
        }
    }
}
