// Stand-in for Unity's Random: a seeded System.Random, so every run repeats; PlayerLoop.Reset re-seeds it.
using System;

namespace UnityEngine
{
    public static class Random
    {
        const int DefaultSeed = 12345;
        static int s_Seed = DefaultSeed;
        static System.Random s_Rng = new System.Random(DefaultSeed);

        static Random()
        {
            PlayerLoop.OnReset += () => InitState(DefaultSeed);
        }

        public static void InitState(int seed)
        {
            s_Seed = seed;
            // Numbers come from System.Random, not from Unity's xorshift generator, so a given
            // seed yields a different sequence than in Unity; only repeatability within this
            // program holds.
            s_Rng = new System.Random(seed);
        }

        [Obsolete("Use InitState")]
        public static int seed
        {
            get { return s_Seed; }
            set { InitState(value); }
        }

        /// <summary>A float in [0, 1] inclusive.</summary>
        public static float value => (float)(s_Rng.Next(0, 16777217) / 16777216.0);

        /// <summary>A float in [min, max] inclusive.</summary>
        public static float Range(float min, float max) => min + (max - min) * value;

        /// <summary>An int in [min, max) (max exclusive); min when they are equal.</summary>
        public static int Range(int min, int max)
        {
            if (max > min) return min + s_Rng.Next(max - min);
            if (max == min) return min;
            return max + 1 + s_Rng.Next(min - max);
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                double a = s_Rng.NextDouble() * Math.PI * 2.0;
                double r = Math.Sqrt(s_Rng.NextDouble());
                return new Vector2((float)(Math.Cos(a) * r), (float)(Math.Sin(a) * r));
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                double z = s_Rng.NextDouble() * 2.0 - 1.0;
                double a = s_Rng.NextDouble() * Math.PI * 2.0;
                double r = Math.Sqrt(1.0 - z * z);
                return new Vector3((float)(Math.Cos(a) * r), (float)(Math.Sin(a) * r), (float)z);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(s_Rng.NextDouble(), 1.0 / 3.0);
    }
}
