/*
 * Empty class with only a parameterless constructor; it holds no state or behaviour.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class RankPointBoost
{
    public RankPointBoost()
    { }
}
