/*
 * Empty integration classes for ad impression reporting: each ListenForImpressions accepts a
 * callback, stores nothing and never invokes it, so registering a listener has no effect.
 */
using System;
using UnityEngine;

public class GAAdMobIntegration
{
}

public class GAAequusIntegration
{
    public static void ListenForImpressions(Action<string, string> callback)
    {
    }
}

public class GAFyberIntegration
{
    public static void ListenForImpressions(Action<string> callback)
    {
    }
}

/// <summary>
/// Only this class derives from MonoBehaviour; its static method still needs no instance.
/// </summary>
public class GAHyperBidIntegration : MonoBehaviour
{
    public static void ListenForImpressions(Action<string> callback)
    {
    }
}

public class GAIronSourceIntegration
{
    public static void ListenForImpressions(Action<string> callback)
    {
    }
}

public class GAMaxIntegration
{
    public static void ListenForImpressions(Action<string> callback)
    {
    }
}

public class GAMopubIntegration
{
    public static void ListenForImpressions(Action<string> callback)
    {
    }
}

public class GATopOnIntegration
{
    public static void ListenForImpressions(Action<string> callback)
    {
    }
}
