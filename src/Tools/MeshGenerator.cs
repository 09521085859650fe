/*
 * Builds a flat ring mesh in the XY plane facing -Z, optionally with a second band that stands
 * along Z, and turns a mesh two-sided. CreateRing lays vertices out in inner/outer pairs around
 * the circle, then joins each pair to the next with two triangles. MakeDoubleSided reads a mesh's
 * arrays and writes them back with a mirrored copy appended.
 */
using UnityEngine;

namespace Galtenor.Tools
{
	public static class MeshGenerator
	{		
		public static Mesh CreateRing(float radius, bool crossedRing = false, float thickness = 0.5f, int numVertices = 25)
		{
			Mesh ringMesh = new Mesh();
			int meshPiece = crossedRing ? 2 : 1;
			// One extra pair repeats the starting angle, so U can run from 0 to 1 without
			// wrapping; with 25 vertices this gives 26 pairs, where the last pair sits on the
			// first.
			int vertSide = numVertices + 1;
			ExposedList<Vector3> vertices = new ExposedList<Vector3>(vertSide * 2 * meshPiece);
			ExposedList<Vector2> uv = new ExposedList<Vector2>(vertSide * 2 * meshPiece);
			ExposedList<Vector3> normals = new ExposedList<Vector3>(vertSide * 2 * meshPiece);		

			float ir = radius - thickness*0.5f;
			float or = radius + thickness*0.5f;			

			Vector3 normal = new Vector3(0, 0, -1);
			float angle1,x,y;

			for (int c = 0; c < vertSide; c++)
			{
				float uC = ((float)c)/((float)vertSide-1);
				angle1 = uC*Mathf.PI*2;

				// The negated cosine makes the ring start, at u = 0, on the -X side.
				x = -Mathf.Cos(angle1);
				y = Mathf.Sin(angle1);
				vertices.Add(new Vector3(x, y) * ir);
				vertices.Add(new Vector3(x, y) * or);

				normals.Add(normal);
				normals.Add(normal);

				uv.Add(new Vector2(uC,0));
				uv.Add(new Vector2(uC,1));
			}

			if (crossedRing)
			{
				normal.z = 0;
				for (int c = 0; c < vertSide; c++)
				{
					float uC = ((float)c)/((float)vertSide-1);
					float angle = uC*Mathf.PI*2;
					normal.x = -Mathf.Cos(angle);
					normal.y = Mathf.Sin(angle);

					x = normal.x * radius;
					y = normal.y * radius;

					// The crossed band lies on the ring's centre radius, spans from -thickness to
					// +thickness along Z, and has normals pointing radially outward.
					vertices.Add(new Vector3(x,y,-thickness));
					vertices.Add(new Vector3(x,y,thickness));

					normals.Add(normal);
					normals.Add(normal);

					uv.Add(new Vector2(uC,0));
					uv.Add(new Vector2(uC,1));
				}
			}

			ringMesh.vertices = vertices.StrictLengthArray;
			ringMesh.normals = normals.StrictLengthArray;
			ringMesh.uv = uv.StrictLengthArray;

			int trianglesCount = (vertSide - 1) * meshPiece * 2;
			ExposedList<int> indices = new ExposedList<int>(trianglesCount*3);
			int numQuads = trianglesCount / 2;
			for(int i = 0; i < numQuads; i++) {
				// The division skips the closing pair at the end of the first band; with vertSide
				// 26, quad 25 starts at (25 + 1) * 2 = 52, the first vertex of the second band.
				int offset = (i + i/(vertSide-1))*2;
				int idx0 = offset;
				int idx1 = offset+1;
				int idx2 = offset+2;
				int idx3 = offset+3;				

				// Each quad's two triangles are (0,1,2) and (2,1,3) relative to the offset, so
				// both share the same winding.
				indices.Add(idx0);
				indices.Add(idx1);
				indices.Add(idx2);

				indices.Add(idx2);
				indices.Add(idx1);
				indices.Add(idx3);
			}

			ringMesh.SetIndices(indices.StrictLengthArray, MeshTopology.Triangles, 0);
			return ringMesh;
		}

		public static void MakeDoubleSided(Mesh mesh)
		{
			Vector2[] oUvs = mesh.uv;
			Vector3[] oVerts = mesh.vertices;
			Vector3[] oNorms = mesh.normals;
			int[] oTris = mesh.triangles;

			int numVerts = oVerts.Length;
			int numTris = oTris.Length;
			int[] tris = new int[numTris*2];
			Vector2[] uvs = new Vector2[numVerts*2];
			Vector3[] verts = new Vector3[numVerts*2];
			Vector3[] norms = new Vector3[numVerts*2];

			for(int i = 0; i < numVerts; i++) {
				verts[i] = verts[i+numVerts] = oVerts[i];
				uvs[i] = uvs[i+numVerts] = oUvs[i];
				// When the mesh has no normals, norms stays all zero and is still assigned.
				if(oNorms.Length > 0) {
					norms[i] = oNorms[i];
					norms[i+numVerts] = -oNorms[i];
				}
			}

			for(int i = 0; i < numTris; i += 3)
			{ 
				tris[i] = oTris[i];
				tris[i+1] = oTris[i+1];
				tris[i+2] = oTris[i+2];

				// The copy points into the duplicated vertices with its last two indices swapped,
				// which reverses the winding; with 4 vertices, triangle (0,1,2) becomes (4,6,5).
				int off = i + numTris;
				tris[off] = oTris[i] + numVerts;
				tris[off+2] = oTris[i+1] + numVerts;
				tris[off+1] = oTris[i+2] + numVerts;
			}

			mesh.vertices = verts;
			mesh.uv = uvs;
			mesh.normals = norms;
			mesh.triangles = tris;
		}
	}
}
