#region Using

using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


#endregion

namespace ValtaRa.Graphics
{
	/// <summary>
	/// Draws many copies of one model in a single call per mesh part by binding a second vertex
	/// stream holding per-instance data. Initialize must run before any draw, since device is only
	/// set there.
	/// </summary>
	public static class HardwareInstancing
	{
		#region Fields

		static Vector3             lightPosition = new Vector3(-20f, 20f, -20f);

		static GraphicsDevice      device;
		/// <summary>
		/// Shared by both draw methods and only ever grown, never shrunk; it is recreated only when
		/// a draw needs more instances than it holds.
		/// </summary>
		static DynamicVertexBuffer instanceVertexBuffer;

		#endregion

		#region Methods

		public static void Initialize(GraphicsDevice graphicsDevice)
		{
				device = graphicsDevice;
		}

		/// <summary>
		/// Releases the shared instance buffer. The reference is not cleared, so a later draw would
		/// call SetData on a disposed buffer.
		/// </summary>
		public static void Dispose()
		{
			if(instanceVertexBuffer != null)
			{
				instanceVertexBuffer.Dispose();
			}
		}

		/// <summary>
		/// Draws the instances stored in the given Instances array, with alpha blending and one
		/// diffuse colour for every copy. Returns at once when that array is empty.
		/// </summary>
		public static void DrawModel(InstancingTechnique technique, Model model, Matrix[] modelBones, int arrayToUse, ref Matrix view, ref Matrix projection,
			ref Vector3 diffuseColor)
		{
			// GetArray resets the count, so it is read first; only the matrices added count.
			int count = Instances.Count(arrayToUse);
			if(count == 0) return;
			Matrix[] matrices;
			Instances.GetArray(arrayToUse, out matrices);

			// Each matrix becomes one instance of the instancing vertex, drawn in the colour of
			// its array (blue, green, red, violet are the effect's colours 0 to 3).
			VertexInstanceWorldColorIndex[] instances = new VertexInstanceWorldColorIndex[count];
			for(int i = 0; i < count; i++)
			{
				instances[i] = new VertexInstanceWorldColorIndex(arrayToUse, 1, 1f, matrices[i]);
			}

			if(instanceVertexBuffer == null ||
				count > instanceVertexBuffer.VertexCount)
			{
				if(instanceVertexBuffer != null)
				{
					instanceVertexBuffer.Dispose();
				}

				// The number of instances has changed, so we need to
				// allocate a bigger vertex buffer to hold all the data.
				instanceVertexBuffer = new DynamicVertexBuffer(device,
															   VertexInstanceWorldColorIndex.VertexDeclaration,
															   count,
															   BufferUsage.WriteOnly);
			}

			// Discard hands back a fresh region, so the GPU can still read last frame's data while
			// this upload goes ahead.
			instanceVertexBuffer.SetData(instances,
										 0,
										 instances.Length,
										 SetDataOptions.Discard);

			// Alpha blending is left set after the method returns, so later draws inherit it.
			device.BlendState = BlendState.AlphaBlend;

			foreach(ModelMesh mesh in model.Meshes)
			{
				foreach(ModelMeshPart meshPart in mesh.MeshParts)
				{
					// Stream 0 advances per vertex (frequency 0), stream 1 advances once per
					// instance (frequency 1); this split is what makes one call draw every copy.
					device.SetVertexBuffers(
						new VertexBufferBinding(meshPart.VertexBuffer,
												meshPart.VertexOffset, 0),
						new VertexBufferBinding(instanceVertexBuffer, 0, 1)
					);

					device.Indices = meshPart.IndexBuffer;

					Effect effect = meshPart.Effect;

					// The technique is looked up by the enum name, so every effect on the model
					// must have a technique spelled exactly like each InstancingTechnique value.
					effect.CurrentTechnique = effect.Techniques[technique.ToString()];
					effect.Parameters["World"].SetValue(modelBones[mesh.ParentBone.Index]);
					effect.Parameters["View"].SetValue(view);
					effect.Parameters["Projection"].SetValue(projection);
					effect.Parameters["DiffuseColor"].SetValue(diffuseColor);

					foreach(EffectPass pass in effect.CurrentTechnique.Passes)
					{
						pass.Apply();
						device.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0,
						   meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount,
						   instances.Length);
					}

				}
			}

			// Unbinds both streams so later non-instanced draws do not read the instance stream.
			device.Indices = null;
			device.SetVertexBuffers(null);
		}

		/// <summary>
		/// Same as DrawModel but takes the instance data from the caller, uses no blend or colour
		/// setting, and draws nothing unless DataMgr.ProjectilesFired is set.
		/// </summary>
		public static void DrawModelHardwareInstancing(InstancingTechnique technique, Model model, Matrix[] modelBones, 
			VertexInstanceWorldColorIndex[] instances, ref Matrix view, ref Matrix projection)
		{
			if(!DataMgr.ProjectilesFired) return;

			// The instancing vertex buffer needs to be large enough to hold
			// the data for each instance. If this vertex buffer has already
			// been created, we can just reuse the same one every frame. But if
			// the number of instances has grown, or this is our first time drawing,
			// we must allocate a new vertex buffer of the appropriate size.
			if(instanceVertexBuffer == null ||
				instances.Length > instanceVertexBuffer.VertexCount)
			{
				if(instanceVertexBuffer != null)
				{
					instanceVertexBuffer.Dispose();
				}

				// The number of instances has changed, so we need to
				// allocate a bigger vertex buffer to hold all the data.
				instanceVertexBuffer = new DynamicVertexBuffer(device,
															   VertexInstanceWorldColorIndex.VertexDeclaration,
															   instances.Length,
															   BufferUsage.WriteOnly);
			}

			// Upload the data for each instance to the vertex buffer.
			instanceVertexBuffer.SetData(instances,
										 0,
										 instances.Length,
										 SetDataOptions.Discard);

			// Loop over all the model meshes.
			foreach(ModelMesh mesh in model.Meshes)
			{
				// Loop over all the parts making up each mesh.
				foreach(ModelMeshPart meshPart in mesh.MeshParts)
				{
		// Tell the GPU to read from both the model vertex buffer plus our instanceVertexBuffer.
		device.SetVertexBuffers(
			new VertexBufferBinding(meshPart.VertexBuffer,
									meshPart.VertexOffset, 0),
			new VertexBufferBinding(instanceVertexBuffer, 0, 1)
			);

					device.Indices = meshPart.IndexBuffer;

		// Set up the instance rendering effect.
		Effect effect = meshPart.Effect;

		// Throws if the effect lacks a technique named after the enum value.
		effect.CurrentTechnique = effect.Techniques[technique.ToString()];

		effect.Parameters["World"].SetValue(modelBones[mesh.ParentBone.Index]);
		effect.Parameters["View"].SetValue(view);
		effect.Parameters["Projection"].SetValue(projection);

		// Draw all the instance copies in a single call.
		foreach(EffectPass pass in effect.CurrentTechnique.Passes)
		{
			pass.Apply();
			device.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0,
			   meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount,
			   instances.Length);
		}

				}
			}

			// Reset the device back to normal (non-instancing) vertex streams.
			device.Indices = null;
			device.SetVertexBuffers(null);
		}

		#endregion
	}
}
