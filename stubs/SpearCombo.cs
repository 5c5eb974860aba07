// Stand-in for the SpearCombo mod (ixtavio.combospear): its table of the wrappers that it put on
// each Animator.
using System.Collections.Generic;
using UnityEngine;

namespace SpearCombo
{
	public static class CustomClips
	{
		public sealed class Slot { public AnimatorOverrideController Controller; }

		public static readonly Dictionary<Animator, Slot> slots = new Dictionary<Animator, Slot>();
	}
}
