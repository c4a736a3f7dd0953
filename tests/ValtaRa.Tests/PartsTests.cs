/*
 * Exercises rendering and math helpers directly on the running game's GraphicsDevice: primitive
 * shapes, quads, cursor-ray picking, hardware-instanced models, a GUI button panel and dialog, and
 * one frame of collision. Drawing goes through render, which binds a 64 by 64 black target, sets
 * opaque depth-tested state with culling off, runs the draw and reads the pixels back, so
 * assertions sample known pixels such as the centre (32, 32). view and projection are instance
 * fields passed by ref to the draw calls; one test changes view partway through and sets it back.
 * Vertex, triangle and line counts and vertex buffers are read from private fields through
 * TestGame.Field.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ValtaRa.Gameplay;
using ValtaRa.Graphics;
using ValtaRa.MenuSystem;
using ValtaRa.Physics;
using Xunit;

namespace ValtaRa.Tests
{
    /// <summary>
    /// The public parts nothing in the game calls yet, each used as its signature offers, on the
    /// running game's graphics device where it draws.
    /// </summary>
    public class PartsTests
    {
        /// <summary>
        /// Side of the square target; pixel (x, y) sits at index y * 64 + x.
        /// </summary>
        const int size = 64;
        readonly GraphicsDevice device = TestGame.Instance.GraphicsDevice;
        Matrix view = Matrix.CreateLookAt(new Vector3(0, 0, 3), Vector3.Zero, Vector3.Up);
        /// <summary>
        /// Aspect 1 matches the square target, and the near and far planes at 0.1 and 100 enclose
        /// the camera's distance of 3.
        /// </summary>
        Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 1, 0.1f, 100);

        /// <summary>
        /// Draws into a small black target, a unit in the middle about 26 pixels across.
        /// </summary>
        Color[] render(Action draw)
        {
            // Depth24 gives the target a depth buffer for DepthStencilState.Default to test
            // against; the target is disposed once its pixels are copied out.
            using (RenderTarget2D target = new RenderTarget2D(device, size, size, false, SurfaceFormat.Color, DepthFormat.Depth24))
            {
                device.SetRenderTarget(target);
                // The state is set anew after each bind, so a draw gets opaque blending and no
                // culling whatever ran before, and flat shapes show from either side.
                device.Clear(Color.Black);
                device.DepthStencilState = DepthStencilState.Default;
                device.BlendState = BlendState.Opaque;
                device.RasterizerState = RasterizerState.CullNone;
                draw();
                // Unbinding returns the device to the back buffer before the target's pixels are
                // read.
                device.SetRenderTarget(null);
                Color[] pixels = new Color[size * size];
                target.GetData(pixels);
                return pixels;
            }
        }

        static Color at(Color[] pixels, int x, int y)
        {
            return pixels[y * size + x];
        }

        static int count(PrimitiveShape shape, string field)
        {
            return TestGame.Field<int>(shape, field);
        }

        Color[] drawShape(PrimitiveShape shape, Vector3 color)
        {
            // With lighting off, each pixel is the plain diffuse colour, so Vector3.UnitY comes
            // out as exactly (0, 255, 0).
            shape.effect.LightingEnabled = false;
            shape.DiffuseColor = color;
            // The lambda reads the view and projection fields when it runs, so a change to view
            // before the call takes effect.
            return render(() => shape.Draw(ref view, ref projection));
        }

        [Fact]
        public void Shapes_HaveTheirCounts_AndDrawInTheirColour()
        {
            BoxPrimitive box = new BoxPrimitive(device);
            // 24 vertices are four per face of six, 12 triangles are two per face, and 12 lines
            // are the cube's edges.
            Assert.Equal((ShapeType.Box, 24, 12, 12), (box.ShapeType, count(box, "vertexCount"), count(box, "triangleCount"), count(box, "lineCount")));
            Assert.Equal(new Color(0, 255, 0), at(drawShape(box, Vector3.UnitY), 32, 32));
            VertexPositionNormal[] corners = new VertexPositionNormal[24];
            TestGame.Field<VertexBuffer>(box, "vertexBuffer").GetData(corners);
            Assert.All(corners, v => Assert.True(Vector3.Dot(v.Position, v.Normal) > 0));       // every normal points out

            ConePrimitive pyramid = new ConePrimitive(device, 4);
            // A 4-sided cone reports Pyramid: 4 base corners plus the apex give 5 vertices, 4
            // sides plus 2 base triangles give 6, and 4 base plus 4 slant edges give 8 lines.
            Assert.Equal((ShapeType.Pyramid, 5, 6, 8), (pyramid.ShapeType, count(pyramid, "vertexCount"), count(pyramid, "triangleCount"), count(pyramid, "lineCount")));
            Assert.Equal(ShapeType.Cone, new ConePrimitive(device, 8).ShapeType);
            pyramid.Wireframe = true;
            Assert.Equal(new Color(255, 0, 0), at(drawShape(pyramid, Vector3.UnitX), 32, 32));

            SpherePrimitive sphere = new SpherePrimitive(device, 3);
            Assert.Equal((ShapeType.Sphere, 14, 24), (sphere.ShapeType, count(sphere, "vertexCount"), count(sphere, "triangleCount")));
            // Moved 0.6 to the right and scaled by half, the sphere sits off-centre; at about 26
            // pixels per unit, 0.6 is roughly 15 pixels, so x = 47 is blue while the middle stays
            // black.
            sphere.UpdateWorld(new Vector3(0.6f, 0, 0), Vector3.Zero, new Vector3(0.5f));
            Color[] pixels = drawShape(sphere, Vector3.UnitZ);
            Assert.Equal(new Color(0, 0, 255), at(pixels, 32 + 15, 32));
            Assert.Equal(Color.Black, at(pixels, 32, 32));

            GridPrimitive grid = new GridPrimitive(device, 4, 4, 0, 1);
            // With arguments 4, 4, 0, 1 the grid is lines only: 5 lines each way give 10 lines and
            // 20 vertices, spanning -2 to 2 on X and Z.
            Assert.Equal((20, 0, 10), (count(grid, "vertexCount"), count(grid, "triangleCount"), count(grid, "lineCount")));
            Assert.Equal((-2f, 2f, -2f, 2f), (grid.Left, grid.Right, grid.Back, grid.Front));
            // For the strip, 3 lines across X at -2, 0 and 2 take the first 6 vertices, with Z
            // alternating between -1 and 1, and 2 lines along Z at -1 and 1 take the last 4.
            GridPrimitive strip = new GridPrimitive(device, 2, 1, 0, 2);
            VertexPositionNormal[] ends = new VertexPositionNormal[10];
            TestGame.Field<VertexBuffer>(strip, "vertexBuffer").GetData(ends);
            Assert.Equal(new[] { -2f, -2f, 0f, 0f, 2f, 2f, -2f, 2f, -2f, 2f }, ends.Select(v => v.Position.X));
            Assert.Equal(new[] { -1f, 1f, -1f, 1f, -1f, 1f, -1f, -1f, 1f, 1f }, ends.Select(v => v.Position.Z));
            // Looking down from 3 above, with a 0.01 offset in Z so the look direction is not
            // parallel to Up, the flat grid is seen face-on.
            view = Matrix.CreateLookAt(new Vector3(0, 3, 0.01f), Vector3.Zero, Vector3.Up);
            Assert.True(drawShape(grid, Vector3.One).Count(c => c == Color.White) > 30);

            // Puts the front view back for the remaining draws.
            view = Matrix.CreateLookAt(new Vector3(0, 0, 3), Vector3.Zero, Vector3.Up);
            // A line whose two ends coincide must throw exactly Exception, since Assert.Throws
            // does not accept derived types.
            Assert.Throws<Exception>(() => new LinePrimitive(device, Vector3.One, Vector3.One));
            LinePrimitive line = new LinePrimitive(device, new Vector3(-1, 0, 0), new Vector3(1, 0, 0));
            line.Update();
            Assert.Equal((2, 1, 0), (count(line, "vertexCount"), count(line, "lineCount"), count(line, "triangleCount")));
            pixels = drawShape(line, Vector3.One);
            // From x = -1 to 1 the line spans about 52 pixels; over 40 of the columns 10 to 53
            // must be lit in row 31 or 32, since a line at y = 0 can land on either row.
            Assert.True(Enumerable.Range(10, 44).Count(x => at(pixels, x, 31) != Color.Black || at(pixels, x, 32) != Color.Black) > 40);

            Color cycled = new Color(200, 0, 0);
            // Ten calls with 0.001 take green from 0 to 10 while red and blue stay put, so here
            // each call adds 1 to green.
            for (int i = 0; i < 10; i++)
            {
                GraphicsLib3D.SimpleColorCycling(0.001f, ref cycled);
            }
            Assert.Equal(new Color(200, 10, 0), cycled);
        }

        [Fact]
        public void Quads_KeepTheirProportions_CarryTheirTexture_AndTurnToTheCamera()
        {
            Texture2D white = AssetManager.GetImage("pixel");
            Quad textured = new Quad(device, white);
            // 4 corners, 2 triangles and 4 outline edges.
            Assert.Equal((4, 2, 4), (count(textured, "vertexCount"), count(textured, "triangleCount"), count(textured, "lineCount")));
            Assert.Same(white, textured.effect.Texture);
            textured.Wireframe = true;
            Assert.Equal(new Color(255, 0, 0), at(drawShape(textured, Vector3.UnitX), 32, 32));

            // Twice as wide as high: 0.89 by 0.45 units.
            Quad wide = new Quad(device, 2, 1);
            // At about 26 pixels per unit, the half-width is about 11 pixels and the half-height
            // about 6, so 9 pixels right of centre is inside and 9 below is outside.
            Color[] pixels = drawShape(wide, Vector3.One);
            Assert.Equal(Color.White, at(pixels, 32 + 9, 32));
            Assert.Equal(Color.Black, at(pixels, 32, 32 + 9));

            // Laid flat it is seen edge-on; as a billboard it faces the camera again.
            wide.Rotation = new Vector3(MathHelper.PiOver2, 0, 0);
            // Update applies the new Rotation; turned π/2 about X, the quad lies in the XZ plane,
            // so 3 pixels above centre is black.
            wide.Update();
            Assert.Equal(Color.Black, at(drawShape(wide, Vector3.One), 32, 32 - 3));
            Vector3 camera = new Vector3(0, 0, 3);
            // UpdateBillboard turns the quad to face the camera at (0, 0, 3), so the same pixel is
            // white again.
            wide.UpdateBillboard(ref camera, ref view);
            Assert.Equal(Color.White, at(drawShape(wide, Vector3.One), 32, 32 - 3));
        }

        [Fact]
        public void CursorRay_GoesThroughTheCursor_AndFindsTheTriangleItCrosses()
        {
            Viewport viewport = new Viewport(0, 0, 640, 480);
            Matrix lookDown = Matrix.CreateLookAt(new Vector3(0, 10, 0.001f), Vector3.Zero, Vector3.Up);
            Matrix lens = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 640f / 480, 1, 100);
            // The near and far points share the screen centre, (320, 240), at depths 0 and 1;
            // unprojected, they give a ray pointing straight down from the camera at y = 10.
            Ray ray = CollisionLib3D.CalculateCursorRay(new Vector3(320, 240, 0), new Vector3(320, 240, 1), viewport, lookDown, lens);
            // Compared to two decimals because the eye sits 0.001 off the vertical axis.
            Assert.Equal(-1f, ray.Direction.Y, 2);

            // A triangle in the y = 0 plane that contains the origin under the camera.
            Vector3 a = new Vector3(-1, 0, -1), b = new Vector3(1, 0, -1), c = new Vector3(0, 0, 1);
            float? hit;
            CollisionLib3D.CheckTriangleRayIntersect(ref ray, ref a, ref b, ref c, out hit);
            // The ray starts on the near plane, 1 unit below the eye at y = 10, so the hit is
            // about 9 units along it.
            Assert.Equal(9f, hit.Value, 1);

            // Shifted 5 units along X, the triangle is no longer under the ray, so hit is null.
            Vector3 farA = a + new Vector3(5, 0, 0), farB = b + new Vector3(5, 0, 0), farC = c + new Vector3(5, 0, 0);
            CollisionLib3D.CheckTriangleRayIntersect(ref ray, ref farA, ref farB, ref farC, out hit);
            Assert.Null(hit);

            // Raised to y = 20, the triangle is above the ray's start, behind it, so it is not hit
            // either.
            Vector3 upA = a + new Vector3(0, 20, 0), upB = b + new Vector3(0, 20, 0), upC = c + new Vector3(0, 20, 0);
            CollisionLib3D.CheckTriangleRayIntersect(ref ray, ref upA, ref upB, ref upC, out hit);
            Assert.Null(hit);
        }

        [Fact]
        public void InstancedModels_DrawEveryMatrixAddedInOneCall_InTheirArraysColour()
        {
            Model model = AssetManager.GetModel("projectileWhite");
            Matrix[] bones = new Matrix[model.Bones.Count];
            // Absolute bone transforms go with the model into each draw call.
            model.CopyAbsoluteBoneTransformsTo(bones);

            // Slot 7 has had nothing added, so its count is 0 and GetArray returns null.
            Assert.Equal(0, Instances.Count(7));
            Matrix[] none;
            Instances.GetArray(7, out none);
            Assert.Null(none);

            // Three half-scale worlds at x = -0.8, 0 and 0.8 are added to slot 2.
            foreach (float x in new[] { -0.8f, 0f, 0.8f })
            {
                Matrix world = Matrix.CreateScale(0.5f) * Matrix.CreateTranslation(x, 0, 0);
                Instances.AddWorldMatrix(2, ref world);
            }
            Assert.Equal(3, Instances.Count(2));

            Vector3 white = Vector3.One;
            // Drawing slot 2 empties it, which the count check after it shows.
            Color[] pixels = render(() => HardwareInstancing.DrawModel(InstancingTechnique.NoShading, model, bones, 2, ref view, ref projection, ref white));
            Assert.Equal(0, Instances.Count(2));
            // 0.8 units at about 26 pixels per unit is about 21 pixels, so columns 11, 32 and 53
            // of the centre row are red, while column 22, between the first two, is black.
            foreach (int x in new[] { 32 - 21, 32, 32 + 21 })
            {
                Assert.Equal(new Color(255, 0, 0), at(pixels, x, 32));
            }
            Assert.Equal(Color.Black, at(pixels, 32 - 10, 32));

            // The game's own path: an instance whose draw flag is negative is left out.
            VertexInstanceWorldColorIndex[] instances =
            {
                new VertexInstanceWorldColorIndex(3, 1, 1f, Matrix.CreateTranslation(-0.8f, 0, 0)),
                new VertexInstanceWorldColorIndex(3, -1, 1f, Matrix.CreateTranslation(0.8f, 0, 0))
            };
            // ProjectilesFired is shared game state, so it is set only for this draw and restored
            // right after.
            bool fired = DataMgr.ProjectilesFired;
            DataMgr.ProjectilesFired = true;
            pixels = render(() => HardwareInstancing.DrawModelHardwareInstancing(InstancingTechnique.PhongShading, model, bones, instances, ref view, ref projection));
            DataMgr.ProjectilesFired = fired;
            // The left instance is checked only for not being black; the right one, with flag -1,
            // must stay black.
            Assert.NotEqual(Color.Black, at(pixels, 32 - 21, 32));
            Assert.Equal(Color.Black, at(pixels, 32 + 21, 32));
        }

        [Fact]
        public void ButtonPanel_StacksItsItems_AndAnswersWithTheFocusedItemsCommand()
        {
            TestGame game = TestGame.Instance;
            GUIButtonPanel panel = new GUIButtonPanel("", "panel");
            Button[] buttons = { new Button("One", "b1"), new Button("Second", "b2"), new Button("Third", "b3") };
            GUICommand[] commands = { GUICommand.NewGame, GUICommand.OptionsMenu, GUICommand.ScoresMenu };
            for (int i = 0; i < 3; i++)
            {
                buttons[i].Active = buttons[i].Show = true;
                buttons[i].ResizeToText();
                buttons[i].LeftClickCommand = commands[i];
                panel.AddGUIObject(buttons[i]);
            }
            // Each added button goes under the previous one with 10 pixels between; the first
            // lands at y = 210, and the panel is 20 wider than its widest button.
            Assert.Equal(210, buttons[0].Y);
            Assert.Equal(buttons[0].Y + buttons[0].Height + 10, buttons[1].Y);
            Assert.Equal(buttons.Max(b => b.Width) + 20, panel.Width);

            // Holds the key for one Begin/End cycle, releases it, then asks for the command on the
            // following cycle, so a focus move comes back as Null.
            Func<Keys, GUICommand> press = key =>
            {
                Input.Begin();
                Input.End();
                game.Hold(key, true);
                Input.Begin();
                Input.End();
                game.Hold(key, false);
                Input.Begin();
                GUICommand command = panel.GetCommand();
                Input.End();
                return command;
            };
            // Asks for the command in the same cycle in which Enter becomes held, so the focused
            // item's command is returned.
            Func<GUICommand> enter = () =>
            {
                Input.Begin();
                Input.End();
                game.Hold(Keys.Enter, true);
                Input.Begin();
                GUICommand command = panel.GetCommand();
                Input.End();
                game.Hold(Keys.Enter, false);
                return command;
            };
            // Focus starts on the first item, and Down moves it to the second.
            Assert.Equal(GUICommand.NewGame, enter());
            Assert.Equal(GUICommand.Null, press(Keys.Down));
            Assert.Equal(GUICommand.OptionsMenu, enter());

            // An item without a command takes the focus like any other, and keeps it.
            buttons[2].LeftClickCommand = GUICommand.Null;
            Assert.Equal(GUICommand.Null, press(Keys.Down));
            Assert.Equal(GUICommand.Null, enter());
            Assert.True(buttons[2].HasFocus);
            // Down from the last item wraps to the first, whose command Enter then returns.
            Assert.Equal(GUICommand.Null, press(Keys.Down));
            Assert.Equal(GUICommand.NewGame, enter());

            // A focused item with no picture draws its text alone.
            buttons[0].BackGroundImage = null;
            buttons[0].Location = Point.Zero;
            Assert.Contains(render(() =>
            {
                GameManager.spriteBatch.Begin();
                buttons[0].Draw();
                GameManager.spriteBatch.End();
            }), c => c != Color.Black);

            // A new dialog reports no confirmation, and its drawing reaches the target's corner at
            // (2, 2).
            DialogBox dialog = new DialogBox("Quit?", "dialog");
            dialog.Message = "Quit the game?";
            Assert.False(dialog.Confirmed());
            Color[] pixels = render(() =>
            {
                GameManager.spriteBatch.Begin();
                dialog.Draw();
                GameManager.spriteBatch.End();
            });
            Assert.NotEqual(Color.Black, at(pixels, 2, 2));
        }

        [Fact]
        public void SingleThreadedCollision_ResolvesContactsAndScores()
        {
            // The arena is disposed when the block ends, even if an assertion fails.
            using (new TestArena())
            {
                DataMgr.NumActivePlayers = 1;
                // The player sits 0.5 from a firefly, entity 12 gets model 0 and is placed 44
                // units along Z, and shot 13, with 2 impact damage, overlaps a roller at x = -20.
                TestArena.Place(0, new Vector3(0, 1, 0));
                int firefly = DataMgr.EnemyKeys[0][0];
                TestArena.Place(firefly, new Vector3(0.5f, 1, 0));
                int wide = 12;
                DataMgr.Entities[wide].ModelIndex = 0;
                TestArena.Place(wide, new Vector3(0, 1, 44));
                int roller = DataMgr.EnemyKeys[4][0];                   // 2 HP
                TestArena.Place(roller, new Vector3(-20, 1, 0));
                int shot = 13;
                DataMgr.Entities[shot].ModelIndex = 0;
                DataMgr.Entities[shot].ImpactDmg = 2;
                TestArena.Place(shot, new Vector3(-20, 1, 0.5f));

                // Runs one frame of CollisionUpdateAsync over the placed entities.
                CollisionTests.RunOneFrame(new CollisionUpdateAsync());

                Assert.Equal(DrawState.Inert, DataMgr.Entities[firefly].State);
                // The player's HP must be 100 less GetEnemyImpactDmg(4).
                Assert.Equal(100 - GameplayDefinitions.GetEnemyImpactDmg(4), DataMgr.Entities[0].HP);
                Assert.Equal(DrawState.Inert, DataMgr.Entities[wide].State);
                // The shot's 2 damage equals the roller's 2 HP, so the roller goes inert, and
                // player 0's score reaches 20.
                Assert.Equal(DrawState.Inert, DataMgr.Entities[roller].State);
                Assert.Equal(20, DataMgr.CurrentScores[0]);
            }
        }
    }
}
