namespace LogicalClasses
{
    /// <summary>
    /// A car of a player as the car lists show it: its id, its name and its six ability values
    /// (indexed by PartsDataManager.CarAbility: speed, torque, weight, anti-resistance, stability, down force).
    /// </summary>
    public class CarData
    {
        public string Id;
        public string Name;
        public float[] Abilities;

        public CarData(string id, float speed, float torque, float weight, float antiResistance, float stability, float downForce, string name)
        {
            Id = id;
            Name = name;
            Abilities = new float[] { speed, torque, weight, antiResistance, stability, downForce };
        }
    }
}
