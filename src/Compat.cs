/*
 * Keeps character animation controllers from other mods from being lost when Warfare swaps in its
 * own controller. Awake finds Warfare's controller table, its vanilla controller and the game's
 * animator field by reflection, then patches two methods. BeforeReplace records the controller
 * that Warfare is about to replace. BeforeTrigger puts that recorded controller back before
 * any trigger name that Warfare's table lacks. The two prefixes share the leases table, keyed by
 * Animator, and each capture is used for at most one restore.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace WarfareAnimationCompat
{
	[BepInPlugin(Id, "Warfare Animation Compat", "1.0.0")]
	[BepInDependency("Tellarix.Warfare", BepInDependency.DependencyFlags.HardDependency)]
	[BepInDependency("ixtavio.combospear", BepInDependency.DependencyFlags.SoftDependency)]
	public sealed class Compat : BaseUnityPlugin
	{
		private const string Id = "local.warfare.animationcompat";
		private static IDictionary controllers;
		private static FieldInfo animatorField, vanillaField, spearSlots;
		private static ManualLogSource log;
		private static Harmony harmony;
		private static bool warned;
		private static ConfigEntry<bool> diagnosticLogging;

		private void Awake()
		{
			log = Logger;
			diagnosticLogging = Config.Bind("Diagnostics", "EnableLogging", false, "Log animation controller captures and restorations for troubleshooting.");
			try
			{
				// Both the plugin lookup and GetType with throwOnError true throw when something
				// is missing, which sends control to the catch.
				Type manager = Chainloader.PluginInfos["Tellarix.Warfare"].Instance.GetType().Assembly.GetType("KG_Managers.AnimationReplaceManager", true);
				controllers = AccessTools.Field(manager, "Controllers").GetValue(null) as IDictionary;
				vanillaField = AccessTools.Field(manager, "VanillaController");
				MethodBase replace = AccessTools.Method(manager, "ReplacePlayerRAC", new[] { typeof(Animator), typeof(RuntimeAnimatorController) });
				Type sync = AccessTools.TypeByName("ZSyncAnimation");
				animatorField = AccessTools.Field(sync, "m_animator");
				MethodBase trigger = AccessTools.Method(sync, "RPC_SetTrigger");
				if (controllers == null || vanillaField == null || replace == null || animatorField == null || trigger == null)
					throw new Exception("Expected Warfare/game members missing");
				Type clips = AccessTools.TypeByName("SpearCombo.CustomClips");
				if (clips != null) spearSlots = AccessTools.Field(clips, "slots");
				// Harmony is assigned before either patch, so if the second patch fails,
				// UnpatchSelf in the catch also removes the first.
				harmony = new Harmony(Id);
				harmony.Patch(replace, prefix: new HarmonyMethod(typeof(Compat), nameof(BeforeReplace)));
				// Runs ahead of Warfare's and SpearCombo's prefixes on the same method, so the
				// restored controller is in place before they act.
				harmony.Patch(trigger, prefix: new HarmonyMethod(typeof(Compat), nameof(BeforeTrigger)) { priority = Priority.VeryHigh, before = new[] { "Tellarix.Warfare", "ixtavio.combospear" } });
				Logger.LogInfo("Warfare Animation Compat 1.0.0 loaded.");
			}
			catch (Exception e) { harmony?.UnpatchSelf(); Logger.LogError(e); }
		}

		private static bool IsWarfare(RuntimeAnimatorController controller)
		{
			if (controller == null) return false;
			foreach (DictionaryEntry e in controllers)
				if (e.Value.GetType().GetProperty("Key").GetValue(e.Value, null) as RuntimeAnimatorController == controller) return true;
			return false;
		}

		public static void BeforeReplace(Animator __0, RuntimeAnimatorController __1)
		{
			try
			{
				if (__0 == null || !IsWarfare(__1)) return;
				RuntimeAnimatorController previous = __0.runtimeAnimatorController;
				// Only controllers that are neither Warfare's nor vanilla get recorded, so a later
				// restore never brings back one of those.
				if (previous == null || IsWarfare(previous) || previous == vanillaField.GetValue(null) as RuntimeAnimatorController) return;
				// A new capture for the same animator replaces the earlier one, and entries are
				// released when the Animator is collected.
				leases.GetValue(__0, _ => new Lease()).Previous = previous;
				if (diagnosticLogging.Value) log.LogInfo("Captured controller: " + previous.name + " -> " + __1.name);
			}
			catch (Exception e) { Warn(e); }
		}

		public static void BeforeTrigger(object __instance, string name)
		{
			try
			{
				// Trigger names that are keys in Warfare's table belong to Warfare, so its
				// controller stays.
				if (name == null || controllers.Contains(name)) return;
				Animator animator = animatorField.GetValue(__instance) as Animator;
				if (animator == null || !IsWarfare(animator.runtimeAnimatorController)) return;
				if (!leases.TryGetValue(animator, out Lease lease) || lease.Previous == null) return;
				RuntimeAnimatorController previous = lease.Previous;
				var wrapper = previous as AnimatorOverrideController;
				if (wrapper != null && spearSlots != null && previous.name.EndsWith(" (SpearCombo)", StringComparison.Ordinal))
				{
					object slots = spearSlots.GetValue(null);
					object[] args = { animator, null };
					// The out value of the reflected TryGetValue is written into args[1]. If the
					// slot is missing, or its Controller is no longer this wrapper, the wrapper is
					// stale and its inner controller is restored instead.
					if ((slots.GetType().GetMethod("TryGetValue").Invoke(slots, args) is bool ok && ok
						? AccessTools.Field(args[1].GetType(), "Controller").GetValue(args[1]) as RuntimeAnimatorController : null) != previous)
						previous = wrapper.runtimeAnimatorController;
				}
				if (previous == null) return;
				animator.runtimeAnimatorController = previous;
				// The lease is removed, so the next restore needs a new capture.
				leases.Remove(animator);
				if (diagnosticLogging.Value) log.LogInfo("Restored controller: " + previous.name + " before trigger " + name);
			}
			catch (Exception e) { Warn(e); }
		}

		private sealed class Lease { public RuntimeAnimatorController Previous; }
		private static readonly ConditionalWeakTable<Animator, Lease> leases = new ConditionalWeakTable<Animator, Lease>();
		/// <summary>
		/// Only the first failure is logged, so a recurring error cannot flood the log on every
		/// trigger.
		/// </summary>
		private static void Warn(Exception e) { if (!warned) { warned = true; log.LogWarning(e); } }
	}
}
