// Stand-in for the mesh-simplification asset: a small vertex-clustering simplifier. The first run
// keeps the original of every mesh under its object; each run rebuilds every mesh from its
// original, keeping about the given share of its vertices, a frame per mesh.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MeshSimplify : MonoBehaviour { }

public class RuntimeMeshSimplifier : MonoBehaviour {
	public bool Finished { get; private set; }
	public string ProgressTitle { get; private set; }
	public float ProgressPercent { get; private set; }

	//the mesh holders under this object with their original meshes
	private List<Component> holders;
	private List<Mesh> originals;

	public void ResetProgress() {
		Finished = false;
		ProgressTitle = "";
		ProgressPercent = 0;
	}

	/// <summary>
	/// amount is the share of vertices to keep, from 0 to 1; 1 gives the originals back.
	/// </summary>
	public IEnumerator ComputeMeshWithVertices(float amount) {
		if(originals == null) {
			holders = new List<Component>();
			originals = new List<Mesh>();
			foreach(MeshFilter filter in GetComponentsInChildren<MeshFilter>()) {
				holders.Add(filter);
				originals.Add(filter.sharedMesh);
			}
			foreach(SkinnedMeshRenderer skinned in GetComponentsInChildren<SkinnedMeshRenderer>()) {
				holders.Add(skinned);
				originals.Add(skinned.sharedMesh);
			}
		}
		for(int i = 0; i < originals.Count; i++) {
			ProgressTitle = "Simplifying " + originals[i].name;
			ProgressPercent = 100f * i / originals.Count;
			Mesh simplified = amount >= 1 ? originals[i] : Cluster(originals[i], amount);
			if(holders[i] is MeshFilter filter)
				filter.sharedMesh = simplified;
			else
				((SkinnedMeshRenderer)holders[i]).sharedMesh = simplified;
			yield return null;
		}
		ProgressTitle = "Done";
		ProgressPercent = 100;
		Finished = true;
	}

	/// <summary>
	/// A grid over the mesh's bounds, its cells as small as keeps the occupied ones within the
	/// target; each occupied cell becomes one vertex, the mean of the vertices in it, and a triangle
	/// whose corners fall into fewer than three cells is dropped.
	/// </summary>
	private static Mesh Cluster(Mesh source, float amount) {
		Vector3[] vertices = source.vertices;
		int target = Mathf.Max(1, Mathf.RoundToInt(vertices.Length * amount));
		Bounds bounds = source.bounds;
		float largest = Mathf.Max(bounds.size.x, Mathf.Max(bounds.size.y, bounds.size.z));
		float low = 0, high = largest * 1.01f + 1e-6f;
		int count;
		int[] cells = Cells(vertices, bounds.min, high, out count);
		for(int step = 0; step < 24; step++) {
			float size = (low + high) / 2;
			int triedCount;
			int[] tried = Cells(vertices, bounds.min, size, out triedCount);
			if(triedCount <= target) {
				high = size;
				cells = tried;
				count = triedCount;
			}
			else {
				low = size;
			}
		}

		Vector3[] sums = new Vector3[count], normalSums = new Vector3[count];
		Vector2[] uvSums = new Vector2[count];
		int[] members = new int[count];
		Vector3[] normals = source.normals;
		Vector2[] uv = source.uv;
		for(int v = 0; v < vertices.Length; v++) {
			int c = cells[v];
			sums[c] += vertices[v];
			if(normals.Length == vertices.Length)
				normalSums[c] += normals[v];
			if(uv.Length == vertices.Length)
				uvSums[c] += uv[v];
			members[c]++;
		}
		for(int c = 0; c < count; c++) {
			sums[c] /= members[c];
			normalSums[c] = normalSums[c].normalized;
			uvSums[c] /= members[c];
		}

		Mesh mesh = new Mesh { name = source.name };
		mesh.vertices = sums;
		mesh.normals = normalSums;
		mesh.uv = uvSums;
		mesh.subMeshCount = source.subMeshCount;
		for(int s = 0; s < source.subMeshCount; s++) {
			int[] triangles = source.GetTriangles(s);
			List<int> kept = new List<int>();
			for(int t = 0; t + 2 < triangles.Length; t += 3) {
				int a = cells[triangles[t]], b = cells[triangles[t + 1]], c = cells[triangles[t + 2]];
				if(a != b && b != c && a != c) {
					kept.Add(a);
					kept.Add(b);
					kept.Add(c);
				}
			}
			mesh.SetTriangles(kept.ToArray(), s);
		}
		return mesh;
	}

	//the cell of each vertex, cells numbered in the order they are first met; count is how many
	private static int[] Cells(Vector3[] vertices, Vector3 min, float size, out int count) {
		Dictionary<(int, int, int), int> numbers = new Dictionary<(int, int, int), int>();
		int[] cells = new int[vertices.Length];
		for(int v = 0; v < vertices.Length; v++) {
			Vector3 p = (vertices[v] - min) / size;
			(int, int, int) key = (Mathf.FloorToInt(p.x), Mathf.FloorToInt(p.y), Mathf.FloorToInt(p.z));
			int number;
			if(!numbers.TryGetValue(key, out number)) {
				number = numbers.Count;
				numbers[key] = number;
			}
			cells[v] = number;
		}
		count = numbers.Count;
		return cells;
	}
}
