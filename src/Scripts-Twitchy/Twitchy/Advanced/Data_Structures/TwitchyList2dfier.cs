/*
 * Stores a jagged two-level collection as one flat list plus running totals of layer sizes.
 * accumulativeLayerSizes starts with a 0 entry, and entry k+1 is the end offset of public layer k,
 * so layer k spans datas[acc[k], acc[k+1]). Public members take zero-based layer numbers and add
 * one before calling the protected helpers, which count from that leading entry. Writes through
 * the two-index setter grow layers and shift later totals so datas and the totals stay aligned.
 */
using System.Collections.Generic;
using UnityEngine;
using Twitchy;

public class TwitchyList2dfier<T>{

	protected List<T> datas;
	/// <summary>
	/// Both constructors make sure this holds at least the leading entry.
	/// </summary>
	protected List<int> accumulativeLayerSizes;

	public TwitchyList2dfier(){
		List<T> tmpDatas = new List<T> ();
		datas = tmpDatas;
		accumulativeLayerSizes = new List<int> ();
		accumulativeLayerSizes.Add(0);
	}

	/// <summary>
	/// The lists are used as given, not copied, and are not checked against each other.
	/// </summary>
	public TwitchyList2dfier(List<T> _datas, List<int> _accumulativeLayerSizes){
		datas = _datas;
		accumulativeLayerSizes = _accumulativeLayerSizes;
		if (accumulativeLayerSizes.Count == 0) {
			accumulativeLayerSizes.Add(0);
		}
	}

	public List<T> Datas{
		get{return datas;}
	}

	public List<int> AccumulativeLayerSizes{
		get{ return accumulativeLayerSizes; }
	}

	/// <summary>
	/// E.g. totals [0,2,5] mean two layers; the setter passes one more to SetLayerNum to count the
	/// leading entry.
	/// </summary>
	public int LayerNum{
		get {
			return accumulativeLayerSizes.Count - 1;
		}
		set {
			SetLayerNum(value+1);
		}
	}

	/// <summary>
	/// E.g. totals [0,2,5]: layer 1 has 5-2 = 3 cells; a layer at or past LayerNum throws.
	/// </summary>
	public int GetCellNum(int _layerNo){
		return RetrieveCellNum (_layerNo+1);
	}

    public int GetTotalCellNum() {
        return Datas.Count;
    }

	/// <summary>
	/// Takes a number counted from the leading entry, so 0 would read index -1 and throw.
	/// </summary>
	protected int RetrieveCellNum(int _layerNo){		
		int cellNum = accumulativeLayerSizes [_layerNo] - accumulativeLayerSizes [_layerNo - 1];
		return cellNum;
	}

	/// <summary>
	/// _newLayerNum counts the leading entry too. Growing repeats the last total, adding empty
	/// layers; shrinking drops totals from the end and removes all data past the new last total.
	/// E.g. totals [0,2,5] with five items and SetLayerNum(2) leave [0,2] and two items.
	/// </summary>
	protected void SetLayerNum (int _newLayerNum){
		while (accumulativeLayerSizes.Count < _newLayerNum) {			
			accumulativeLayerSizes.Add (accumulativeLayerSizes [accumulativeLayerSizes.Count - 1]);
		}
		if (accumulativeLayerSizes.Count > _newLayerNum) {
			while (accumulativeLayerSizes.Count > _newLayerNum) {
				accumulativeLayerSizes.RemoveAt (accumulativeLayerSizes.Count - 1);				
			}
			int removeCellNum = datas.Count - accumulativeLayerSizes [_newLayerNum-1];
			datas.RemoveRange (accumulativeLayerSizes [_newLayerNum-1], removeCellNum);			
		}		
	}

	/// <summary>
	/// Shrinking removes the layer's tail cells and lowers every later total by that count; growing
	/// writes default(T) to the new last cell through the indexer, which fills the gap with
	/// default(T) too.
	/// </summary>
	protected void SetCellNum (int _layerNo, int _newCellNum){
		int originalCellNum = accumulativeLayerSizes [_layerNo] - accumulativeLayerSizes [_layerNo - 1];
		if (originalCellNum > _newCellNum) {			
			int removeCellNum = originalCellNum - _newCellNum;
			datas.RemoveRange (accumulativeLayerSizes [_layerNo - 1] + _newCellNum, removeCellNum);
			for (int i = _layerNo; i < accumulativeLayerSizes.Count; i++) {
				accumulativeLayerSizes [i] -= removeCellNum;
			}			
		} else if (originalCellNum < _newCellNum) {			
			this [_layerNo - 1, _newCellNum - 1] = default(T);			
		}
	}

