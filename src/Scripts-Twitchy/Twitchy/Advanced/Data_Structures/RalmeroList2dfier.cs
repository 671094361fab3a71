/*
 * Adds nothing of its own: both constructors pass straight to the TwitchyList2dfier base.
 */
using System.Collections.Generic;

namespace Ralmero
{
	// The Ralmero name of TwitchyList2dfier.
	public class RalmeroList2dfier<T> : TwitchyList2dfier<T>
	{
		public RalmeroList2dfier() : base() { }

		public RalmeroList2dfier(List<T> _datas, List<int> _accumulativeLayerSizes) : base(_datas, _accumulativeLayerSizes) { }
	}
}
