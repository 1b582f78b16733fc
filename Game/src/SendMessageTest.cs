/*
 * Each frame calls SendMessage Calls times by method name, passing either a GameObject and a
 * string or an int and a float. Each argument reaches the private DoSomething(object), which
 * stores it in test.
 */
using UnityEngine;

public class SendMessageTest : MonoBehaviour {
    public int Calls = 2;

    public bool SendObjectParameter = true;

    object test;

    void Update()
    {
        for (var i = 0; i < Calls; ++i)
        {
            if (SendObjectParameter)
            {
                SendMessage("DoSomething", gameObject);
                SendMessage("DoSomething", "hgdsfasdfd");
            }
            else
            {
                SendMessage("DoSomething", 5);
                SendMessage("DoSomething", 5.23234f);
            }
        }
    }

    private void DoSomething(object what)
    {
        test = what;
    }
}
