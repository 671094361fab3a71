/// <summary>
/// Player info bar: indices of its valueAry texts, interfaces and buttonList buttons.
/// </summary>
public partial class PlayerInfoBar
{
	public enum e_Value
	{
		PlayerName,
		Level,
		MiniLevel,
		Exp,
		Coin,
		MiniCoin,
		Gem,
		MiniGem,
		Energy,
		MiniEnergy,
		ReplenishTime,
		MiniReplenishTime,
		LoaderText,
	}

	public enum e_Interface
	{
		Stamina,
		MiniStamina,
		StaminaLeftTimer,
		MiniStaminaLeftTimer,
	}

	public enum PlayerInfoBtn
	{
		AVATAR,
		COIN,
		DIAMOND,
	}
}
