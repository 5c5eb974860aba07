// Does the host's part: starts the plugins as the loader does and sends triggers as the game does.
using System;
using BepInEx.Bootstrap;
using KG_Managers;
using UnityEngine;

if (args.Length == 0)
{
	Console.WriteLine("usage: dotnet run --project example -- <controller> <trigger>...");
	return;
}
Chainloader.Start(typeof(Warfare.WarfarePlugin), typeof(WarfareAnimationCompat.Compat));
RuntimeAnimatorController vanilla = AnimationReplaceManager.VanillaController;
// Another mod's controller, unless the name is the game's own.
var animator = new Animator { runtimeAnimatorController = args[0] == vanilla.name ? vanilla : new RuntimeAnimatorController { name = args[0] } };
var sync = new ZSyncAnimation(animator);
foreach (string trigger in args[1..])
{
	sync.SetTrigger(trigger);
	Console.WriteLine(trigger + " -> " + animator.runtimeAnimatorController.name);
}
