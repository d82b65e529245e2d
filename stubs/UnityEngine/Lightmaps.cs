// Stand-in for Unity's LightmapSettings, LightmapData and LightmapsMode: the scene's lightmap list as plain values.
using System;

namespace UnityEngine
{
    public enum LightmapsMode
    {
        NonDirectional = 0,
        CombinedDirectional = 1
    }

    public sealed class LightmapData
    {
        public Texture2D lightmapColor { get; set; }
        public Texture2D lightmapDir { get; set; }
        public Texture2D shadowMask { get; set; }
    }

    public static class LightmapSettings
    {
        static LightmapData[] s_Lightmaps = new LightmapData[0];

        static LightmapSettings()
        {
            PlayerLoop.OnReset += () => { s_Lightmaps = new LightmapData[0]; lightmapsMode = LightmapsMode.NonDirectional; };
        }

        /// <summary>A copy of the lightmap list, as Unity gives; assign a new array to change it.</summary>
        public static LightmapData[] lightmaps
        {
            get { return (LightmapData[])s_Lightmaps.Clone(); }
            set { s_Lightmaps = value != null ? (LightmapData[])value.Clone() : new LightmapData[0]; }
        }

        public static LightmapsMode lightmapsMode { get; set; } = LightmapsMode.NonDirectional;
    }
}
