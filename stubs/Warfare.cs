// Stand-in for the Warfare mod (Tellarix.Warfare): its controller table, and the prefix through
// which it puts its own controller on the player for each trigger in that table.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace Warfare
{
	[BepInPlugin("Tellarix.Warfare", "Warfare", "1.0.0")]
	public sealed class WarfarePlugin : BaseUnityPlugin
	{
		private void Awake()
		{
			new Harmony("Tellarix.Warfare").Patch(AccessTools.Method(typeof(ZSyncAnimation), "RPC_SetTrigger"), prefix: new HarmonyMethod(typeof(KG_Managers.AnimationReplaceManager), "BeforeTrigger"));
		}
	}
}

namespace KG_Managers
{
	public static class AnimationReplaceManager
	{
		// Keyed by trigger name; each Key is Warfare's controller for that trigger, each Value its weapon.
		public static readonly Dictionary<string, KeyValuePair<RuntimeAnimatorController, string>> Controllers = new Dictionary<string, KeyValuePair<RuntimeAnimatorController, string>>
		{
			["dual_attack"] = new KeyValuePair<RuntimeAnimatorController, string>(new RuntimeAnimatorController { name = "Warfare Dual" }, "Dual"),
			["greatsword_attack"] = new KeyValuePair<RuntimeAnimatorController, string>(new RuntimeAnimatorController { name = "Warfare Greatsword" }, "Greatsword"),
		};
		public static readonly RuntimeAnimatorController VanillaController = new RuntimeAnimatorController { name = "Vanilla" };

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ReplacePlayerRAC(Animator animator, RuntimeAnimatorController controller) { animator.runtimeAnimatorController = controller; }

		private static void BeforeTrigger(Animator ___m_animator, string name)
		{
			if (Controllers.TryGetValue(name, out var entry)) ReplacePlayerRAC(___m_animator, entry.Key);
		}
	}
}
