// Stand-in for the game's ZSyncAnimation: the network call through which each animation trigger
// reaches a character's Animator.
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZSyncAnimation : MonoBehaviour
{
	private readonly Animator m_animator;

	public ZSyncAnimation(Animator animator) { m_animator = animator; }

	public void SetTrigger(string name) { RPC_SetTrigger(0, name); }

	// What the Animator then does with the trigger is the engine's.
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void RPC_SetTrigger(long sender, string name) { }
}
