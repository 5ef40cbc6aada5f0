using System;
using HarmonyLib;

namespace UCHMatchStats.Patches
{
    /* Every cause of death */
    [HarmonyPatch(typeof(Character), "setupDeath")]
    static class Character_setupDeath_Patch
    {
        /// <summary>
        /// Harmony binds these parameters by name, so cause and causedByPlayerNumber must keep the
        /// names of the patched method's parameters.
        /// </summary>
        static void Postfix(Character __instance, string cause, int causedByPlayerNumber)
        {
            Tracker.OnDeath(__instance, cause, causedByPlayerNumber);
        }
    }

    /* Every point block added to the score */
    [HarmonyPatch(typeof(ScoreKeeper), "addPointBlock")]
    static class ScoreKeeper_addPointBlock_Patch
    {
        /// <summary>
        /// Runs after addPointBlock, so the block has already been added to the score when it is
        /// counted.
        /// </summary>
        static void Postfix(PointBlock pointBlock)
        {
            Tracker.OnPoint(pointBlock);
        }
    }

    /* Blocks are counted on the actual placement */
    [HarmonyPatch(typeof(Placeable), "Place", new Type[] { typeof(int), typeof(bool), typeof(bool) })]
    static class Placeable_Place_Patch
    {
        // The Type array picks the Place(int, bool, bool) overload; only its playerNumber argument
        // is read.
        static void Postfix(Placeable __instance, int playerNumber)
        {
            Tracker.OnBlockPlaced(__instance, playerNumber);
        }
    }
}
