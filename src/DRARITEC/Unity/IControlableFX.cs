namespace DRARITEC.Unity
{
	/// <summary>
	/// An effect part that PrefabFX plays and stops along with its particles and animations.
	/// </summary>
	public interface IControlableFX
	{
		bool IsPlaying { get; }
		void Play();
		void Stop(bool clear);
	}
}
