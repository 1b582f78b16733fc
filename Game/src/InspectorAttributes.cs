/*
 * Field-only attributes that carry settings for custom inspector drawing: a method name for
 * InspectorButton, a min/max pair for LogRange, and start, midpoint and end values for SplitRange.
 * They only store their constructor arguments.
 */
using UnityEngine;
using System;

[AttributeUsage(AttributeTargets.Field)]
public class InspectorButtonAttribute : PropertyAttribute
{
    public readonly string MethodName;

    public InspectorButtonAttribute(string methodName) => MethodName = methodName;
}

[AttributeUsage(AttributeTargets.Field)]
public class LogRangeAttribute : PropertyAttribute
{
    public float Min { get; private set; }
    public float Max { get; private set; }

    public LogRangeAttribute(float min, float max)
    {
        Min = min;
        Max = max;
    }
}

[AttributeUsage(AttributeTargets.Field)]
public class SplitRangeAttribute : PropertyAttribute
{
    public float Start { get; private set; }
    public float Midpoint { get; private set; }
    public float End { get; private set; }

    public SplitRangeAttribute(float start, float midpoint, float end)
    {
        Start = start;
        Midpoint = midpoint;
        End = end;
    }
}
