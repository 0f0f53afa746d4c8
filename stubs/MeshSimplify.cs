// Stand-in for the mesh-simplification asset: a small edge-collapse simplifier. The first run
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
	/// Merges the vertices at the two ends of the shortest edge into one, at the mean of the
	/// vertices merged into them, until about the given share of the vertices is left or no edge
	/// is; a triangle whose corners fall into fewer than three merged vertices is dropped. A mesh
	/// with triangles keeps at least three vertices, and so a triangle, unless the share is 0.
	/// </summary>
	private static Mesh Cluster(Mesh source, float amount) {
		Vector3[] vertices = source.vertices;
		int count;
		int[] cells = Collapse(vertices, source.triangles, amount, out count);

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

	//the merged vertex of each vertex, numbered in the order they are first met; count is how many
	private static int[] Collapse(Vector3[] vertices, int[] triangles, float amount, out int count) {
		int target = Mathf.RoundToInt(vertices.Length * amount);
		if(amount > 0 && triangles.Length > 0)
			target = Mathf.Max(target, 3);
		int[] into = new int[vertices.Length], members = new int[vertices.Length], version = new int[vertices.Length];
		Vector3[] sums = (Vector3[])vertices.Clone();
		HashSet<int>[] neighbours = new HashSet<int>[vertices.Length];
		for(int v = 0; v < vertices.Length; v++) {
			into[v] = v;
			members[v] = 1;
			neighbours[v] = new HashSet<int>();
		}
		for(int t = 0; t + 2 < triangles.Length; t += 3) {
			for(int k = 0; k < 3; k++) {
				int a = triangles[t + k], b = triangles[t + (k + 1) % 3];
				if(a != b) {
					neighbours[a].Add(b);
					neighbours[b].Add(a);
				}
			}
		}
		//an edge is out of date once either end has merged again
		PriorityQueue<(int a, int b, int versionA, int versionB), float> edges = new PriorityQueue<(int, int, int, int), float>();
		void Push(int a, int b) {
			edges.Enqueue((a, b, version[a], version[b]), (sums[a] / members[a] - sums[b] / members[b]).sqrMagnitude);
		}
		for(int a = 0; a < vertices.Length; a++) {
			foreach(int b in neighbours[a]) {
				if(a < b)
					Push(a, b);
			}
		}
		count = vertices.Length;
		(int a, int b, int versionA, int versionB) edge;
		float length;
		while(count > target && edges.TryDequeue(out edge, out length)) {
			int keep = edge.a, gone = edge.b;
			if(version[keep] != edge.versionA || version[gone] != edge.versionB)
				continue;
			sums[keep] += sums[gone];
			members[keep] += members[gone];
			into[gone] = keep;
			version[keep]++;
			version[gone]++;
			count--;
			neighbours[keep].Remove(gone);
			foreach(int other in neighbours[gone]) {
				if(other == keep)
					continue;
				neighbours[other].Remove(gone);
				neighbours[other].Add(keep);
				neighbours[keep].Add(other);
			}
			foreach(int other in neighbours[keep])
				Push(keep, other);
		}

		int[] numbers = new int[vertices.Length], cells = new int[vertices.Length];
		count = 0;
		for(int v = 0; v < vertices.Length; v++)
			numbers[v] = -1;
		for(int v = 0; v < vertices.Length; v++) {
			int merged = v;
			while(into[merged] != merged)
				merged = into[merged];
			if(numbers[merged] < 0)
				numbers[merged] = count++;
			cells[v] = numbers[merged];
		}
		return cells;
	}
}
