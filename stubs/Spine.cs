// Stand-in for the Spine runtime's SkeletonGraphic (Spine.Unity): SetAnimation remembers what plays.
namespace Spine
{
	public class AnimationState
	{
		public int Track;
		public string Animation;
		public bool Loop;

		/// <summary>
		/// This stub only records the last call and returns nothing, whereas Spine returns a
		/// TrackEntry and plays the animation.
		/// </summary>
		public void SetAnimation(int trackIndex, string animationName, bool loop)
		{
			Track = trackIndex;
			Animation = animationName;
			Loop = loop;
		}
	}
}

namespace Spine.Unity
{
	public class SkeletonGraphic : UnityEngine.MonoBehaviour
	{
		Spine.AnimationState state;
		public Spine.AnimationState AnimationState { get { if (state == null) state = new Spine.AnimationState(); return state; } }
	}
}
