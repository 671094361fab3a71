/*
 * Customises a car body part: it swaps the decal texture, recolours the first material, and adds
 * or removes a second icon material. On Mount it replaces the mesh and reference transforms
 * between the unmount and mount callbacks.
 */
using UnityEngine;

public class BodyParts : Parts {

    public void ChangeSticker(Texture tex)
    {
        // The old decal texture is unloaded before the new one is set, so it is released rather
        // than left loaded.
        Resources.UnloadAsset(PartsMaterial.GetTexture("_DecalTex"));

        PartsMaterial.SetTexture("_DecalTex", tex);
    }

    public void ChangeColor(Color32 color)
    {
        PartRenderer.materials[0].color = color;
        // _material keeps the recoloured first-material instance.
        _material = PartRenderer.materials[0];
    }

    public void SetGuildIcon(Material iconMat)
    {
        // A null icon leaves only the first material, which drops any icon added earlier.
        if (iconMat == null) //Dont have
        {
            PartRenderer.materials = new Material[] { PartRenderer.material };
        }
        else
        {

            PartRenderer.materials = new Material[] { PartRenderer.material, iconMat };
        }
    }

    /// <summary>
    /// Raises onUnmounted before the swap and onMounted after it. A null res.mat keeps the previous
    /// material; otherwise the material is copied, so later edits don't touch res.mat.
    /// </summary>
    public override void Mount(Parts3DRes res)
    {
        if (onUnmounted != null)
            onUnmounted(id);

        RefPosAry = res.refPos;
        RefRotAry = res.refRot;
        PartsMesh = res.mesh;

        if (res.mat != null)
            PartsMaterial = new Material(res.mat);

        if (onMounted != null)
            onMounted(id);
    }
}
