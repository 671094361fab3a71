/*
 * Holds arrays of scene objects and UI components set as serialized public fields and hands each
 * array out through a getter; the indexer reaches straight into the nested interface array.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Twitchy{
	public class TwitchyGeneralInterface : MonoBehaviour {		
		public GameObject[] gos;        
		public Image[] imgs;
		public Text[] txts;
		public TwitchyChanger[] changers;
		public TwitchyAnimation[] anims;
		public TwitchyGeneralInterface[] interfaces;

		public GameObject[] GOs{
			get{ return gos; }
		}
		public Image[] Imgs{
			get{ return imgs; }
		}
		public Text[] Txts{
			get{ return txts; }
		}
		public TwitchyChanger[] Changers{
			get{ return changers; }
		}
		public TwitchyAnimation[] Anims{
			get{ return anims; }
		}
		public TwitchyGeneralInterface[] Interfaces{
			get{ return interfaces; }
		}

		/// <summary>
		/// Reads and writes interfaces directly, so a null array or an index outside its length
		/// throws.
		/// </summary>
		public TwitchyGeneralInterface this[int _index]{
			get{ return interfaces [_index]; }
			set{ interfaces [_index] = value; }
		}
			
	}
		
}