	public T this[int _linearCellNo]{		
		get{return Datas[_linearCellNo];}
		set{Datas [_linearCellNo] = value;}			
	}
	/// <summary>
	/// An out-of-range layer or cell reads as default(T) instead of throwing.
	/// </summary>
	public T this[int _layerNo, int _cellNo]{
		get{
			int layerNoTmp = _layerNo + 1;
			if (accumulativeLayerSizes.Count <= layerNoTmp) {				
				return default(T);
			}
			int cellNoTmp = _cellNo;
			if (accumulativeLayerSizes [layerNoTmp] - accumulativeLayerSizes [layerNoTmp - 1] <= cellNoTmp) {				
				return default(T);
			}
			return datas [accumulativeLayerSizes [layerNoTmp - 1] + cellNoTmp];
		}
		// Adds empty layers until the target exists, so writing to layer 3 of a one-layer list
		// creates empty layers 1 and 2.
		set{			
			int layerNoTmp = _layerNo + 1;
			while(accumulativeLayerSizes.Count < layerNoTmp + 1){				
				accumulativeLayerSizes.Add (accumulativeLayerSizes [accumulativeLayerSizes.Count-1]);
			}
			int cellNoTmp = _cellNo;
			int addCellNum = 0;
			// The target is the last layer, so new cells can go on the end of datas.
			if (accumulativeLayerSizes.Count == layerNoTmp + 1) {				
				if (accumulativeLayerSizes [layerNoTmp] - accumulativeLayerSizes [layerNoTmp - 1] <= cellNoTmp) {
					// Every missing slot up to the target gets the same value, not only the target
					// cell. E.g. a 2-cell layer written at cell 4 appends three copies.
					addCellNum = cellNoTmp - (accumulativeLayerSizes [layerNoTmp] -  accumulativeLayerSizes [layerNoTmp - 1]) + 1;
					for(int i = 0; i < addCellNum; i++){
						datas.Add (value);
					}
				} else {
					datas [accumulativeLayerSizes [layerNoTmp-1] + cellNoTmp] = value;
				}
			}else {
				if (accumulativeLayerSizes [layerNoTmp] - accumulativeLayerSizes [layerNoTmp - 1] <= cellNoTmp) {
					addCellNum = cellNoTmp - (accumulativeLayerSizes [layerNoTmp] -  accumulativeLayerSizes [layerNoTmp - 1]) + 1;								
					for(int i = 0; i < addCellNum; i++){
						// An inner layer grows by inserting at its end offset, pushing later
						// layers' data right.
						datas.Insert(accumulativeLayerSizes [layerNoTmp], value);
					}
				} else {
					datas [accumulativeLayerSizes [layerNoTmp-1] + cellNoTmp] = value;
				}											
			}
			// Raises the end totals of this layer and all later ones by the cells added, keeping
			// the offsets in line with datas.
			for (int i = layerNoTmp; i < accumulativeLayerSizes.Count; i++) {
				accumulativeLayerSizes [i] += addCellNum;
			}			
		}
	}

	/// <summary>
	/// Converts the zero-based layer to the numbering SetCellNum expects.
	/// </summary>
	public void AcceptSetCellNum(int _layerNo, int _newCellNum){
		SetCellNum (_layerNo + 1, _newCellNum);
	}

	public void AcceptLayerAddCell(int _layerNo, T _cellContent){
		// Appends at the layer's current length; the layer must already exist, since counting its
		// cells reads its totals first.
		this[_layerNo, RetrieveCellNum (_layerNo + 1)] = _cellContent;
	}

	public void AcceptRemoveAllAnims (){
		// Keeps only the leading 0, which also removes all of datas.
		SetLayerNum (1);
	}

	public T GetLinearCell(int _linearCellNo){
		return Datas[_linearCellNo];
	}
}
