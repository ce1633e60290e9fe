using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways
{

	/// <summary>
	/// An object driven by sets of activators: it is active when every entry in at least one set
	/// matches, optionally inverted overall.
	/// </summary>
	class Activated : GameObject
	{

		public Activated()
		{
			activators = new List<List<ActivatedObj>>();
		}

		public Activated(BinaryReader reader) : base(reader)
		{
			int setcount = reader.ReadInt32();
			activators = new List<List<ActivatedObj>>(setcount);
			for(int i=0; i<setcount; i++)
			{
				int inner = reader.ReadInt32();
				List<ActivatedObj> list = new List<ActivatedObj>(inner);
				for(int j=0; j<inner; j++)
				{
					// Links are stored by id only; FindActivators must run after all objects exist
					// to fill in obj.
					ActivatedObj obj = new ActivatedObj(null);
					obj.id = reader.ReadInt32();
					obj.inverse = reader.ReadBoolean();
					list.Add(obj);
				}
				activators.Add(list);
			}

			inverse = reader.ReadBoolean();
		}

		public void FindActivators()
		{
			for(int i=0; i<activators.Count; i++)
			{
				for(int j=0; j<activators[i].Count; j++)
				{
					ActivatedObj obj = activators[i][j];
					obj.obj = Objects.GetId(obj.id) as Activator;
				}
			}
		}

		public Activator Activator
		{
			set {
				List<ActivatedObj> list = new List<ActivatedObj>();
				list.Add(new ActivatedObj(value));
				activators.Add(list);
			}
		}

		public bool IsActive(int time)
		{
			// The overall inverse swaps the active and inactive queries, so callers always see the
			// inverted view.
			return inverse ? !IsActiveInt(time) : IsActiveInt(time);
		}

		protected int? LastInactive(int time)
		{
			return inverse ? LastActiveInt(time) : LastInactiveInt(time);
		}

		protected int? LastActive(int time)
		{
			return inverse ? LastInactiveInt(time) : LastActiveInt(time);
		}

		private bool IsActiveInt(int time)
		{
			// If it has no activators then it's always active
			if(activators.Count == 0) return true;

			// Check for one complete set of active objects
			for(int i=0; i<activators.Count; i++)
			{
				// Check inner sets, all must be active
				bool active = true;
				for(int j=0; j<activators[i].Count; j++)
				{
					if(activators[i][j].inverse)
					{
						// Need it inactive
						if(activators[i][j].obj.IsActive(time)) active = false;
					}
					else
					{
						// Need it active
						if(!activators[i][j].obj.IsActive(time)) active = false;
					}
				}

				// One complete active set, return true
				if(active) return true;
			}

			// No sets are active
			return false;
		}

		/// <summary>
		/// Works back from time until a moment when this object is inactive, recursing while the
		/// candidate time is still active.
		/// </summary>
		private int? LastInactiveInt(int time)
		{
			int result = time;

			// Times at or below zero, or no activators, report 0 as the last inactive time.
			if(activators.Count == 0 || time <= 0)
			{
				// Always active, there is no last inactive time
				return 0;
			}
			else
			{
				// Find when the last deactivator will deactivate
				for(int i=0; i<activators.Count; i++)
				{
					// Find when the last input will be active
					int complete = -1;
					for(int j=0; j<activators[i].Count; j++)
					{
						// Find when this object last had an input match us
						int input;
						if(activators[i][j].inverse)
						{
							int? inp = activators[i][j].obj.LastActive(time);
							input = inp != null ? inp.Value : 0;
						}
						else
						{
							input = activators[i][j].obj.LastInactive(time);
						}

						if(input > complete) complete = input;
					}

					// Is this the earliest time when all inputs were active?
					if(complete < result) result = complete;
				}

				// At the time found are we still active?
				if(!IsActiveInt(result))
				{
					return result;
				}
				else
				{
					// We're still active, keep going back further
					return LastInactiveInt(result);
				}
			}
		}

		/// <summary>
		/// Returns null when some set has an input that was never active, meaning the set never
		/// made this object active.
		/// </summary>
		private int? LastActiveInt(int time)
		{
			int? result = null;

			// Find when each set requires us to be active
			for(int i=0; i<activators.Count; i++)
			{
				// Find when we are last active
				int? settime = time;
				for(int j=0; j<activators[i].Count; j++)
				{
					// Find when this object last had an input match us
					int? input;
					if(activators[i][j].inverse)
					{
						input = activators[i][j].obj.LastInactive(time);
					}
					else
					{
						input = activators[i][j].obj.LastActive(time);
					}

					// Is there any object that hasn't been active?
					if(input == null)
					{
						settime = null;
						break;
					}

					// Find earliest time when we're active
					if(input.Value < settime.Value)
					{
						settime = input.Value;
					}
				}

				// Check this time, there may be later time
				if(settime != null && !IsActiveInt(settime.Value))
				{
					// The earliest input time may still be inactive for this object, so search
					// earlier from there.
					settime = LastActiveInt(settime.Value);
				}

				// Get the last set that uses us
				if(settime != null)
				{
					if(result == null || settime.Value > result.Value)
					{
						result = settime.Value;
					}
				}
			}

			return result;
		}

		protected void BlockActionsBefore(int time)
		{
			for(int i=0; i<activators.Count; i++)
			{
				for(int j=0; j<activators[i].Count; j++)
				{
					activators[i][j].obj.BlockActionsBefore(time);
				}
			}
		}

		protected class ActivatedObj
		{
			public int id;
			public Activator obj;
			public bool inverse;
			public ActivatedObj(Activator obj)
			{
				this.obj = obj;
			}
		}

		protected List<List<ActivatedObj>> activators;
		protected bool inverse;
	}

}
