/*
 * Draws each frame by rendering the map, then recursively rendering what lies beyond every visible
 * gateway, each clipped by the stencil buffer to the screen region seen through that gate.
 * screenpoly, viewpoly and viewlist are indexed by curscreenpoly, the current nesting depth.
 * TrimToGateway raises it and builds the clipped polygon, DrawScene and RenderMap draw at that
 * depth, and CheckRenderGate lowers it again after the recursive draw returns. After the scene,
 * post effects are applied through an extra render target and the HUD is drawn on top. While
 * frozen, the last finished target is shown again. Update advances gateways, HUD counters and
 * screen effects once per tick.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;

namespace Gateways
{
    class MapRenderer
    {
        /// <summary>
        /// Per depth: poss[0]/angles[0] hold the first gate end and the gate's facing angle. [1]
        /// holds the second end and the sight ray through it, and [2] holds the first end and the
        /// sight ray through it. Deeper levels trim against these.
        /// </summary>
        private class View
        {
            public Vector2[] poss = new Vector2[3];
            public float[] angles = new float[3];
        }

        private class GateSort : IComparable
        {
            public Gateway gateway;
            public int gateid;
            private long dist;
            public GateSort(Gateway gateway, int gateid, Vector playpos)
            {
                this.gateway = gateway;
                this.gateid = gateid;
                Vector rel = gateway.gates[gateid].GetPos(true, true, false) - playpos;
                dist = rel.DistSquared();
            }

            /// <summary>
            /// Returns 1 when this gate is nearer, so List.Sort orders gates farthest first. For
            /// example, distances 1 and 5 sort as 5 then 1.
            /// </summary>
            public int CompareTo(object gateobj)
            {
                GateSort other = (GateSort)gateobj;
                if (other.dist == dist) return 0;
                if (other.dist > dist) return 1;
                return -1;
            }
        }

        private SpriteBatch batch;
        private BasicEffect effect;
        private List<List<Vector2>> screenpoly;
        private List<List<Vector2>> viewpoly;
        private List<View> viewlist;
        private int curscreenpoly;
        private Gateway throughgateway;
        private int throughgate;
        private DepthStencilState stencilwrite;
        private int orbdisplay;
        private VertexPositionColor[] gatewaypoly = new VertexPositionColor[64];
        private bool frozen;

        public MapRenderer()
        {
            batch = new SpriteBatch(Global.graphics.GraphicsDevice);
            effect = new BasicEffect(Global.graphics.GraphicsDevice);
            effect.TextureEnabled = false;
            effect.VertexColorEnabled = false;
            effect.LightingEnabled = false;

            // Twelve slots limit nesting, since DrawScene stops at depth 10 and TrimToGateway can
            // then fill slot 11.
            screenpoly = new List<List<Vector2>>(12);
            viewpoly = new List<List<Vector2>>(12);
            viewlist = new List<View>(12);
            for (int a = 0; a < 12; a++)
            {
                screenpoly.Add(new List<Vector2>(64));
                viewpoly.Add(new List<Vector2>(64));
                viewlist.Add(new View());
            }

            orbdisplay = GameProgress.SaveGame.OrbCount;

            // A Never test with Replace on fail writes 1 into the stencil for every covered pixel
            // while discarding the pixel itself, so only the mask is written.
            stencilwrite = new DepthStencilState();
            stencilwrite.DepthBufferEnable = false;
            stencilwrite.StencilEnable = true;
            stencilwrite.StencilFunction = CompareFunction.Never;
            stencilwrite.StencilFail = StencilOperation.Replace;
            stencilwrite.ReferenceStencil = 1;

            // Clears the current target so a frozen first frame shows black.
            RenderTarget2D rendertarget = RenderTargets.GetCurrent;
            Global.graphics.GraphicsDevice.SetRenderTarget(rendertarget);
            Global.graphics.GraphicsDevice.Clear(Color.Black);
            Global.graphics.GraphicsDevice.SetRenderTarget(null);
        }

        public void Update()
        {
            for (int a = 0; a < Gateway.list.Count; a++)
            {
                Gateway.list[a].Update();
            }
            // Moves the shown orb count one step per tick towards the saved count. For example,
            // going from 0 to 3 takes three updates.
            if (orbdisplay < GameProgress.SaveGame.OrbCount)
            {
                orbdisplay++;
            }
            if (orbdisplay > GameProgress.SaveGame.OrbCount)
            {
                orbdisplay--;
            }
            Orb.StaticUpdate();
            OrbSwoosh.UpdateAll();
            GateSelector.Update();
            TimeBar.Update();
            Effect_Paradox.Update();
            Effect_Greyscale.Update();
            PowerUpScreen.Update();
        }

        public bool Freeze
        {
            set { frozen = value; }
        }

        public void Render(Map.Mapping mapping, float alpha)
        {
            RenderTarget2D newrendertarget;
            if (!frozen)
            {
                RenderTarget2D rendertarget = RenderTargets.GetNext;
                Global.graphics.GraphicsDevice.SetRenderTarget(rendertarget);
                effect.Projection = Global.projection;
                effect.World =
                    Matrix.CreateTranslation(new Vector3(-Global.screenWidth / 2, -Global.screenHeight / 2, 0));

                throughgateway = null;
                throughgate = -1;
                curscreenpoly = 0;
                // Depth 0 starts with the whole screen as the visible polygon, with corners in a
                // fixed order that later clipping keeps.
                screenpoly[0].Clear();
                screenpoly[0].Add(new Vector2(Global.screenWidth, 0.0f));
                screenpoly[0].Add(new Vector2(Global.screenWidth, Global.screenHeight));
                screenpoly[0].Add(new Vector2(0.0f, Global.screenHeight));
                screenpoly[0].Add(new Vector2(0.0f, 0.0f));

                DrawScene(mapping, Objects.player.Centre, Global.gametime);

                // Player parts drawn over gates are drawn without stencil clipping, so they appear
                // on top of every gateway view.
                Global.graphics.GraphicsDevice.DepthStencilState = DepthStencilState.None;
                batch.Begin();
                Objects.player.RenderOverGates(batch, mapping, Global.gametime);
                batch.End();

                newrendertarget = ApplyEffects(rendertarget);

                batch.Begin();
                Objects.player.RenderHUD(batch);
                GateSelector.Render(batch);
                TimeBar.Render(batch);
                Orb.RenderHUD(batch, orbdisplay);
                batch.End();
                PowerUpScreen.Render();
            }
            else
            {
                newrendertarget = RenderTargets.GetCurrent;
            }

            Global.graphics.GraphicsDevice.SetRenderTarget(null);
            batch.Begin();
            // Alpha scales only the colour channels and keeps the image opaque. For example, 0.5
            // halves the brightness.
            batch.Draw(newrendertarget, Vector2.Zero, new Color(alpha, alpha, alpha, 1.0f));
            batch.End();
        }

        private RenderTarget2D ApplyEffects(RenderTarget2D target)
        {
            // Unbinds the scene target so the effects can read it as a texture.
            Global.graphics.GraphicsDevice.SetRenderTarget(null);
            Texture2D current = target;
            current = Effect_Paradox.Apply(current);
            current = Effect_Greyscale.Apply(current);

            // Copies the result into a fresh target so the HUD can then be drawn onto it.
            RenderTarget2D rendertarget = RenderTargets.GetNext;
            Global.graphics.GraphicsDevice.SetRenderTarget(rendertarget);

            batch.Begin();
            batch.Draw(current, Vector2.Zero, Color.White);
            batch.End();
            return rendertarget;
        }
        
        private void DrawScene(Map.Mapping mapping, Vector playpos, int time)
        {
            RenderMap(mapping, time);

            // Stops recursing at depth 10, which leaves one spare slot for the TrimToGateway
            // increment.
            if (curscreenpoly == screenpoly.Count - 2)
            {
                return;
            }

            //work out which gateways can be seen through, and sort them
            List<GateSort> gates = new List<GateSort>();
            for (int a = 0; a < Gateway.list.Count; a++)
            {
                Gateway gateway = Gateway.list[a];
                if (!gateway.Valid)
                {
                    continue;
                }

                if (gateway.GateSeeThrough(0, Global.LongDivide(Global.ScreenScale, mapping.Scale), time))
                {
                    gates.Add(new GateSort(gateway, 0, playpos));
                }

                if (gateway.GateSeeThrough(1, Global.LongDivide(Global.ScreenScale, mapping.Scale), time))
                {
                    gates.Add(new GateSort(gateway, 1, playpos));
                }
            }
            // Farthest gates are handled first.
            gates.Sort();

            for (int a = 0; a < gates.Count; a++)
            {
                CheckRenderGate(mapping, playpos, time, gates[a].gateway, gates[a].gateid);
            }
        }

        private void CheckRenderGate(Map.Mapping mapping, Vector playpos, int time, Gateway gateway, int gate)
        {
            Gate thisgate = gateway.gates[gate];
            // Only gates facing the viewpoint are looked through.
            if (!thisgate.InFront(playpos))
            {
                return;
            }

            if (curscreenpoly > 0)
            {
                //not the first gateway seen through
                //first check if it obscured by earlier gateways
                Vector2 posa = mapping.MapToScreen(thisgate.GetPos(true, false, false), true);
                Vector2 posb = mapping.MapToScreen(thisgate.GetPos(false, false, false), true);

                //check whether it is behind the two gateway edges
                bool behindall = true;
                // If both gate ends are left of the edge of the gate that this level is seen
                // through, the gate sits behind it.
                if (Global.LeftOfLine(viewlist[curscreenpoly].poss[0], viewlist[curscreenpoly].poss[1], posa) &&
                    Global.LeftOfLine(viewlist[curscreenpoly].poss[0], viewlist[curscreenpoly].poss[1], posb))
                {
                    //behind - totally obscured
                    return;
                }

                //check that at least one part is outside the gateway lines
                //in any screen poly
                for (int a = 0; a < viewpoly[curscreenpoly].Count; a++)
                {
                    // The gate counts as visible when at least one corner of the current view
                    // wedge is left of the gate line.
                    if (Global.LeftOfLine(posa, posb, viewpoly[curscreenpoly][a]))
                    {
                        behindall = false;
                    }
                }

                if (behindall)
                {
                    return;
                }
            }

            // TrimToGateway raises curscreenpoly only on success, so the decrement below undoes it
            // after the recursive draw.
            if (TrimToGateway(mapping, thisgate, playpos, false))
            {
                Vector futureplaypos = playpos;
                throughgateway = gateway;
                throughgate = gate;
                Vector newcentre = mapping.centre;
                int angleadd;
                int scalediv;
                // Moves the map centre and the player position through the gate. The returned
                // quarter-turn count rotates the view, so 1 gives π/2, and scalediv shrinks the
                // scale by that factor.
                angleadd = gateway.MoveThrough(ref newcentre, gate, out scalediv);
                gateway.MoveThrough(ref futureplaypos, gate, out scalediv);
                float newangle = angleadd * (float)(Math.PI / 2.0);
                Map.Mapping newmapping = new Map.Mapping(newcentre, Global.LongDivide(mapping.Scale, scalediv), 
                                                         mapping.Angle - newangle);

                // The far side is drawn at its own time, shifted by the gateway's time difference.
                DrawScene(newmapping, futureplaypos, time + gateway.TimeDiff(gate));

                curscreenpoly--;

                batch.Begin();
                // Divide lines at both gate ends are drawn after the far side so they sit on top
                // of it.
                DrawDivideLine(mapping, thisgate.GetPos(true, false, true), playpos);
                DrawDivideLine(mapping, thisgate.GetPos(false, false, true), playpos);
                batch.End();
            }
        }

        private void RenderMap(Map.Mapping mapping, int time)
        {
            // Restricts all following draws at this depth to the current screen polygon.
            WriteScreenPolyToStencil();
            

            List<Vector2> poly = screenpoly[curscreenpoly];

            // Builds a map-space bounding box from the polygon's corners so Map.Render only covers
            // the visible area.
            Vector topleft = mapping.ScreenToMap(poly[0]);
            Vector botright = topleft;
            for (int a = 1; a < poly.Count; a++)
            {
                Vector temp = mapping.ScreenToMap(poly[a]);
                if (temp.x < topleft.x)
                {
                    topleft.x = temp.x;
                }
                if (temp.x > botright.x)
                {
                    botright.x = temp.x;
                }
                if (temp.y < topleft.y)
                {
                    topleft.y = temp.y;
                }
                if (temp.y > botright.y)
                {
                    botright.y = temp.y;
                }
            }

            // Layers are drawn back to front: back map layer, gradient, objects, additive orb
            // swooshes, front map layer, foreground objects, gateways, then lighting.
            Global.graphics.GraphicsDevice.DepthStencilState = Global.stencilstate;

            Global.Map.Render(mapping, topleft, botright, true, true);
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, Global.stencilstate, 
                        RasterizerState.CullCounterClockwise);
            Vector2 gradorigin = new Vector2(ContentStore.gradient.Width / 2, ContentStore.gradient.Height / 2);
            batch.Draw(ContentStore.gradient, Global.centreScreen, null, Color.White, 
                       mapping.Angle, gradorigin, 4, SpriteEffects.None, 0.0f);
            batch.End();

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, Global.stencilstate, 
                        RasterizerState.CullCounterClockwise);
            Objects.Render(batch, mapping, time);
            batch.End();

            batch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp, Global.stencilstate,
                        RasterizerState.CullCounterClockwise);
            OrbSwoosh.RenderAll(batch, mapping, time);
            batch.End();

            Global.Map.Render(mapping,
                              topleft,
                              botright,
                              false,
                              true);

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, Global.stencilstate,
                        RasterizerState.CullCounterClockwise);
            Objects.RenderFore(batch, mapping, time);
            batch.End();

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, Global.stencilstate,
                        RasterizerState.CullCounterClockwise);
            //for some weird reason the stencils have to be added in this order
            //no idea what would happen if there were more than four gateways
            for (int a = 0; a < Gateway.list.Count; a++)
            {
                for (int b = 0; b < 2; b++)
                {
                    bool? outside = null;
                    // For the first four gateways, outside is false at the top level. At depth 1,
                    // it is true for the gate opposite the one being looked through, and otherwise
                    // it stays null.
                    if (a < 4)
                    {
                        if (curscreenpoly == 0)
                        {
                            outside = false;
                        }
                        if (curscreenpoly == 1 && Gateway.list[a] == throughgateway && b == (1 - throughgate))
                        {
                            outside = true;
                        }
                    }
                    Gateway.list[a].Render(batch, mapping, time, b, outside);
                }
            }
            batch.End();
            
            RenderLighting(mapping, time);
        }

        private static void RenderLighting(Map.Mapping mapping, int time)
        {
            Effect_Lighting.ResetLights();
            Objects.SetLights(mapping, time);
            const int top = 32768000;
            const int bottom = 38273024;
            float light;
            // Light rises linearly with depth between the two limits. For example, a centre y of
            // 35520512, halfway between them, gives 0.5.
            if (mapping.centre.y < top)
            {
                light = 0.0f;
            }
            else if (mapping.centre.y > bottom)
            {
                light = 1.0f;
            }
            else
            {
                light = (float)(mapping.centre.y - top) / (float)(bottom - top);
            }
            Effect_Lighting.Render(mapping, light);
        }

        private void DrawDivideLine(Map.Mapping mapping, Vector gatepos, Vector playpos)
        {
            //first make sure it's not obscured
            if (curscreenpoly > 0)
            {
                Vector2 posa = mapping.MapToScreen(gatepos, true);
                //check that at least one part is outside the gateway lines
                //in any screen poly
                for (int a = 0; a < viewpoly[curscreenpoly].Count; a++)
                {
                    int b = (a + 1) % viewpoly[curscreenpoly].Count;
                    if (Global.LeftOfLine(viewpoly[curscreenpoly][a], viewpoly[curscreenpoly][b], posa))
                    {
                        return;
                    }
                }
            }

            //it's visible
            Vector2 dividelineorigin = new Vector2(ContentStore.divideline.Width / 2, 0);
            Vector2 pos = mapping.MapToScreen(gatepos, true);
            float angle = Global.VectorToAngle(playpos - gatepos);
            batch.Draw(ContentStore.divideline, pos, null, Color.White, 
                       mapping.Angle + angle, dividelineorigin, 1.0f, SpriteEffects.None, 0);
        }

        private bool TrimToGateway(Map.Mapping mapping, Gate gate, Vector playpos, bool reverse)
        {
            Vector pos1 = gate.GetPos(true, reverse, true);
            Vector pos2 = gate.GetPos(false, reverse, true);
            Vector2 pos1scr = mapping.MapToScreen(pos1, true);
            Vector2 pos2scr = mapping.MapToScreen(pos2, true);
            Vector2 playposscr = mapping.MapToScreen(playpos, true);
            // Reversed gates swap their ends and put the apex at the gate's midpoint.
            if (reverse)
            {
                //keeps things anticlockwise
                Vector2 temp = pos1scr;
                pos1scr = pos2scr;
                pos2scr = temp;
                playposscr = (pos1scr + pos2scr) / 2.0f;
            }

            curscreenpoly++;

            viewpoly[curscreenpoly].Clear();
            float angle1 = Global.VectorToAngle(pos1scr - playposscr);
            float angle2 = Global.VectorToAngle(pos2scr - playposscr);
            float anglediff = angle2 - angle1;
            // Brings the sweep from the first ray to the second into the range 0 to 2π, so the
            // intermediate rays fall between them.
            while (anglediff < 0.0f)
            {
                anglediff += (float)(2.0 * Math.PI);
            }

            // Two extra rays at thirds of the sweep let the wedge's far end follow the arc more
            // closely than a single straight edge.
            float angle1big = angle1 + anglediff / 3;
            float angle2big = angle2 - anglediff / 3;

            if (!reverse)
            {
                viewpoly[curscreenpoly].Add(pos1scr);
                viewpoly[curscreenpoly].Add(pos2scr);
            }
            // The wedge runs gate end 1, gate end 2, then rays reaching 10000 pixels out from the
            // apex back round to end 1, so it extends past the screen.
            viewpoly[curscreenpoly].Add(playposscr + Global.AngleDistToVector(angle2, 10000f));
            viewpoly[curscreenpoly].Add(playposscr + Global.AngleDistToVector(angle2big, 10000f));
            viewpoly[curscreenpoly].Add(playposscr + Global.AngleDistToVector(angle1big, 10000f));
            viewpoly[curscreenpoly].Add(playposscr + Global.AngleDistToVector(angle1, 10000f));

            //set up the new poly
            screenpoly[curscreenpoly].Clear();
            // The new visible area is the parent polygon intersected with the wedge.
            screenpoly[curscreenpoly].AddRange(screenpoly[curscreenpoly - 1]);

            Global.PolyIntersection(screenpoly[curscreenpoly], viewpoly[curscreenpoly]);
            // An empty intersection means the gate cannot be seen, so the depth increment is
            // undone.
            if (screenpoly[curscreenpoly].Count == 0)
            {
                curscreenpoly--;
                return false;
            }

            //if the final result is smaller on either side than the previous
            //trim the new poly once again
            if (curscreenpoly > 1)
            {
                Vector2 lastpos = viewlist[curscreenpoly - 1].poss[1];
                float lastangle = viewlist[curscreenpoly - 1].angles[1];
                Vector2 secondlastpos = viewlist[curscreenpoly - 1].poss[2];
                float secondlastangle = viewlist[curscreenpoly - 1].angles[2];

                float a1angle = Global.VectorToAngle(pos1scr - lastpos);
                float a2angle = Global.VectorToAngle(pos2scr - lastpos);
                float b1angle = Global.VectorToAngle(pos1scr - secondlastpos);
                float b2angle = Global.VectorToAngle(pos2scr - secondlastpos);
                // If the gate's ends lie on opposite sides of the parent's second ray, the second
                // end is moved to where the gate crosses that ray, narrowing the gate to what the
                // parent shows.
                if (MathHelper.WrapAngle(a1angle - lastangle) < 0 && MathHelper.WrapAngle(a2angle - lastangle) > 0)
                {
                    Vector2 lastrayend = lastpos + Global.AngleDistToVector(lastangle, 10000f);
                    pos2scr = (Vector2)Global.LineIntersect(pos1scr, pos2scr, lastpos, lastrayend);
                    angle2 = Global.VectorToAngle(pos2scr - playposscr);
                }

                // The same trimming is applied to the first end against the parent's first ray.
                if (MathHelper.WrapAngle(b1angle - secondlastangle) < 0 && MathHelper.WrapAngle(b2angle - secondlastangle) > 0)
                {
                    Vector2 secondlastrayend = secondlastpos + Global.AngleDistToVector(secondlastangle, 10000f);
                    pos1scr = (Vector2)Global.LineIntersect(pos1scr, pos2scr, secondlastpos, secondlastrayend);
                    angle1 = Global.VectorToAngle(pos1scr - playposscr);
                }
            }

            viewlist[curscreenpoly].poss[0] = pos1scr;
            viewlist[curscreenpoly].angles[0] = -(mapping.Angle + Global.AngleFromDirn(gate.Dirn));
            viewlist[curscreenpoly].poss[1] = pos2scr;
            viewlist[curscreenpoly].angles[1] = angle2;
            viewlist[curscreenpoly].poss[2] = pos1scr;
            viewlist[curscreenpoly].angles[2] = angle1;            

            return true;
        }

        private void WriteScreenPolyToStencil()
        {
            // Resets the stencil to 0 so only the new polygon ends up marked with 1.
            Global.graphics.GraphicsDevice.Clear(ClearOptions.Stencil, Color.Black, 0.0f, 0);
            Global.graphics.GraphicsDevice.DepthStencilState = stencilwrite;

            // The polygon must fit the 64-vertex buffer.
            int points = screenpoly[curscreenpoly].Count;
            gatewaypoly[0] = CreateVertex(screenpoly[curscreenpoly][0]);
            for (int a = 1; a < points; a++)
            {
                // Reorders the convex polygon into triangle-strip order as p0, p1, pn-1, p2, pn-2
                // and so on. For example, four points become p0, p1, p3, p2, which gives two
                // triangles covering the quad.
                if ((a & 1) == 1)
                {
                    gatewaypoly[a] = CreateVertex(screenpoly[curscreenpoly][1 + a / 2]);
                }
                else
                {
                    gatewaypoly[a] = CreateVertex(screenpoly[curscreenpoly][points - a / 2]);
                }
            }

            effect.TextureEnabled = false;
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // A polygon with n points needs n-2 strip triangles, so at least three points are
                // required.
                Global.graphics.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, gatewaypoly, 0, points - 2);
            }
        }

        private VertexPositionColor CreateVertex(Vector2 pt)
        {
            Vector3 pos = new Vector3(pt, 0);
            // With vertex colour disabled on the effect, this colour does not change the stencil
            // result.
            Color col = new Color(1f, 1f, 1f, 1f);
            return new VertexPositionColor(pos, col);
        }
    }
}
