/*
 * Each frame sums the local x positions of this object's MonoBehaviour components Loops times. It
 * walks the cached list with foreach or with an indexed for loop, as UseForeach selects.
 */
using System.Collections.Generic;
using UnityEngine;

public class ForeachTest : MonoBehaviour {
    public int Loops = 2;

    public bool UseForeach;
    List<MonoBehaviour> list;

    void Start() {
        // The list is filled once here, so components added later are not part of the sum.
        list = new List<MonoBehaviour>(GetComponents<MonoBehaviour>());
    }

    void Update() {
        for(var i = 0; i < Loops; ++i) {
            if(UseForeach) {
                var x = 0f;
                foreach (var component in list) {
                    x += component.transform.localPosition.x;
                }
            } else {
                var x = 0f;
                for(var j = 0; j < list.Count; j++) {
                    x += list[j].transform.localPosition.x;
                }
            }
        }
    }
}
