/*
 * Tracks the time-travel gateway's lifetime and finds a valid place for a gate being aimed.
 * GatewayPlaced turns time travel on, and Update expires the time-travel gates against
 * Global.gametime and turns it off once both are gone. GetGateAim tries positions along the gate's
 * direction, nearest the aim point first. A position is kept only if the map accepts it, no solid
 * object overlaps it and no other gate clashes with it.
 */
namespace Gateways
{
	static class GatewayChecker
	{
		/// <summary>
		/// Offsets tried in order, moving outward from the centre and alternating sides. GetGateAim
		/// reads length*2-3 entries, so length must be at most 6 to stay inside the nine entries.
		/// </summary>
		static int[] checkdiff = { 0, -1, 1, -2, 2, -3, 3, -4, 4 };

		//Called when gateway is placed, causing side effects
		public static void GatewayPlaced(GateSelector.Type type, int id)
		{
			// Only the first time-travel gate (id 0) starts time travel; placing the second gate
			// changes nothing here.
			if (type == GateSelector.Type.TimeTravel)
			{
				if (id == 0)
				{
					Global.timetravel = true;
					TimeBar.Active = true;
				}
			}
		}

		public static void Update()
		{
			if (Global.timetravel)
			{
				Gateway timegateway = Gateway.list[(int)GateSelector.Type.TimeTravel];

				//Full
				if (timegateway.gates[0] != null && timegateway.gates[1] != null)
				{
					// The pair expires after the gap between the two gates has passed again beyond
					// the second one: t0=100 and t1=150 clear both at gametime 200.
					if (Global.gametime >= 2 * timegateway.gates[1].Time.Value - timegateway.gates[0].Time.Value)
					{
						timegateway.gates[0] = null;
						timegateway.gates[1] = null;
					}
				}

				//Only one gateway
				if (timegateway.gates[0] != null && timegateway.gates[1] == null)
				{
					// A lone first gate lasts TimeSlipLength after its own time.
					if (Global.gametime >= timegateway.gates[0].Time.Value + GameProgress.SaveGame.TimeSlipLength)
					{
						timegateway.gates[0] = null;
					}
				}

				//None
				if (timegateway.gates[0] == null && timegateway.gates[1] == null)
				{
					// This check runs after the two above, so a pair cleared in this same call
					// also ends time travel at once.
					Global.timetravel = false;
					TimeBar.Active = false;
				}
			}
		}

		public static Gate GetGateAim(Vector newaimpos, Direction gatedirn, int length, int gateid)
		{
			// Moves the start back by half of (length-1) steps, using the same 16-bit shift as the
			// offsets; for length 3 that is one step back.
			Global.MoveInDirn(gatedirn, ref newaimpos.x, ref newaimpos.y, -(length-1 << 16) / 2);
			Gate found = null;
			Map.ValidGatePosFlags ret = Map.ValidGatePosFlags.None;

			// Once a valid position is found, ret is Valid and later offsets are skipped, so the
			// first valid offset in checkdiff order wins.
			for (int i = 0; i < length * 2 - 3; i++)
			{
				if (ret != Map.ValidGatePosFlags.Valid)
				{
					Vector testpos = newaimpos;
					Global.MoveInDirn(gatedirn, ref testpos.x, ref testpos.y, checkdiff[i] << 16);

					//Is this position possible?
					Gate testgate = new Gate(testpos.MainX, testpos.MainY, gatedirn, length);
					Map.ValidGatePosFlags result = Global.Map.ValidGatePosition(testgate);

					if (result == Map.ValidGatePosFlags.Valid && !GateBlocked(testgate) && !GateClashes(testgate, gateid))
					{
						found = testgate;
						ret = result;
					}
				}
			}

			// A time-travel gate is stamped with the game time at which it was aimed, which Update
			// later uses to expire it.
			if (GateSelector.Selected == (int)GateSelector.Type.TimeTravel && found != null)
				found.Time = Global.gametime;

			return found;
		}

		/// <summary>
		/// True if the gate overlaps the box from Pos to Pos+Size of any object in the solid list.
		/// </summary>
		static bool GateBlocked(Gate testgate)
		{
			for (System.Collections.Generic.LinkedListNode<GameObject> obj = Objects.solid.First; obj != null; obj = obj.Next)
			{
				if(testgate.Hit(obj.Value.Pos, obj.Value.Pos + obj.Value.Size, false, false))
					return true;
			}

			return false;
		}

		//Makes sure gates don't overlap
		static bool GateClashes(Gate testgate, int testgateid)
		{
			// Returns true when the gate clashes with a gateway.
			bool noclash = true;

			//Gate 3
			if (GateSelector.Selected == (int)GateSelector.Type.TimeTravel) //Gate 3
			{
				// For the time-travel gateway, an occupied slot counts as a clash, and gate 1
				// cannot be placed before gate 0 exists.
				if (Gateway.list[GateSelector.Selected].gates[testgateid] != null)
					return true;

				if (testgateid == 1)
					if (Gateway.list[GateSelector.Selected].gates[0] == null)
						return true;
			}

			//Normal gates
			for (int j=0; j<Gateway.list.Count; j++)
			{
				Gateway gate = Gateway.list[j];

				for (int k = 0; k < 2; k++)
				{
					// Skips the slot being placed, so moving an existing gate is not blocked by
					// its own old position.
					if (!(j == GateSelector.Selected && k == testgateid))
					{
						if (gate.gates[k] != null)
						{
							if (gate.gates[k].CheckGateClash(testgate))
								noclash = false;
						}
					}
				}
			}

			// The loop has no early exit, and one clash from any other gate is enough to return
			// true.
			return !noclash;
		}
	}
}
