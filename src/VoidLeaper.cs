/*
 * Defines two purple void cards and the Harmony patches and helpers that support them. The helpers
 * clamp the bounce cost, keep a single Void King in play, read the arena bounds, search for a
 * clear path to the arena edge, and draw per-player status visuals. A first-priority LateUpdate
 * prefix on the out-of-bounds handler runs only for the locally owned, simulated, living player.
 * It reads the handler's bounds through VoidBounds and lets the player's VoidWorldStatus try a
 * leap; when the leap succeeds, the original handler and its transpiled damage path are skipped.
 * Visuals share lazily built sprites, and each frame's flags drive them.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnboundLib.Cards;

namespace TelvaTro {
	public sealed class VoidLeaper : CustomCard {
		protected override string GetTitle()   => "Void Leaper";
		protected override string GetDescription() => "Leap from one side of the screen to the other";
		protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
		protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
		public override string GetModName() => "Zip's Void Cards";
		protected override GameObject GetCardArt() => CardArtTemplates.Get(CardArtScene.VoidLeaper);
		protected override CardInfoStat[] GetStats() => new[] {
			new CardInfoStat { positive = true, amount = "+10%", stat = "Damage" },
			new CardInfoStat { positive = false, amount = "-1", stat = "Bounce" },
			new CardInfoStat { positive = false, amount = "10s", stat = "Leap recharge cooldown" }
		};

		public override void SetupCard(CardInfo info, Gun gun, ApplyCardStats cardStats,
				CharacterStatModifiers stats, Block block) {
			// These gun fields hold the card's stat deltas; a reflects value of -1 is clamped by
			// ClampLeaperBounceCost.
			gun.damage = 1.1f;
			gun.reflects = -1;
		}
		public override void OnAddCard(Player player, Gun gun, GunAmmo ammo, CharacterData data,
				HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers stats) {
			// Get is called only for its effect on the character; the returned status is
			// discarded.
			VoidWorldStatus.Get(data);
		}
	}

	public sealed class VoidHunter : CustomCard {
		protected override string GetTitle()   => "Void Hunter";
		protected override string GetDescription() => "Foes that touch the void get marked for 8 seconds, turning your bullets against them into void bullets:";
		protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
		protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
		public override string GetModName() => "Zip's Void Cards";
		protected override GameObject GetCardArt() => CardArtTemplates.Get(CardArtScene.VoidHunter);
		protected override CardInfoStat[] GetStats() => new[] {
			new CardInfoStat { positive = true, amount = "2s", stat = "damage taken over" },
			new CardInfoStat { positive = true, amount = "2x", stat = "damage" },
			new CardInfoStat { positive = true, amount = "+50%", stat = "slowed" }
		};
		public override void OnAddCard(Player player, Gun gun, GunAmmo ammo, CharacterData data,
				HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers stats) {
			VoidWorldStatus.Get(data);
		}
	}

	[HarmonyPatch(typeof(ApplyCardStats), "CopyGunStats")]
	static class ClampLeaperBounceCost {
		/// <summary>
		/// After stats are copied from a gun carrying VoidLeaper, the target's bounce count is
		/// floored at zero, so a gun with no bounces can't end at -1.
		/// </summary>
		static void Postfix(Gun copyFromGun, Gun copyToGun) {
			if (copyFromGun != null && copyFromGun.GetComponent<VoidLeaper>() != null && copyToGun != null)
				copyToGun.reflects = Mathf.Max(0, copyToGun.reflects);
		}
	}

	static class KingOwnership {
		/// <summary>
		/// False while there is no PlayerManager; true once any player holds at least one VoidKing
		/// stack.
		/// </summary>
		internal static bool Taken {
			get {
				if (PlayerManager.instance == null) return false;
				return PlayerManager.instance.players.Any(p => CardStacks.Count<VoidKing>(p) > 0);
			}
		}
	}

	[HarmonyPatch(typeof(CardChoice), "GetRanomCard")]
	static class ExcludeTakenKing {
		/// <summary>
		/// Saves the full card array in __state and swaps in a copy without null entries or
		/// VoidKing cards; a null __state means nothing was swapped.
		/// </summary>
		static void Prefix(CardChoice __instance, out CardInfo[] __state) {
			__state = null;
			if (!KingOwnership.Taken) return;
			__state = __instance.cards;
			__instance.cards = __state.Where(c => c != null && c.GetComponent<VoidKing>() == null).ToArray();
		}
		/// <summary>
		/// Harmony runs finalizers even when the original throws, so the full card array is always
		/// restored.
		/// </summary>
		static void Finalizer(CardChoice __instance, CardInfo[] __state) {
			if (__state != null) __instance.cards = __state;
		}
	}

	[HarmonyPatch(typeof(ApplyCardStats), "ApplyStats")]
	static class PreventSecondKingGrant {
		/// <summary>
		/// Returning false skips applying a VoidKing card once any player already holds one; the
		/// check runs before stats apply, so the first grant passes.
		/// </summary>
		static bool Prefix(ApplyCardStats __instance) {
			return __instance.GetComponent<VoidKing>() == null || !KingOwnership.Taken;
		}
	}

	[HarmonyPatch(typeof(CardBarHandler), "AddCard")]
	static class HideRejectedKingGrant {
		/// <summary>
		/// __0 is the target player's ID; a king card gets a card bar entry only if that player
		/// really holds a king stack, matching a grant rejected above.
		/// </summary>
		static bool Prefix(int __0, CardInfo card) {
			if (card == null || card.GetComponent<VoidKing>() == null || PlayerManager.instance == null)
				return true;
			var target = PlayerManager.instance.players.Find(p => p != null && p.playerID == __0);
			return CardStacks.Count<VoidKing>(target) > 0;
		}
	}

	static class VoidBounds {
		/// <summary>
		/// Reflection handles are resolved once and reused on every frame.
		/// </summary>
		static readonly System.Reflection.MethodInfo GetPoint = AccessTools.Method(typeof(OutOfBoundsHandler),
				"GetPoint");
		static readonly AccessTools.FieldRef<OutOfBoundsHandler, CharacterData> Owner =
				AccessTools.FieldRefAccess<OutOfBoundsHandler, CharacterData>("data");

		internal static void Read(OutOfBoundsHandler handler, out Vector3 lower, out Vector3 upper) {
			// GetPoint is called with a zero and a one vector, and the results are used as the
			// lower and upper corners of the play area.
			lower = (Vector3)GetPoint.Invoke(handler, new object[] { Vector3.zero });
			upper = (Vector3)GetPoint.Invoke(handler, new object[] { Vector3.one });
		}

		/// <summary>
		/// Prefers the handler owned by data, then the last scene handler seen, then a fixed box,
		/// so it always returns true.
		/// </summary>
		internal static bool ReadFor(CharacterData data, out Vector3 lower, out Vector3 upper) {
			OutOfBoundsHandler fallback = null;
			foreach (var handler in Resources.FindObjectsOfTypeAll<OutOfBoundsHandler>()) {
				// FindObjectsOfTypeAll also returns objects outside loaded scenes; those are
				// skipped.
				if (handler == null || !handler.gameObject.scene.IsValid()) continue;
				if (Owner(handler) == data) {
					Read(handler, out lower, out upper);
					return true;
				}
				fallback = handler;
			}
			if (fallback != null) {
				Read(fallback, out lower, out upper);
				return true;
			}
			lower = new Vector3(-35.56f, -20f, 0f);
			upper = new Vector3(35.56f, 20f, 0f);
			return true;
		}
	}



	static class VoidMagnetPath {
		/// <summary>
		/// Casts from the collider's centre when there is one, else from the transform, using the
		/// player's collision mask or a fixed fallback mask.
		/// </summary>
		internal static bool Find(CharacterData target, out Vector2 direction) {
			VoidBounds.ReadFor(target, out var lower, out var upper);
			var origin = target.mainCol != null ? (Vector2)target.mainCol.bounds.center
					: (Vector2)target.transform.position;
			var collider = target.GetComponent<PlayerCollision>();
			int mask = collider != null ? (int)collider.mask : -5;
			return TryFind(origin, lower, upper, mask, target.transform, out direction);
		}

		/// <summary>
		/// Returns the unit direction to the nearest edge point reachable by an unblocked circle
		/// cast. The first four candidates project the origin straight onto each edge. Sampling
		/// then walks every edge about every 0.5 units; for example, a 71.12-wide area gives
		/// ceil(142.24) = 143 steps, or 144 points per horizontal edge. Empty or inverted bounds
		/// return false, and a zero direction means nothing was reachable.
		/// </summary>
		internal static bool TryFind(Vector2 origin, Vector2 lower, Vector2 upper, int mask,
				Transform ignoredRoot, out Vector2 direction) {
			direction = Vector2.zero;
			if (upper.x <= lower.x || upper.y <= lower.y) return false;
			float bestDistance = float.PositiveInfinity;
			Consider(origin, new Vector2(lower.x, Mathf.Clamp(origin.y, lower.y, upper.y)),
					mask, ignoredRoot, ref bestDistance, ref direction);
			Consider(origin, new Vector2(upper.x, Mathf.Clamp(origin.y, lower.y, upper.y)),
					mask, ignoredRoot, ref bestDistance, ref direction);
			Consider(origin, new Vector2(Mathf.Clamp(origin.x, lower.x, upper.x), lower.y),
					mask, ignoredRoot, ref bestDistance, ref direction);
			Consider(origin, new Vector2(Mathf.Clamp(origin.x, lower.x, upper.x), upper.y),
					mask, ignoredRoot, ref bestDistance, ref direction);
			const float probeSpacing = 0.5f;
			int horizontal = Mathf.Max(1, Mathf.CeilToInt((upper.x - lower.x) / probeSpacing));
			int vertical = Mathf.Max(1, Mathf.CeilToInt((upper.y - lower.y) / probeSpacing));
			for (int i = 0; i <= horizontal; i++) {
				float x = Mathf.Lerp(lower.x, upper.x, (float)i / horizontal);
				Consider(origin, new Vector2(x, lower.y), mask, ignoredRoot, ref bestDistance, ref direction);
				Consider(origin, new Vector2(x, upper.y), mask, ignoredRoot, ref bestDistance, ref direction);
			}
			for (int i = 0; i <= vertical; i++) {
				float y = Mathf.Lerp(lower.y, upper.y, (float)i / vertical);
				Consider(origin, new Vector2(lower.x, y), mask, ignoredRoot, ref bestDistance, ref direction);
				Consider(origin, new Vector2(upper.x, y), mask, ignoredRoot, ref bestDistance, ref direction);
			}
			return direction != Vector2.zero;
		}

		static void Consider(Vector2 origin, Vector2 end, int mask, Transform ignoredRoot,
				ref float best, ref Vector2 direction) {
			var delta = end - origin;
			float distance = delta.magnitude;
			// Ends within 0.01 of the origin are skipped, which keeps the division below away from
			// near-zero distances; ends no closer than the current best can't win.
			if (distance < 0.01f || distance >= best) return;
			foreach (var hit in Physics2D.CircleCastAll(origin, 0.1f, delta / distance, distance, mask)) {
				var collider = hit.collider;
				// Triggers, any player's colliders and the target's own hierarchy don't block; any
				// other hit rejects this end point.
				if (collider == null || collider.isTrigger || collider.GetComponentInParent<Player>() != null) continue;
				if (ignoredRoot != null && (collider.transform == ignoredRoot || collider.transform.IsChildOf(ignoredRoot)))
					continue;
				return;
			}
			best = distance;
			direction = delta / distance;
		}
	}

	/// <summary>
	/// Owns three child objects on one character, built hidden; the sprites are static, shared by
	/// all instances and built on first construction.
	/// </summary>
	sealed class VoidStatusVisuals {
		internal static readonly Color Purple = new Color(0.72f, 0.12f, 1f, 1f);
		static Sprite markSprite, haloSprite, crownSprite;
		readonly CharacterData data;
		readonly GameObject marker, halo, crown;
		readonly SpriteRenderer markRenderer, haloRenderer, crownRenderer, crownGlow;
		float blinkCooldown;

		internal VoidStatusVisuals(CharacterData character) {
			data = character;
			var bodyRenderer = data.GetComponentInChildren<Renderer>();
			if (markSprite == null) markSprite = MakeSprite(false);
			if (haloSprite == null) haloSprite = MakeSprite(true);
			if (crownSprite == null) crownSprite = MakeCrown();
			marker = new GameObject("Void Hunter - bounty mark");
			marker.transform.SetParent(data.transform, false);
			markRenderer = marker.AddComponent<SpriteRenderer>();
			markRenderer.sprite = markSprite;
			markRenderer.color = Purple;
			halo = new GameObject("Void Hunter - damage pulse");
			halo.transform.SetParent(data.transform, false);
			haloRenderer = halo.AddComponent<SpriteRenderer>();
			haloRenderer.sprite = haloSprite;
			crown = new GameObject("Void King - royal crown");
			crown.transform.SetParent(data.transform, false);
			crownRenderer = crown.AddComponent<SpriteRenderer>();
			crownRenderer.sprite = crownSprite;
			var glow = new GameObject("Restrained purple crown glow");
			glow.transform.SetParent(crown.transform, false);
			// The glow is a 1.13x copy of the crown sprite, drawn just beneath it.
			glow.transform.localScale = Vector3.one * 1.13f;
			crownGlow = glow.AddComponent<SpriteRenderer>();
			crownGlow.sprite = crownSprite;
			// Stacks the visuals above the body: halo +99, mark +100, glow +101, crown +102.
			// Without a body renderer, default sorting is kept.
			if (bodyRenderer != null) {
				markRenderer.sortingLayerID = bodyRenderer.sortingLayerID;
				haloRenderer.sortingLayerID = bodyRenderer.sortingLayerID;
				markRenderer.sortingOrder = bodyRenderer.sortingOrder + 100;
				haloRenderer.sortingOrder = bodyRenderer.sortingOrder + 99;
				crownRenderer.sortingLayerID = crownGlow.sortingLayerID = bodyRenderer.sortingLayerID;
				crownRenderer.sortingOrder = bodyRenderer.sortingOrder + 102;
				crownGlow.sortingOrder = bodyRenderer.sortingOrder + 101;
			}
			marker.SetActive(false);
			halo.SetActive(false);
			crown.SetActive(false);
		}

		/// <summary>
		/// Meant to be called each frame; pulse swings between 0 and 1 at 18 radians per second of
		/// unscaled time.
		/// </summary>
		internal void Update(bool marked, bool damaging, bool king) {
			if (data == null || marker == null || halo == null) return;
			marker.SetActive(marked);
			halo.SetActive(damaging);
			crown.SetActive(king);
			float pulse = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 18f);
			// Local scales are divided by the absolute lossy scale so the visuals keep a fixed
			// world size; the 0.01 floor avoids dividing by zero.
			float scaleX = Mathf.Max(0.01f, Mathf.Abs(data.transform.lossyScale.x));
			float scaleY = Mathf.Max(0.01f, Mathf.Abs(data.transform.lossyScale.y));
			var bounds = data.mainCol != null ? data.mainCol.bounds
					: new Bounds(data.transform.position, Vector3.one * 2f);
			if (king) {
				crown.transform.position = new Vector3(bounds.center.x,
						bounds.max.y + 0.38f + 0.05f * Mathf.Sin(Time.unscaledTime * 2.8f), 0f);
				crown.transform.rotation = Quaternion.identity;
				// Crown width is 57% of the collider width, clamped to 0.65–1.5; a 2-unit-wide
				// body gives 1.14.
				var crownWidth = Mathf.Clamp(bounds.size.x * 0.57f, 0.65f, 1.5f);
				crown.transform.localScale = new Vector3(crownWidth / scaleX, crownWidth / scaleY, 1f);
				crownRenderer.color = new Color(0.85f, 0.36f, 1f, 1f);
				crownGlow.color = new Color(Purple.r, Purple.g, Purple.b, 0.2f + 0.1f * pulse);
			}
			if (marked) {
				marker.transform.position = new Vector3(bounds.center.x,
						bounds.max.y + 0.85f, 0f);
				float markSize = 0.7f;
				marker.transform.localScale = new Vector3(markSize / scaleX, markSize / scaleY, 1f);
				markRenderer.color = new Color(Purple.r, Purple.g, Purple.b, 0.78f + 0.22f * pulse);
			}
			if (damaging) {
				halo.transform.position = bounds.center;
				// The halo spans 63% to 65.5% of the body's larger side as the pulse moves.
				float size = Mathf.Max(bounds.size.x, bounds.size.y) * (0.63f + 0.025f * pulse);
				halo.transform.localScale = new Vector3(size / scaleX, size / scaleY, 1f);
				haloRenderer.color = new Color(Purple.r, Purple.g, Purple.b, 0.22f + 0.42f * pulse);
				// Blinks the skin every 0.17 seconds while damaging; the reset to zero otherwise
				// makes the first damaging frame blink at once.
				blinkCooldown -= TimeHandler.deltaTime;
				if (blinkCooldown <= 0f) {
					blinkCooldown = 0.17f;
					var skin = data.GetComponentInChildren<PlayerSkinHandler>();
					if (skin != null) skin.BlinkColor(Purple);
				}
			} else blinkCooldown = 0f;
		}

		/// <summary>
		/// Destroys only this character's child objects; the shared static sprites remain for other
		/// instances.
		/// </summary>
		internal void Dispose() {
			if (marker != null) Object.Destroy(marker);
			if (halo != null) Object.Destroy(halo);
			if (crown != null) Object.Destroy(crown);
		}

		/// <summary>
		/// Builds a white alpha mask so renderer colour tints it. nx runs from -1 to 1 across and
		/// ny from 0 to 1 up. The band's top edge is 0.94 at the centre, dips to 0.39 at |nx| 0.38
		/// and rises to 0.82 near 0.86; an ellipse around ny 0.29 is cut out. At 80 pixels per unit
		/// the sprite is 2 by 1.2 units.
		/// </summary>
		static Sprite MakeCrown() {
			const int width = 160, height = 96;
			var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
			texture.name = "Void King's crown";
			texture.filterMode = FilterMode.Bilinear;
			texture.wrapMode = TextureWrapMode.Clamp;
			var pixels = new Color[width * height];
			for (int y = 0; y < height; y++) for (int x = 0; x < width; x++) {
				float nx = (x + 0.5f) / width * 2f - 1f, ny = (y + 0.5f) / height;
				float a = Mathf.Abs(nx);
				float rim = a < 0.38f ? Mathf.Lerp(0.94f, 0.39f, a / 0.38f) : Mathf.Lerp(0.39f, 0.82f, (a - 0.38f) / 0.48f);
				bool band = a < 0.87f && ny > 0.13f && ny < rim && a < 0.69f + ny * 0.22f;
				bool baseBand = a < 0.72f && ny > 0.07f && ny < 0.19f;
				bool orb = nx * nx / 0.012f + (ny - 0.29f) * (ny - 0.29f) / 0.005f < 1f;
				pixels[y * width + x] = new Color(1, 1, 1, (band || baseBand) && !orb ? 1f : 0f);
			}
			texture.SetPixels(pixels);
			// makeNoLongerReadable is true, so the CPU copy of the pixels is released after
			// upload.
			texture.Apply(false, true);
			return Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(.5f, .5f), 80f);
		}

		/// <summary>
		/// Both sprites are white alpha masks, 2 units across at 64 pixels per unit. The halo
		/// variant is a ring at radius 0.72 with a soft 0.15 falloff plus a sharp 0.035 core, so
		/// its alpha at exactly 0.72 is 0.98. The mark variant combines a thin ring, four crosshair
		/// ticks and a filled shape with eye, nose and teeth holes cut out.
		/// </summary>
		static Sprite MakeSprite(bool halo) {
			const int size = 128;
			var texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
			texture.name = halo ? "Void pulse" : "Void bounty skull";
			texture.filterMode = FilterMode.Bilinear;
			texture.wrapMode = TextureWrapMode.Clamp;
			var pixels = new Color[size * size];
			for (int y = 0; y < size; y++) for (int x = 0; x < size; x++) {
				float nx = (x + 0.5f) / size * 2f - 1f, ny = (y + 0.5f) / size * 2f - 1f;
				float d = Mathf.Sqrt(nx * nx + ny * ny);
				float value;
				if (halo) {
					float distance = Mathf.Abs(d - 0.72f);
					value = Mathf.Clamp01(1f - distance / 0.15f) * 0.48f + Mathf.Clamp01(1f - distance / 0.035f) * 0.5f;
				} else {
					bool ring = d > 0.72f && d < 0.79f;
					bool crosshair = Mathf.Abs(nx) < 0.025f && Mathf.Abs(ny) > 0.85f || Mathf.Abs(ny) < 0.025f && Mathf.Abs(nx) > 0.85f;
					bool skull = nx * nx / 0.1849f + (ny - 0.12f) * (ny - 0.12f) / 0.1296f < 1f || Mathf.Abs(nx) < 0.27f && ny > -0.34f && ny < 0.05f;
					bool eye = (nx - 0.15f) * (nx - 0.15f) + (ny - 0.13f) * (ny - 0.13f) < 0.005625f || (nx + 0.15f) * (nx + 0.15f) + (ny - 0.13f) * (ny - 0.13f) < 0.005625f;
					bool nose = Mathf.Abs(nx) < 0.045f && ny < -0.01f && ny > -0.14f;
					bool teeth = ny < -0.22f && (Mathf.Abs(nx - 0.1f) < 0.023f || Mathf.Abs(nx + 0.1f) < 0.023f);
					value = ring || crosshair || skull && !eye && !nose && !teeth ? 1f : 0f;
				}
				pixels[y * size + x] = new Color(1, 1, 1, value);
			}
			texture.SetPixels(pixels);
			texture.Apply(false, true);
			return Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(.5f, .5f), 64f);
		}

	}

	[HarmonyPatch(typeof(OutOfBoundsHandler), "LateUpdate")]
	static class LeapBeforeVoidResponse {
		static readonly AccessTools.FieldRef<OutOfBoundsHandler, CharacterData> Data =
				AccessTools.FieldRefAccess<OutOfBoundsHandler, CharacterData>("data");
		static readonly AccessTools.FieldRef<PlayerVelocity, bool> Simulated =
				AccessTools.FieldRefAccess<PlayerVelocity, bool>("simulated");

		/// <summary>
		/// Priority.First makes this run before other prefixes. Non-local, dead, idle or
		/// unsimulated players fall straight through to the original handler.
		/// </summary>
		[HarmonyPriority(Priority.First)]
		static bool Prefix(OutOfBoundsHandler __instance) {
			var data = Data(__instance);
			if (data == null || data.dead || !data.isPlaying || data.view == null || !data.view.IsMine || data.playerVel == null || !Simulated(data.playerVel))
				return true;
			var status = VoidWorldStatus.Get(data);
			VoidBounds.Read(__instance, out var lower, out var upper);
			var position = data.transform.position;
			// Only strictly inside the bounds counts as inside; touching an edge continues into
			// the touch path.
			if (position.x > lower.x && position.x < upper.x && position.y > lower.y && position.y < upper.y) {
				status.ObserveBoundary(false, false);
				return true;
			}
			status.BroadcastTouch();
			bool handledByLeaper = status.TryLeap(lower, upper);
			status.ObserveBoundary(true, handledByLeaper);
			// A successful leap returns false, skipping the original LateUpdate and the void
			// damage wrappers woven into it.
			return !handledByLeaper;
		}
	}
}
