using UnityEngine;

using QuataTor;


namespace QuataTorComponents
{
	/// <summary>
	/// Moves, rotates and scales a mesh in place in its own space.
	/// </summary>
	public class TRSModifier : MeshModifierBase
	{
		public Vector3 position = Vector3.zero;
		public Vector3 rotation = Vector3.zero;
		public Vector3 scale = Vector3.one;

		public override void ModifyMesh(Mesh mesh)
		{
			Vector3[] vertices = mesh.vertices;
			Vector3[] normals = mesh.normals;

			Matrix4x4 matrix = Matrix4x4.TRS(position, Quaternion.Euler(rotation), scale);

			for (int i = 0; i < vertices.Length; i++)
			{
				vertices[i] = matrix.MultiplyPoint3x4(vertices[i]);
			}

			Matrix4x4 normalMatrix = matrix.inverse.transpose;

			for (int i = 0; i < normals.Length; i++)
			{
				// Normals use the inverse transpose and are renormalised, so non-uniform or non-unit
				// scale keeps them perpendicular and of unit length.
				normals[i] = normalMatrix.MultiplyVector(normals[i]).normalized;
			}

			mesh.vertices = vertices;
			mesh.normals = normals;
			mesh.RecalculateBounds();
		}
	}
}
