using System;
using System.IO;
using BepInEx.Bootstrap;
using HarmonyLib;
using KG_Managers;
using SpearCombo;
using UnityEngine;
using Warfare;
using WarfareAnimationCompat;
using Xunit;

// One class, as patches, PluginInfos and the plugin's statics outlive a test and classes run side by side.
public sealed class CompatTests
{
	private const string Cfg = "BepInEx/config/local.warfare.animationcompat.cfg";
	private readonly StringWriter log = new StringWriter();
	private readonly Animator animator = new Animator { runtimeAnimatorController = new RuntimeAnimatorController { name = "Other" } };

	public CompatTests()
	{
		// Called with no id, UnpatchAll removes every owner's patches, so prefixes left by an
		// earlier test don't stack with the ones this test's Start adds.
		new Harmony("tests").UnpatchAll();
		Chainloader.PluginInfos.Clear();
		Directory.CreateDirectory("BepInEx/config");
		// With no file, Bind falls back to each default, unless a test writes Cfg before Start.
		File.Delete(Cfg);
		Console.SetOut(log);
	}

	private void Start() { Chainloader.Start(typeof(WarfarePlugin), typeof(Compat)); }

	private string Send(string trigger)
	{
		new ZSyncAnimation(animator).SetTrigger(trigger);
		return animator.runtimeAnimatorController.name;
	}

	[Fact]
	public void WithoutWarfareLogsErrorAndPatchesNothing()
	{
		// Only Compat starts, so Warfare neither appears in PluginInfos nor patches
		// RPC_SetTrigger.
		Chainloader.Start(typeof(Compat));
		Assert.Contains("[Error: Warfare Animation Compat]", log.ToString());
		// This passes when no method is patched at all, as well as when patched methods have no
		// owners left.
		Assert.All(Harmony.GetAllPatchedMethods(), m => Assert.Empty(Harmony.GetPatchInfo(m).Owners));
	}

	[Fact]
	public void RestoresOtherModsControllerBeforeTriggerWarfareLacks()
	{
		Start();
		Assert.Contains("Warfare Animation Compat 1.0.0 loaded.", log.ToString());
		Assert.Equal("Warfare Dual", Send("dual_attack"));
		Assert.Equal("Warfare Greatsword", Send("greatsword_attack"));
		// Warfare's table has no emote_wave, so Other, the controller held before Warfare's, must
		// be back.
		Assert.Equal("Other", Send("emote_wave"));
	}

	[Fact]
	public void NeverCapturesVanillaAndRestoresEachCaptureOnce()
	{
		Start();
		Send("dual_attack");
		Send("emote_wave");
		animator.runtimeAnimatorController = AnimationReplaceManager.VanillaController;
		Send("dual_attack");
		// Trace: dual_attack captures Other and emote_wave restores it; with Vanilla set,
		// dual_attack captures nothing, so Warfare Dual stays.
		Assert.Equal("Warfare Dual", Send("emote_wave"));
	}

	[Theory, InlineData(true), InlineData(false)]
	public void LogsCaptureAndRestoreOnlyWhenEnabled(bool enabled)
	{
		File.WriteAllText(Cfg, "[Diagnostics]\nEnableLogging = " + enabled.ToString().ToLowerInvariant() + "\n");
		Start();
		Send("dual_attack");
		Send("emote_wave");
		Assert.Equal(enabled, log.ToString().Contains("Captured controller: Other -> Warfare Dual"));
		Assert.Equal(enabled, log.ToString().Contains("Restored controller: Other before trigger emote_wave"));
	}

	[Theory, InlineData(true), InlineData(false)]
	public void RestoresSpearComboWrapperOnlyWhileItHoldsIt(bool held)
	{
		// When held is false, SpearCombo's slots lack the wrapper, so the restore gives its base
		// controller, Other.
		var wrapper = new AnimatorOverrideController(animator.runtimeAnimatorController) { name = "Other (SpearCombo)" };
		animator.runtimeAnimatorController = wrapper;
		if (held) CustomClips.slots[animator] = new CustomClips.Slot { Controller = wrapper };
		Start();
		Send("dual_attack");
		Assert.Equal(held ? "Other (SpearCombo)" : "Other", Send("emote_wave"));
	}
}
