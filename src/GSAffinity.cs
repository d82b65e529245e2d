using System;

/// <summary>
/// The affinities a hero may have: one row each, its id the affinity's name ("Gaea"), the names
/// that GSCharacter.affinity and the affinity overrides of a battle use.
///
///   {"id":"Gaea"}
/// </summary>
[Serializable]
public class GSAffinity : GSStaticData<GSAffinity>
{
}
