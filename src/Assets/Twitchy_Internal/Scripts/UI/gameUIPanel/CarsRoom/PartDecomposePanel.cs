/*
 * Panel view that adds nothing to UIPanelView.
 */
using UnityEngine;

public class PartDecomposePanel : UIPanelView {
}
