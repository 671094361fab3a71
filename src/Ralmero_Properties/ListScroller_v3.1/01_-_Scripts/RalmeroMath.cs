/*
 * Empty subclasses that expose the Twitchy.Math helpers under Ralmero.Math. DragAnalyser forwards
 * both constructors, since constructors are not inherited.
 */
namespace Ralmero.Math {
	
	// The Twitchy.Math helpers, under their Ralmero name.
	public class MathGeneral : Twitchy.Math.MathGeneral {
	}

	public class VectorCollection : Twitchy.Math.VectorCollection {
	}

	public class DragAnalyser : Twitchy.Math.DragAnalyser {
		public DragAnalyser(UnityEngine.Vector2 firstFrameDelta) : base(firstFrameDelta){
		}

		public DragAnalyser(UnityEngine.Vector2 firstFrameDelta, int _sampleFrameNum) : base(firstFrameDelta, _sampleFrameNum){
		}
	}
}
