// Stand-in for the Unity engine: only the members that the plugin and the other stand-ins call.
namespace UnityEngine
{
	public class Object { public string name; }
	public class MonoBehaviour : Object { }
	public class RuntimeAnimatorController : Object { }
	public class AnimatorOverrideController : RuntimeAnimatorController
	{
		public RuntimeAnimatorController runtimeAnimatorController;
		public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }
	}
	public class Animator : Object { public RuntimeAnimatorController runtimeAnimatorController; }
}
