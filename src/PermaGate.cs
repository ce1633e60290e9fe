/*
 * A linked pair of fixed gateway points. Each PermaGate reads its partner's id, a gate tile
 * position and a facing from the level data, and looks the partner up by id whenever it needs it.
 * While the player stands near either member of an enabled pair, Update opens gates for both
 * members and clears them once the player leaves. Interact enables an activated pair, and
 * RenderMap draws a connecting ribbon between the two on the map.
 */
using System;
using System.Text;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways
{
	class PermaGate : Interactable
	{
		public PermaGate(BinaryReader reader)
			:base(reader)
		{
			// The fields follow the base object data in this order. The gate position is in whole
			// tiles and is shifted into 16.16 fixed point where it is used.
			otherid = reader.ReadInt32();
			activated = reader.ReadBoolean();
			gatewayid = reader.ReadInt32();
			gatepos.x = reader.ReadInt32();
			gatepos.y = reader.ReadInt32();
			gatedirn = (Direction)reader.ReadInt32();

			info[0].tex = ContentStore.Objects.permagate[0];
			info[0].size = new Vector(0x8000, 0x8000);
			flags |= Flags.ShowOnMap;

			Init();
		}

		void CreateVertices()
		{
			// Builds a ribbon 4 units wide in three quads: a cap at this gate using the texture's
			// top-left quarter, a stretched middle using its right half, and a cap at the partner
			// using its bottom-left quarter. Each cap is 4 units long.
			PermaGate other = OtherPermaGate;

			verts = new VertexPositionTexture[6 * 3];
			Vector p, np;
			p = new Vector(gatepos.x << 16, gatepos.y << 16);
			np = new Vector(other.gatepos.x << 16, other.gatepos.y << 16);

			// Each end is pushed 2 units out of its gate along the gate's facing, and then the
			// line is lengthened 2 units past each end.
			p = p.MoveInDirection(gatedirn, 0x20000);
			np = np.MoveInDirection(other.gatedirn, 0x20000);

			float angle;
			angle = (np - p).Angle();

			p -= Global.AngleDistToVector(angle, 0x20000);
			np += Global.AngleDistToVector(angle, 0x20000);

			Vector p1, p2, p3, p4, p5, p6, p7, p8;

			p1 = p + Global.AngleDistToVector(angle - MathHelper.PiOver2, 0x20000);
			p2 = p + Global.AngleDistToVector(angle + MathHelper.PiOver2, 0x20000);
			p3 = np + Global.AngleDistToVector(angle - MathHelper.PiOver2, 0x20000);
			p4 = np + Global.AngleDistToVector(angle + MathHelper.PiOver2, 0x20000);

			p5 = p1 + Global.AngleDistToVector(angle, 0x20000 * 2);
			p6 = p2 + Global.AngleDistToVector(angle, 0x20000 * 2);
			p7 = p3 - Global.AngleDistToVector(angle, 0x20000 * 2);
			p8 = p4 - Global.AngleDistToVector(angle, 0x20000 * 2);

			verts[0] = new VertexPositionTexture(p2.Convert, new Vector2(0.5f, 0));
			verts[1] = new VertexPositionTexture(p1.Convert, new Vector2(0, 0));
			verts[2] = new VertexPositionTexture(p5.Convert, new Vector2(0, 0.5f));
			verts[3] = new VertexPositionTexture(p2.Convert, new Vector2(0.5f, 0));
			verts[4] = new VertexPositionTexture(p5.Convert, new Vector2(0, 0.5f));
			verts[5] = new VertexPositionTexture(p6.Convert, new Vector2(0.5f, 0.5f));

			verts[6] = new VertexPositionTexture(p6.Convert, new Vector2(1, 0));
			verts[7] = new VertexPositionTexture(p5.Convert, new Vector2(0.5f, 0));
			verts[8] = new VertexPositionTexture(p7.Convert, new Vector2(0.5f, 1));
			verts[9] = new VertexPositionTexture(p6.Convert, new Vector2(1, 0));
			verts[10] = new VertexPositionTexture(p7.Convert, new Vector2(0.5f, 1));
			verts[11] = new VertexPositionTexture(p8.Convert, new Vector2(1, 1));

			verts[12] = new VertexPositionTexture(p8.Convert, new Vector2(0.5f, 0.5f));
			verts[13] = new VertexPositionTexture(p7.Convert, new Vector2(0, 0.5f));
			verts[14] = new VertexPositionTexture(p3.Convert, new Vector2(0, 1));
			verts[15] = new VertexPositionTexture(p8.Convert, new Vector2(0.5f, 0.5f));
			verts[16] = new VertexPositionTexture(p3.Convert, new Vector2(0, 1));
			verts[17] = new VertexPositionTexture(p4.Convert, new Vector2(0.5f, 1));
		}

		public override GameObject.UpdateAction Update()
		{
			PermaGate other = OtherPermaGate;

			int texframe = 0;
			bool activeness = IsGatewayActive || other.IsGatewayActive;
			if(activeness)
				texframe = 1 + ((Global.gametime / 8) % 6);
			info[0].tex = ContentStore.Objects.permagate[texframe];

			// Both gates open together, each in its own slot, the first time activeness is seen,
			// and then the inactive objects are refreshed. Leaving clears both slots.
			if(Gateway.gates[GateId] == null)
				if(activeness)
				{
					ActivateGateway();
					other.ActivateGateway();
					Objects.UpdateAllInactiveObjects();
				}

			if(Gateway.gates[GateId] != null && !activeness)
			{
				Gateway.SetGate(null, 0);
				Gateway.SetGate(null, 1);
			}

			return UpdateAction.None;
		}

		void ActivateGateway()
		{
			Gate gate = new Gate(gatepos.x, gatepos.y, gatedirn, 4);
			Gateway.SetGate(gate, GateId);
		}

		bool IsGatewayActive
		{
			get
			{
				int xdist, ydist;
				// Within 45° of a view angle of 0 or π, the half-extents are 1.5 across and 1
				// down; otherwise they are swapped. Both are then scaled by the player's scale,
				// and a gate that is not enabled never counts.
				if(Math.Abs(MathHelper.WrapAngle(Objects.player.Mapping.Angle)) < 0.25f * (float)Math.PI ||
					Math.Abs(MathHelper.WrapAngle(Objects.player.Mapping.Angle - (float)Math.PI)) < 0.25f * (float)Math.PI)
				{
					xdist = 3 * 0x8000; // 1.5
					ydist = 2 * 0x8000; // 1
				}
				else
				{
					xdist = 2 * 0x8000;
					ydist = 3 * 0x8000;
				}

				xdist = Global.LongMultiply(xdist, Objects.player.Scale);
				ydist = Global.LongMultiply(ydist, Objects.player.Scale);

				return Math.Abs(Objects.player.Centre.x - Centre.x) < xdist && Math.Abs(Objects.player.Centre.y - Centre.y) < ydist && enabled;
			}
		}

		public override void Render(SpriteBatch batch, Map.Mapping mapping, int time)
		{ 
			base.Render(batch, mapping, time);

			Gate gate = Gateway.gates[GateId];
			if(gate != null)
				AimViewHaze.RenderAim(mapping, gate, GetPos(new Vector(0x8000, 0x2000)));
		}

		public override void RenderMap(SpriteBatch batch, Map.Mapping mapping, int time, bool fore)
		{
			// Only the foreground pass draws the ribbon, and only for an activated, enabled pair.
			// Vertices are built on the first draw and cached, so the partner must exist by then.
			if(!fore || !activated || !enabled)
				return;

			if(verts == null)
				CreateVertices();

			batch.End();
			Global.graphics.GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
			ModelVertPosTex.Render(mapping, verts, ContentStore.Map.connectline);
			batch.Begin();
		}

		public override Action Interact(bool interacting)
		{
			// Only an activated gate that is not yet enabled responds. It cancels the gates in
			// use, enables both members and records both ids in the save.
			if(activated && !enabled)
			{
				GateSelector.CancelAllGates(false);

				Activate();
				OtherPermaGate.Activate();
				GameProgress.SaveGame.ActivatePermaGate(this.id);
				GameProgress.SaveGame.ActivatePermaGate(OtherPermaGate.id);
				Global.soundman.PlaySound("Gateway_Open");
			}

			return Action.None;
		}

		public void Activate()
		{
			enabled = true;
		}

		Gateway Gateway
		{
			get
			{
				return Gateway.list[4 + gatewayid];
			}
		}

		int GateId
		{
			get
			{
				// Activated gates use slot 0 of their Gateway entry; the others use slot 1.
				if(!activated)
					return 1;
				else
					return 0;
			}
		}

		PermaGate OtherPermaGate
		{
			get
			{
				return Objects.GetId(otherid) as PermaGate;
			}
		}

		int otherid;
		bool activated;
		int gatewayid;
		Vector gatepos;
		Direction gatedirn;
		bool enabled;

		VertexPositionTexture[] verts;
	}
}
