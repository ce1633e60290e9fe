/*
 * Gives every object kind an explicit int value, so each kind keeps its number if members are
 * reordered; Null (30) comes after the last real kind.
 */
namespace Gateways
{
	public enum ObjectType : int
	{
		BlockSwitch = 0,
		LaserSwitch = 1,
		Door = 2,
		Platform = 3,
		Laser = 4,
		Enemy = 5,
		Barrier = 6,
		PowerUp = 7,
		WallLight = 8,
		StripLight = 9,
		LightSwitch = 10,
		SavePoint = 11,
		HelpPoint = 12,
		Orb = 13,
		Vent = 14,
		DryIce = 15,
		Projector = 16,
		Leak = 17,
		Monitor = 18,
		TouchSwitch = 19,
		SwingingLight = 20,
		Sparks = 21,
		Machine = 22,
		PermaGate = 23,
		Player = 24,
		Torch = 25,
		Mirror = 26,
		Tutorial = 27,
		HelpPointBox = 28,
		LightSwitchPuzzle = 29,
		Null = 30
	}
}
