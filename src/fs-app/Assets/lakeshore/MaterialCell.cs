/*
 * Selectable cell for a material: text slot 0 holds the highlight number, and slot 1 shows the
 * quantity whenever Quantity is set.
 */
using Twitchy;
using Twitchy.UI;
using UnityEngine;
using UnityEngine.UI;

public class MaterialCell : SelectableCell {
	protected int quantity;

	public string HighlightNo { get { return this.txts[0].text; } set { this.txts[0].text = value; } }
	public int Quantity {
		get {
			return this.quantity;
		}
		set {
			this.quantity = value;
			this.txts[1].text = this.quantity.ToString ();
		}
	}
}
