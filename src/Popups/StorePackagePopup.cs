using UnityEngine;
using UnityEngine.UI;


using Twitchy.Localization;

/// <summary>
/// Confirm popup that holds one store package cell.
/// </summary>
public class StorePackagePopup : ConfirmPopup 
{
    // The target store package that would be displayed
    private StorePackageCell packageCell;

    public void SetPackage(StorePackageCell inputPackage)
    {
        
    }
}
