/*
 * Shows one car's name, six numeric stats and a six-axis ability graph, and can overlay a second
 * car's grades on a separate graph. Callers pass a name plus a CarSpecs, or a RaceCarData that is
 * turned into CarSpecs with PartsDataManager.RaceStaticFactors, through Set or
 * AcceptDisplayValues. These store the name and specs in fields and call Refresh, which redraws
 * the texts and graphs. SetCompareValues only stores the second car, so the comparison graph
 * appears on the next refresh, and DisableCompare hides it. When a name input field is wired,
 * finishing an edit forwards the new text through OnCarNameEdited.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class SelectCarPanel_CarDataDisplay : MonoBehaviour
{
    /// <summary>
    /// Every stat that Refresh shows is read from this spec set, so it must be assigned before
    /// Refresh runs.
    /// </summary>
    [SerializeField] protected CarSpecs car;
    /// <summary>
    /// Read only while compareValue is true, to fill diffAbilityGraph.
    /// </summary>
    [SerializeField] protected CarSpecs compareCar;
    protected string carName;
    [SerializeField] protected InputField carNameInputField;
    [SerializeField] protected Text carNameValueText;
    /// <summary>
    /// Needs at least six entries, filled in this order: speed, drive force, weight, total
    /// anti-res, stability, downforce.
    /// </summary>
    [SerializeField] protected Text[] carDataValueTextAry;
    [SerializeField] protected AbilityGraph abilityGraph;
    [SerializeField] protected AbilityGraph diffAbilityGraph;
    /// <summary>
    /// Set by SetCompareValues and cleared by DisableCompare; Refresh draws the comparison graph
    /// only while it is true.
    /// </summary>
    bool compareValue = false;

    /// <summary>
    /// Receives the text of the name input field when an edit ends; with no subscriber the edit is
    /// ignored here.
    /// </summary>
    public Action<string> OnCarNameEdited;

    /// <summary>
    /// Pairs with OnDisable so that toggling the object on and off does not stack duplicate
    /// end-edit handlers.
    /// </summary>
    void OnEnable(){
        if (carNameInputField != null) {
            carNameInputField.onEndEdit.AddListener(HandleOnEndEditName);
        }
    }

    void OnDisable() {
        if (carNameInputField != null) 
        {
            carNameInputField.onEndEdit.RemoveListener(HandleOnEndEditName);
        }
    }


    /// <summary>
    /// Updates only the name label and leaves the stats alone; the plain text is used only when no
    /// input field is assigned, so one of the two must be wired.
    /// </summary>
    public void SetCarName(string carname)
    {
        carName = carname;
        if(carNameInputField == null){
            carNameValueText.text = carName;
        }else{
            carNameInputField.text = carName;
        }
    }

	/// <summary>
	/// Texts show integer values; every stat except speed is floored first, so a drive force of
	/// 152.9 is shown as "152". Graph axes 0 to 5 take grades from GetCarAbilityGrade, and the axis
	/// order matches the text order.
	/// </summary>
	protected void Refresh()
	{
		//setup text
        if(carNameInputField == null){
            carNameValueText.text = carName;
        }else{
            carNameInputField.text = carName;
        }

        carDataValueTextAry[0].text = car.CarSpeed().ToString();
        carDataValueTextAry[1].text = Mathf.FloorToInt(car.CarDriveForce()).ToString();
        carDataValueTextAry[2].text = Mathf.FloorToInt(car.CarWeight()).ToString();
        carDataValueTextAry[3].text = Mathf.FloorToInt(car.CarTotalAntiRes()).ToString();
        // Cast to float because Mathf.FloorToInt takes a float.
        carDataValueTextAry[4].text = Mathf.FloorToInt((float)car.CarStability()).ToString();
        carDataValueTextAry[5].text = Mathf.FloorToInt((float)car.CarDownForce()).ToString();

        //Ability graph
        abilityGraph.SetAbilityValues(0, GameDataManager.PartsDataManager.GetCarAbilityGrade(PartsDataManager.CarAbility.Speed, car.CarSpeed()));
        abilityGraph.SetAbilityValues(1, GameDataManager.PartsDataManager.GetCarAbilityGrade(PartsDataManager.CarAbility.Torque, car.CarDriveForce()));
        if (car.CarWeight() != 0)
        {
            abilityGraph.SetAbilityValues(2, GameDataManager.PartsDataManager.GetCarAbilityGrade(PartsDataManager.CarAbility.Weight, car.CarWeight()));
        }
        else
        {
            abilityGraph.SetAbilityValues(2, 0);
        }
        if (car.CarTotalAntiRes() != 0)
        {
            abilityGraph.SetAbilityValues(3, GameDataManager.PartsDataManager.GetCarAbilityGrade(PartsDataManager.CarAbility.AntiResiset, car.CarTotalAntiRes()));
        }
        else
        {
            abilityGraph.SetAbilityValues(3, 0);
        }
        abilityGraph.SetAbilityValues(4, GameDataManager.PartsDataManager.GetCarAbilityGrade(PartsDataManager.CarAbility.Stability, car.CarStability()));
        abilityGraph.SetAbilityValues(5, GameDataManager.PartsDataManager.GetCarAbilityGrade(PartsDataManager.CarAbility.DownForce, car.CarDownForce()));


        // The comparison graph is only switched on here, and only DisableCompare switches it off.
        // It uses the same six axes and zero rules as the main graph.
        if (compareValue) {
            diffAbilityGraph.gameObject.SetActive (true);
            diffAbilityGraph.SetAbilityValues(0, GameDataManager.PartsDataManager.GetCarAbilityGrade(PartsDataManager.CarAbility.Speed, compareCar.CarSpeed()));
            diffAbilityGraph.SetAbilityValues(1, GameDataManager.PartsDataManager.GetCarAbilityGrade(PartsDataManager.CarAbility.Torque, compareCar.CarDriveForce()));
            if (compareCar.CarWeight() != 0)
            {
                diffAbilityGraph.SetAbilityValues(2, GameDataManager.PartsDataManager.GetCarAbilityGrade(PartsDataManager.CarAbility.Weight, compareCar.CarWeight()));
            }
            else
            {
                diffAbilityGraph.SetAbilityValues(2, 0);
            }
            if (compareCar.CarTotalAntiRes() != 0)
            {
                diffAbilityGraph.SetAbilityValues(3, GameDataManager.PartsDataManager.GetCarAbilityGrade(PartsDataManager.CarAbility.AntiResiset, compareCar.CarTotalAntiRes()));
            }
            else
            {
                diffAbilityGraph.SetAbilityValues(3, 0);
            }
            diffAbilityGraph.SetAbilityValues(4, GameDataManager.PartsDataManager.GetCarAbilityGrade(PartsDataManager.CarAbility.Stability, compareCar.CarStability()));
            diffAbilityGraph.SetAbilityValues(5, GameDataManager.PartsDataManager.GetCarAbilityGrade(PartsDataManager.CarAbility.DownForce, compareCar.CarDownForce()));
        }

	}

	/// <summary>
	/// Sets the car data value.
	/// </summary>
	/// <param name="_carSpecs">Car specs.</param>
	protected void DisplayCarDataValue(string name, CarSpecs _carSpecs)
	{
		// The name is stored before the specs, and Refresh then redraws both.
		this.carName = name;
		this.car = _carSpecs;

		Refresh();

	}
	/// <summary>
	/// Public entry that takes a ready-made CarSpecs.
	/// </summary>
	public void AcceptDisplayValues(string name, CarSpecs _carSpecs){
		DisplayCarDataValue(name, _carSpecs);
	}
	/// <summary>
	/// The displayed numbers depend on RaceStaticFactors as well as on the car's own data.
	/// </summary>
	public void AcceptDisplayValues(RaceCarData carData)
	{
		CarSpecs carSpecs = new CarSpecs(carData, GameDataManager.PartsDataManager.RaceStaticFactors);
		DisplayCarDataValue(carData.Name,carSpecs);
	}
    /// <summary>
    /// Does not redraw; call AcceptRefresh or one of the Set overloads afterwards to show the
    /// comparison.
    /// </summary>
    public void SetCompareValues(RaceCarData carData)
    {
       compareCar = new CarSpecs(carData, GameDataManager.PartsDataManager.RaceStaticFactors);
       compareValue = true;
       
    }
    /// <summary>
    /// Hides the comparison graph at once, without a refresh.
    /// </summary>
    public void DisableCompare()
    {
        compareValue = false;
        diffAbilityGraph.gameObject.SetActive(false);
    }

	/// <summary>
	/// Same work as AcceptDisplayValues(RaceCarData), through Set(string, CarSpecs).
	/// </summary>
	public void Set(RaceCarData carData)
	{
		CarSpecs carSpecs = new CarSpecs(carData, GameDataManager.PartsDataManager.RaceStaticFactors);
		Set(carData.Name, carSpecs);

	}
	public void Set(string _name, CarSpecs _carSpecs){
		this.car = _carSpecs;
		this.carName = _name;

		Refresh();
	}

    /// <summary>
    /// Redraws from the stored car, for example right after SetCompareValues.
    /// </summary>
    public void AcceptRefresh()
    {
        Refresh();

    }

	/// <summary>
	/// Expects carNameInputField to be assigned.
	/// </summary>
	public void SetCarNameEditActive(bool isActive)
	{
		carNameInputField.gameObject.SetActive(isActive);
	}

     /// <summary>
     /// Subscribed in OnEnable to the input field's end-edit event.
     /// </summary>
     void HandleOnEndEditName (string newName)
    {
        if (OnCarNameEdited != null)
            OnCarNameEdited(newName);
    }
}
