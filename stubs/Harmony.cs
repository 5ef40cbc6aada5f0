/* Stands in for HarmonyX's Harmony.UnpatchSelf(), the one member of the Harmony that BepInEx ships
 * which Lib.Harmony lacks. */
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        /// <summary>Removes every patch made under this instance's id.</summary>
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
