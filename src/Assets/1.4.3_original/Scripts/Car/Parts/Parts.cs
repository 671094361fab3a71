/*
 * Base component for one car slot, holding a mesh, a material, reference offsets where attached
 * parts sit, and a dummy flag. Mount and Unmount swap the mesh and material, raising onUnmounted
 * before the swap and, for Mount, onMounted after it, which ModelCar uses to release and retain
 * resources. Focus and UnFocus swap layer and material for selection.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class Parts : MonoBehaviour {

    public Action<PartsID> onMounted;
    public Action<PartsID> onUnmounted;

    /// <summary>
    /// Shown in place of a null mesh when set.
    /// </summary>
    [SerializeField] protected Mesh emptyMesh;
    [SerializeField] protected Mesh _mesh;
    [SerializeField] protected Material _material;
    [SerializeField] protected MeshFilter _meshFilter;
    [SerializeField] MeshRenderer _meshRenderer;
    /// <summary>
    /// Replaced on each Mount; ModelCar reads a chassis's entries by PartsID and a stay's entries
    /// at 0 and 1.
    /// </summary>
    [SerializeField] Vector3[] refPosAry;
    [SerializeField] Vector3[] refRotAry;
    [SerializeField] protected PartsType type;
    [SerializeField] protected PartsID id;
    /// <summary>
    /// Set true by Unmount and false by SetData; Mount leaves it unchanged.
    /// </summary>
    [SerializeField] protected bool isDummy;
    [SerializeField] Transform cacheTransform;

    /// <summary>
    /// Active state saved by Focus and restored by UnFocus; starts true.
    /// </summary>
    protected bool actived = true;

    protected MeshRenderer PartRenderer {
        get { return _meshRenderer; }
    }

    public PartsType Type {
        get { return type; }
        set { type = value; }
    }

    public PartsID ID {
        get { return id; }
        set { id = value; }
    }

    public bool IsDummy {
        get { return isDummy; }
    }

    public Transform CacheTransform {
        get {
            if(cacheTransform == null) cacheTransform = transform;
            return cacheTransform;
        }
    }

    public virtual Mesh PartsMesh {
        get {
            return _mesh;
        }
        // The field is stored even without a MeshFilter; a null mesh shows emptyMesh when one is
        // set.
        set {
            _mesh = value;
            if(_meshFilter != null) {
                if(_mesh == null && emptyMesh != null) {
                    _meshFilter.mesh = emptyMesh;
                } else {
                    _meshFilter.mesh = _mesh;
                }
            }
        }
    }

    public virtual Material PartsMaterial {
        get {
            return _material;
        }
        // Null is ignored, so Unmount without a dummy material keeps the previous material and its
        // name.
        set {
            if(value != null && _meshRenderer != null) {
                _material = value;
                _meshRenderer.material = _material;
            } 
        }
    }

    public Vector3[] RefPosAry {
        get { return refPosAry; }
        set { refPosAry = value; }
    }

    public Vector3[] RefRotAry {
        get { return refRotAry; }
        set { refRotAry = value; }
    }

    public virtual void SetData(Dictionary<string, object> data) {
        isDummy = false;
    }

    /// <summary>
    /// The callback runs before the mesh is cleared so the handler still sees the outgoing names;
    /// each call with a dummy makes a new Material copy.
    /// </summary>
    public virtual void Unmount(Material dummyMat = null) {
        isDummy = true;

        if(onUnmounted != null) {
            onUnmounted(id);
        }
        
        PartsMesh = null;
        if(dummyMat != null) {
            PartsMaterial = new Material(dummyMat);
        } else {
            PartsMaterial = null;
        }
    }

    public virtual void Mount(Parts3DRes res) {
        // Fires the unmount callback first so the previous resources are released before the new
        // ones are assigned and retained.
        if(onUnmounted != null) {
            onUnmounted(id);
        }

        RefPosAry = res.refPos;
        RefRotAry = res.refRot;
        PartsMesh = res.mesh;
        PartsMaterial = res.mat;
        if(onMounted != null) {
            onMounted(id);
        }
    }

    public virtual void FindRes() {
        _meshFilter = GetComponent<MeshFilter>();
        _mesh = _meshFilter.sharedMesh;
        _meshRenderer = GetComponent<MeshRenderer>();
        _material = _meshRenderer.sharedMaterial;
    }

    /// <summary>
    /// Restores the part's own material, which UnFocus replaced.
    /// </summary>
    public virtual void Focus(int focusLayer) {
        actived = this.gameObject.activeSelf;
        this.gameObject.SetActive(true);
        this.gameObject.layer = focusLayer;
        _meshRenderer.material = _material;
    }

    public virtual void UnFocus(int unfocusLayer, Material unfocusMaterial) {
        this.gameObject.SetActive(actived);
        this.gameObject.layer = unfocusLayer;
        _meshRenderer.material = unfocusMaterial;
    }

    public virtual void Animate(float val) {}

    /// <summary>
    /// Re-reads both components on every enable, replacing the serialized references.
    /// </summary>
    void OnEnable() {
        _meshFilter = GetComponent<MeshFilter>();
        _meshRenderer = GetComponent<MeshRenderer>();
    }
}
