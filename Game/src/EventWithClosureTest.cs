/*
 * Each frame fires an event Calls times; its two handlers share and increment one captured
 * counter.
 */
using UnityEngine;

public class EventWithClosureTest : MonoBehaviour {
    public int Calls = 2;

    object test;

    public event System.Func<int> Test1;

    void Start()
    {
        int x = 0;
        Test1 += () => ++x;
        Test1 += () => x++;
    }

    void Update() {
        for(var i = 0; i < Calls; ++i) {
            Test1();
        }
    }
}
