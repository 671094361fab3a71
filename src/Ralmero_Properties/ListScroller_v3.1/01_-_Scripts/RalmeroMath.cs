namespace Ralmero.Math {
	
	// The Twitchy.Math helpers, under their Ralmero name.
	public class MathGeneral : Twitchy.Math.MathGeneral {
	}

	public class VectorCollection : Twitchy.Math.VectorCollection {
	}
}
