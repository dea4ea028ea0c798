/*
 * Rewrites the out-of-bounds handler's LateUpdate so its damage, force and RPC event calls go
 * through the static wrappers below instead of the original instance methods. The transpiler swaps
 * the operand of each matching call. Each wrapper takes the receiver as its first parameter, so
 * the values already on the stack still line up. The event wrapper also needs the handler, so an
 * extra load of the handler is pushed just before that call. The wrappers apply void immunity, the
 * damage multiplier and rebound boosts, then call the original method.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace TelvaTro {
	[HarmonyPatch(typeof(OutOfBoundsHandler), "LateUpdate")]
	static class VoidDamagePatch {
		static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions) {
			var damageCall = AccessTools.Method(typeof(Damagable), nameof(Damagable.CallTakeDamage),
					new[] { typeof(Vector2), typeof(Vector2), typeof(GameObject), typeof(Player), typeof(bool) });
			var forceCall = AccessTools.Method(typeof(HealthHandler), nameof(HealthHandler.CallTakeForce),
					new[] { typeof(Vector2), typeof(ForceMode2D), typeof(bool), typeof(bool), typeof(float) });
			var eventCall = AccessTools.Method(typeof(ChildRPC), nameof(ChildRPC.CallFunction), new[] { typeof(string) });
			int damageMatches = 0, forceMatches = 0, eventMatches = 0;
			foreach (var instruction in instructions) {
				if (instruction.Calls(damageCall)) {
					// A plain call to a static method consumes the same stack (receiver, then
					// arguments) that the instance call did.
					instruction.opcode = OpCodes.Call;
					instruction.operand = AccessTools.Method(typeof(VoidDamagePatch), nameof(ApplyVoidDamage));
					damageMatches++;
				} else if (instruction.Calls(forceCall)) {
					instruction.opcode = OpCodes.Call;
					instruction.operand = AccessTools.Method(typeof(VoidDamagePatch), nameof(ApplyVoidForce));
					forceMatches++;
				} else if (instruction.Calls(eventCall)) {
					// Loads the handler as NotifyVoidEvent's third argument; the call's labels
					// move onto this load so any branch to the call also executes it.
					var receiver = new CodeInstruction(OpCodes.Ldarg_0);
					receiver.labels.AddRange(instruction.labels);
					instruction.labels.Clear();
					yield return receiver;
					instruction.opcode = OpCodes.Call;
					instruction.operand = AccessTools.Method(typeof(VoidDamagePatch), nameof(NotifyVoidEvent));
					eventMatches++;
				}
				yield return instruction;
			}
			// Runs after the last instruction is yielded and expects exactly one damage call, two
			// force calls and two event calls; any other count aborts the patch.
			if (damageMatches != 1 || forceMatches != 2 || eventMatches != 2)
				throw new System.InvalidOperationException(
						"Zip's Cards: void handler layout changed; damage/force/events = "
						+ damageMatches + "/" + forceMatches + "/" + eventMatches);
		}

		/// <summary>
		/// The original RPC still fires first; only the "ShieldOutOfBounds" key also reports a
		/// block, passing the handler's up direction to the ability controller.
		/// </summary>
		static void NotifyVoidEvent(ChildRPC rpc, string key, OutOfBoundsHandler handler) {
			rpc.CallFunction(key);
			var status = VoidWorldStatus.Get(rpc.GetComponent<CharacterData>());
			if (status != null)
				status.BroadcastTouch();
			if (key != "ShieldOutOfBounds")
				return;
			if (status != null)
				status.SuccessfulKingBlock();
			var controller = VoidAbilityController.Get(rpc.GetComponent<CharacterData>());
			if (controller != null)
				controller.SuccessfulVoidBlock(handler.transform.up);
		}

		/// <summary>
		/// The controller boost runs before the king boost, so the king boost works on the already
		/// enhanced force.
		/// </summary>
		static void ApplyVoidForce(HealthHandler health, Vector2 force, ForceMode2D mode,
				bool ignoreMass, bool ignoreBlock, float flying) {
			var controller = health.GetComponent<VoidAbilityController>();
			if (controller != null)
				force = controller.EnhanceVoidRebound(force);
			var worldStatus = health.GetComponent<VoidWorldStatus>();
			if (worldStatus != null)
				force = worldStatus.EnhanceKingRebound(force);
			health.CallTakeForce(force, mode, ignoreMass, ignoreBlock, flying);
		}

		/// <summary>
		/// A void-immune controller skips damage entirely; otherwise the damage is scaled by a
		/// multiplier from the player's card stacks, and a multiplier of zero or less skips the
		/// call.
		/// </summary>
		static void ApplyVoidDamage(Damagable health, Vector2 damage, Vector2 position,
				GameObject weapon, Player attacker, bool lethal) {
			var controller = health.GetComponent<VoidAbilityController>();
			if (controller != null && controller.State.VoidImmune)
				return;
			var player = health.GetComponent<Player>();
			float multiplier = VoidCombatRules.EnvironmentMultiplier(
					CardStacks.Count<VoidResistance>(player),
					CardStacks.Count<WeakenedVoidBullets>(player),
					CardStacks.Count<VoidKing>(player) > 0);
			if (multiplier > 0f)
				health.CallTakeDamage(damage * multiplier, position, weapon, attacker, lethal);
		}
	}
}
