/*
 * Asset type that carries a single float game version number.
 */
using UnityEngine;

public class SettingsScriptableObject : ScriptableObject
{
    public float internalGameVersion;
}
