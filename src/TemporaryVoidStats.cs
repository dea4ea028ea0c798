/*
 * Rewrites three movement methods so each read of the jump or movement speed stat goes through a
 * helper that adds the temporary void boosts. The boosts follow the controller's timers, so they
 * end on their own when those run out.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace TelvaTro;

[HarmonyPatch]
internal static class TemporaryVoidStats
{
    private static IEnumerable<MethodBase> TargetMethods()
    {
        yield return AccessTools.Method(typeof(PlayerJump), "Update");
        yield return AccessTools.Method(typeof(PlayerJump), "Jump");
        yield return AccessTools.Method(typeof(PlayerMovement), "Move");
    }

    private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        FieldInfo jump = AccessTools.Field(typeof(CharacterStatModifiers), nameof(CharacterStatModifiers.jump));
        FieldInfo speed = AccessTools.Field(typeof(CharacterStatModifiers), nameof(CharacterStatModifiers.movementSpeed));
        foreach (CodeInstruction instruction in instructions)
        {
            // The CharacterStatModifiers reference that ldfld would consume is already on the
            // stack. It becomes the static helper's argument, and the float result takes the
            // field's place.
            if (instruction.opcode == OpCodes.Ldfld &&
                (Equals(instruction.operand, jump) || Equals(instruction.operand, speed)))
            {
                bool isJump = Equals(instruction.operand, jump);
                instruction.opcode = OpCodes.Call;
                instruction.operand = AccessTools.Method(
                    typeof(TemporaryVoidStats),
                    isJump ? nameof(JumpStrength) : nameof(MovementSpeed));
            }

            yield return instruction;
        }
    }

    private static float JumpStrength(CharacterStatModifiers stats)
    {
        VoidAbilityController controller = stats.GetComponent<VoidAbilityController>();
        // While the jump boost lasts, the stat is multiplied by √1.2 ≈ 1.095. These helpers are
        // not patched themselves, so stats.jump reads the stored field.
        return stats.jump * (controller != null && controller.State.JumpBoostRemaining > 0f
            ? Mathf.Sqrt(1.20f)
            : 1f);
    }

    private static float MovementSpeed(CharacterStatModifiers stats)
    {
        VoidAbilityController controller = stats.GetComponent<VoidAbilityController>();
        // 1.3 while the dash speed timer runs; otherwise the value is unchanged.
        return stats.movementSpeed * (controller != null && controller.State.DashSpeedRemaining > 0f
            ? 1.30f
            : 1f);
    }
}
