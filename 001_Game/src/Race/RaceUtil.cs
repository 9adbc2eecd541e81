/*
 * Converts a local x position into a mass index, 1.92 units per mass.
 */
using UnityEngine;

namespace Race
{
public static class RaceUtil
{
    public static int GetMassNum(float localX)
    {
        return (int)((localX + 0.96f) / 1.92f);
    }
}
}
