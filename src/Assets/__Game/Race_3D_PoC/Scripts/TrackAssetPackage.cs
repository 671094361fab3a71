using UnityEngine;
using MiniJSON;

/// <summary>
/// Holds no state; Start and Update are empty.
/// </summary>
public class TrackAssetPackage : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}
}
