/*
 * Shared game state kept in static fields, readable from any script without an instance.
 */
using UnityEngine;

public class StaticVariables
{
    public static string skipTokenPrice = "";
    public static bool crashed = false;
    public static int currentLevel;
    public static bool parked;
    public static int steerPosition;
    public static bool noAds;
    public static bool buySkipToken;

}
