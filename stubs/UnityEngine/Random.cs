// Stand-in for Unity's Random, written from Unity's documented behaviour.
namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random rng = new System.Random();

        public static int Range(int min, int max) => min < max ? rng.Next(min, max) : min;
        public static float Range(float min, float max) => min + (max - min) * rng.NextSingle();
    }
}
