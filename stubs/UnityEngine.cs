// Stand-in for the Unity engine: only the members the mod calls. The host sets Time.deltaTime each frame.
namespace UnityEngine
{
    public class MonoBehaviour
    {
    }

    public static class Time
    {
        /// <summary>
        /// Writable here; Unity's Time.deltaTime is read-only.
        /// </summary>
        public static float deltaTime;
    }

    public static class Mathf
    {
        public static int Min(int a, int b)
        {
            return System.Math.Min(a, b);
        }

        public static int Max(int a, int b)
        {
            return System.Math.Max(a, b);
        }
    }

    public static class Random
    {
        // max is exclusive; gives min when both are equal
        public static int Range(int minInclusive, int maxExclusive)
        {
            return System.Random.Shared.Next(minInclusive, maxExclusive);
        }
    }
}
