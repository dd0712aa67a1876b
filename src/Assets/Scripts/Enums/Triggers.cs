public enum TriggerIcon {
	/// <summary>
	/// None is 0, so an unset TriggerIcon means no icon; inserting a member renumbers every later
	/// one.
	/// </summary>
	None,
	Soul,
	DoubleSoul,
	Book,
	Wind,
	Bag,
	Door,
	Gate,
	Shot,
	Bar,
	Standby,
	Choice,
	LoneStandby, //Cannot be used if stock already has any Standby icons. If you choose to use this card, discard a Standby card and Standby this one.
	LoneWind, //Cannot be used if stock already has any Wind icons. If you choose to use this card, discard a Wind card and set this one.
	LoneGate, //Cannot be used if stock already has any Gate icons. If you choose to use this card, discard a Gate card and set this one.
	LoneShot //Cannot be used if stock already has any Shot icons. If you choose to use this card, discard a Shot card and set this one.
}
