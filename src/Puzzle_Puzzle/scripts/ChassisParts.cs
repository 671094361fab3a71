/*
 * Chassis part that reads its rear bumper flag and motor position from a data dictionary. A centre
 * motor position means a double shaft. The renderer uses two material slots filled with the same
 * material, so focus, unfocus, mount and unmount keep both in step. SetTopVisible shows or hides
 * the second slot by changing the array length.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChassisParts : Parts {

	[SerializeField]
	private bool rearBumper = false;
	public bool RearBumper { get { return rearBumper; } }
	[SerializeField]
	private bool doubleShaft = false;
	public bool DoubleShaft {get{ return doubleShaft; }} 
	[SerializeField]
	private PartPosition motorPosition = PartPosition.R;
	public PartPosition MotorPosition { get { return motorPosition; } }
	 
	override public void SetData(Dictionary<string, object> data) {
		base.SetData(data);
		// Direct casts throw if a key is missing or holds another type.
		rearBumper = (bool)data ["rearBumper"];
		motorPosition = Util.ParseTo<PartPosition>((string)data ["centerWeight"]);
		doubleShaft = motorPosition == PartPosition.C;
		isDummy = false;
	}

	/// <summary>
	/// Turns the part into a placeholder: listeners are told first, then the mesh is cleared and a
	/// copy of the dummy material, or null, is applied.
	/// </summary>
	override public void Unmount(Material dummyMat = null) {
		isDummy = true;
		if (onUnmounted != null) {
			onUnmounted.Invoke (id);
		}

		PartsMesh = null;
		if (dummyMat != null) {
			PartsMaterial = new Material (dummyMat);
		} else {
			PartsMaterial = null;
		}

		if (PartRenderer.materials.Length > 1) {
			PartRenderer.materials = new Material[] { PartsMaterial, PartsMaterial };
		}
	}

    /// <summary>
    /// Signals onUnmounted for the old part before taking the new mesh and a coloured copy of the
    /// material, then onMounted.
    /// </summary>
    override public void Mount(Parts3DRes res) {
        if (onUnmounted != null) {
            onUnmounted.Invoke(id);
		}
		RefPosAry = res.refPos;
		RefRotAry = res.refRot;

        PartsMesh = res.mesh;

        PartsMaterial = new Material(res.mat);
        PartsMaterial.color = res.color;

        if (PartRenderer != null && PartRenderer.materials.Length > 1) {
            PartRenderer.materials = new Material[] { PartsMaterial, PartsMaterial };
        }

        if (onMounted != null) {
            onMounted.Invoke(id);
        }
    }

	override public void Focus(int focusLayer) {
		base.Focus(focusLayer);
		PartRenderer.materials = new Material[] {PartsMaterial, PartsMaterial};
	}

	override public void UnFocus(int unfocusLayer, Material unfocusMaterial) {
		base.UnFocus(unfocusLayer, unfocusMaterial);
		PartRenderer.materials = new Material[] {unfocusMaterial, unfocusMaterial};
	}

	public void SetTopVisible(bool visible) {
		if (visible) {
			PartRenderer.materials = new Material[] {PartRenderer.material, PartRenderer.material};
		} else {
			PartRenderer.materials = new Material[] {PartRenderer.material};
		}
	}
}
