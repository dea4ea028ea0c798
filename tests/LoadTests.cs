/*
 * Checks that loading the plugin puts the ten expected cards in the deck, in order, and that every
 * Harmony patch class in the plugin assembly really patched its targets. Each patch class's
 * targets come either from a HarmonyPatch attribute naming a declaring type or from the class's
 * own TargetMethods method. The test then reads Harmony's patch records for each target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Xunit;

namespace TelvaTro.Tests;

public class LoadTests
{
    [Fact]
    public void LoadingPatchesEveryGameMethodAndPutsTheTenCardsInTheDeck()
    {
        Assert.Equal(new[]
        {
            "Dimensional Horizontal Warping", "Dimensional Vertical Warping", "Void Resistance", "Void Jumper", "Void Dasher",
            "Void Leaper", "Void Hunter", "Weakened Void Bullets", "Void Magnet", "Void King"
        }, Host.Deck.Select(c => c.cardName));

        Type[] patchClasses = typeof(Plugin).Assembly.GetTypes().Where(t => t.IsDefined(typeof(HarmonyPatch))).ToArray();
        // The count pins the number of patch classes, so adding or removing one means changing
        // this number.
        Assert.Equal(18, patchClasses.Length);
        foreach (Type patchClass in patchClasses)
        {
            HarmonyPatch target = patchClass.GetCustomAttributes<HarmonyPatch>().FirstOrDefault(a => a.info.declaringType != null);
            IEnumerable<MethodBase> methods = target != null
                ? new[] { AccessTools.Method(target.info.declaringType, target.info.methodName) }
                : (IEnumerable<MethodBase>)AccessTools.Method(patchClass, "TargetMethods").Invoke(null, null);
            foreach (MethodBase method in methods)
            {
                Patches patches = Harmony.GetPatchInfo(method);
                Assert.True(patches != null, patchClass.Name + " patched nothing on " + method.Name);
                // A patch counts only if Harmony records it under Plugin.Id and its method is
                // declared by this same class, so another class patching the same method does not
                // satisfy the check.
                Assert.Contains(patches.Prefixes.Concat(patches.Postfixes).Concat(patches.Transpilers).Concat(patches.Finalizers),
                    p => p.owner == Plugin.Id && p.PatchMethod.DeclaringType == patchClass);
            }
        }
    }
}
