// Stand-in for the parts of the Unity engine that the plugin calls; the engine itself is not here.
using System;

namespace UnityEngine
{
    public class Object
    {
        // Unity treats a missing object as false.
        public static implicit operator bool(Object obj) => obj != null;
    }

    public class MonoBehaviour : Object
    {
    }

    public static class Random
    {
        // The upper bound is excluded.
        public static int Range(int minInclusive, int maxExclusive) => System.Random.Shared.Next(minInclusive, maxExclusive);
    }

    public static class Debug
    {
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }
}

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        public static bool active;
    }
}
