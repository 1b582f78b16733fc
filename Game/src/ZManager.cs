/*
 * Orders objects in depth by their height on screen. Each ZManaged registers itself with ZManager
 * and refreshes its sort height in Update. ZManager's LateUpdate then sorts them and spreads Z
 * values between its limits, so higher objects get larger Z.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZManaged : MonoBehaviour
{
    /// <summary>
    /// Added to world Y to get the sort height; a value of 1000 or more sends the object outside
    /// the spread range.
    /// </summary>
    public float YOffset = 0;

    public float CalculatedY = 0;

    private void Start()
    {
        Manager<ZManager>.Inst.ManagedObjects.Add(this);
    }

    private void OnDestroy()
    {
        if (Manager<ZManager>.Inst)
        {
            Manager<ZManager>.Inst.ManagedObjects.Remove(this);
        }
    }

    private void Update()
    {
        CalculatedY = gameObject.transform.position.y + YOffset;
    }

    /// <summary>
    /// Draws a horizontal line of the given width, centred on the object, at its sort height.
    /// </summary>
    private void DrawGizmoWithColor(Color color, float width) 
    {
        Gizmos.color = color;
        Vector3 start = gameObject.transform.position;

        Gizmos.DrawLine(new Vector3(start.x - width / 2f, start.y + YOffset, start.z), new Vector3(start.x + width / 2f, start.y + YOffset, start.z));
    }
}


public class ZManager : Manager<ZManager>
{
    public float ZMax;
    public float ZMin;
    public List<ZManaged> ManagedObjects;

    private void LateUpdate()
    {
        if (ManagedObjects.Count > 0)
        {
            // Ascending by sort height; e.g. ZMin 0, ZMax 1 and three objects give min 0.02, max
            // 0.98, step 0.32, so Z values are 0.02, 0.34 and 0.66.
            ManagedObjects.Sort((obj1, obj2) => Math.Sign(obj1.CalculatedY - obj2.CalculatedY));

            //assign z values in order
            float min = ZMin + 0.02f;
            float max = ZMax - 0.02f;
            float diff = max - min;
            float step = diff / ManagedObjects.Count;

            for (int i = 0; i < ManagedObjects.Count; ++i)
            {
                ZManaged obj = ManagedObjects[i];
                //for now we can just assume the ones with the largest YOffsets are the ones that should be at the back
                if (obj.YOffset >= 1000)
                {
                    // Placed just beyond ZMax, outside the spread range.
                    obj.gameObject.transform.position = obj.gameObject.transform.position.withZ(ZMax + 0.02f);
                }
                else
                {
                    obj.gameObject.transform.position = obj.gameObject.transform.position.withZ(min + i * step);
                }
            }
        }
    }
}
