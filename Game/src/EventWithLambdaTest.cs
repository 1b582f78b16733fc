/*
 * Each frame fires an event Calls times with argument 5, and its two non-capturing handlers each
 * return 6.
 */
using UnityEngine;

public class EventWithLambdaTest : MonoBehaviour {
    public int Calls = 2;

    object test;

    public event System.Func<int, int> Test1;

    void Start()
    {
        Test1 += (x) => x + 1;
        Test1 += (x) => x + 1;
    }

    void Update() {
        for(var i = 0; i < Calls; ++i) {
            Test1(5);
        }
    }
}
