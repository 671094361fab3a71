/*
 * Exposes a material slot's star, icon and quantity UI components for other code to fill in.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModMaterialSlot : MonoBehaviour {
	[SerializeField] Image rankStarImage;
	[SerializeField] Image iconImage;
	[SerializeField] Text qtyText;

	public Image RankStarImage {
		get {
			return rankStarImage;
		}
	}

	public Image IconImage {
		get {
			return iconImage;
		}
	}

	public Text QtyText {
		get {
			return qtyText;
		}
	}
}
