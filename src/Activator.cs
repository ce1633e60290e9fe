/*
 * Tracks when a switch is on across game time, keeping active ticks in a TimeSet plus an optional
 * tick from which it is forced on. ActivateAt applies the mode read from the level data: Normal
 * marks one tick, OneOff forces the switch on from that tick onward, and Timed marks a span.
 * Activations at or before blocktime are dropped, and every query checks the forced-on tick before
 * the TimeSet.
 */
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways {
	
	class Activator : GameObject {

		protected enum SwitchType {
			Normal = 0, OneOff = 1, Timed = 2
		}
		protected SwitchType switchtype;
		private int param1;

		private TimeSet activetimes;
		private int blocktime;	// The game time before which the switch should be unaffected by gateways
		private TimeSet hittimes;

		/// <summary>
		/// Null means not forced on; otherwise it is the earliest tick from which the switch
		/// reports active.
		/// </summary>
		private int? alwaysontime = null;

		public Activator(System.IO.BinaryReader reader) : base(reader) {
			activetimes = new TimeSet();
			switchtype = (SwitchType) reader.ReadInt32();
			param1 = reader.ReadInt32();
			hittimes = new TimeSet();
		}

		public override void Reset() {
			activetimes = new TimeSet();
			hittimes = new TimeSet();
			base.Reset();
		}

		public bool AlwaysOn {
			get {
				return alwaysontime != null;
			}
			set {
				if (value) alwaysontime = 0;
				else alwaysontime = null;
			}
		}

		public void ActivateAt(int time) {
			if (switchtype == SwitchType.Normal) SetActive(time);
			if (switchtype == SwitchType.OneOff) ForceOn(time);
			// The span ends at the current game time plus param1, not at time plus param1: time
			// 90, gametime 100 and param1 50 give 90 to 150.
			if (switchtype == SwitchType.Timed) SetActiveRange(time, Global.gametime + param1);
		}

		public void ForceOn(int time) {
			// Only an earlier tick replaces the stored one, so the earliest hit wins and SwitchHit
			// is reported each time it moves back.
			if (alwaysontime == null || time < alwaysontime.Value) {
				alwaysontime = time;
				GameProgress.SaveGame.SwitchHit(id);
			}
		}

		private void SetActive(int time) {
			if (time > blocktime) activetimes.AddValue(time);
		}

		private void SetActiveRange(int time0, int time1) {
			if (time1 > blocktime) {
				// Clips the span's start to the block time, so blocktime 100 and span 80 to 150
				// give 100 to 150.
				if (time0 < blocktime) time0 = blocktime;
				activetimes.AddRange(time0, time1);
			}
		}

		public bool IsActive(int time) {
			if (alwaysontime != null && time >= alwaysontime.Value) return true;
			return activetimes.IsSet(time);
		}

		public int? LastActive(int time) {
			if (alwaysontime != null && time >= alwaysontime.Value) return time;
			return activetimes.LastActive(time);
		}

		public int LastInactive(int time) {
			// While forced on, the last inactive tick is the one just before forcing began.
			if (alwaysontime != null && time >= alwaysontime.Value) return alwaysontime.Value-1;
			return activetimes.LastInactive(time);
		}

		public void BlockActionsBefore(int time) {
			if (blocktime < time) {
				blocktime = time;
			}
		}
	}
}
