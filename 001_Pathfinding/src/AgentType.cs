/// <summary>
/// Agent kinds with explicit values 0 to 12, usable as integers.
/// </summary>
public enum AgentType {
	Grunt		= 0,
	Flame		= 1,
	Mortar		= 2,
	Rocket		= 3,
	Freeze		= 4,
	Laser		= 5,
	Medic		= 6,
	Runner		= 7,
	Sapper		= 8,
	Grenade		= 9,
	Boss		= 10,
	Sniper		= 11,
	Shield		= 12
}
