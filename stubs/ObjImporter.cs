// Stand-in for the OBJ import asset's importer: it reads the material specs of a .mtl and turns
// .obj text into the engine's meshes and materials, a child per group and a submesh per
// material, mirrored into the engine's left-handed axes unless the file is right-handed already.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Reads .mtl text into one Hashtable per newmtl block, and turns .obj text into a root GameObject
/// holding meshes, handed to a callback by a coroutine that yields once every thousand lines.
/// Polygons are fanned into triangles. Corners that share position, UV and normal indices share one
/// vertex. The two flags decide whether each group gets its own child and each material its own
/// submesh. A line that fails to parse, or a file with no faces, gives null to the callback.
/// </summary>
public static class ObjImporter {
	private const int linesPerFrame = 1000;

	//one table per newmtl: its name, diffuse colour and map file names
	public static Hashtable[] ImportMaterialSpecs(string mtl) {
		List<Hashtable> specs = new List<Hashtable>();
		Hashtable current = null;
		foreach(string line in mtl.Split('\n')) {
			string[] words = Words(line);
			if(words.Length == 0)
				continue;
			if(words[0] == "newmtl") {
				current = new Hashtable { { "name", line.Trim().Substring(6).Trim() } };
				specs.Add(current);
			}
			else if(current == null || words.Length < 2)
				continue;
			else if(words[0] == "Kd" && words.Length >= 4)
				current["diffuseColor"] = new Color(Number(words[1]), Number(words[2]), Number(words[3]));
			else if(words[0] == "map_Kd")
				current["mainTexName"] = words[words.Length - 1];
			else if(words[0] == "map_Ks")
				current["specularTexName"] = words[words.Length - 1];
			else if(words[0] == "map_Bump" || words[0] == "bump")
				current["bumpTexName"] = words[words.Length - 1];
			else if(words[0] == "map_Ke")
				current["emissionTexName"] = words[words.Length - 1];
		}
		return specs.ToArray();
	}

	private class Group {
		public string name;
		public List<string> materials = new List<string>();
		public List<List<int[]>> faces = new List<List<int[]>>();
	}

	public static IEnumerator ImportInBackground(string obj, string mtl, Hashtable textures, Quaternion rotate, Vector3 scale, Vector3 translate,
		Action<GameObject> result, bool gameObjectPerGrp, bool subMeshPerGrp, bool usesRightHanded) {
		List<Vector3> positions = new List<Vector3>(), normals = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		List<Group> groups = new List<Group> { new Group { name = "default" } };
		string material = "default";
		bool anyFace = false;
		string[] lines = obj.Split('\n');
		for(int l = 0; l < lines.Length; l++) {
			if(l % linesPerFrame == linesPerFrame - 1)
				yield return null;
			string[] words = Words(lines[l]);
			if(words.Length == 0)
				continue;
			//a file it cannot read gives no object
			try {
				switch(words[0]) {
					case "v":
						Vector3 p = Vector3.Scale(Vector(words), scale);
						positions.Add(rotate * (usesRightHanded ? p : new Vector3(-p.x, p.y, p.z)) + translate);
						break;
					case "vn":
						Vector3 n = Vector(words);
						normals.Add(rotate * (usesRightHanded ? n : new Vector3(-n.x, n.y, n.z)));
						break;
					case "vt":
						uvs.Add(new Vector2(Number(words[1]), words.Length > 2 ? Number(words[2]) : 0));
						break;
					case "o":
					case "g":
						if(gameObjectPerGrp)
							groups.Add(new Group { name = words.Length > 1 ? string.Join(" ", words, 1, words.Length - 1) : "group" + groups.Count });
						break;
					case "usemtl":
						material = words.Length > 1 ? words[1] : "default";
						break;
					case "f":
						Group group = groups[groups.Count - 1];
						string key = subMeshPerGrp ? material : "all";
						int section = group.materials.IndexOf(key);
						if(section < 0) {
							group.materials.Add(key);
							group.faces.Add(new List<int[]>());
							section = group.materials.Count - 1;
						}
						List<int[]> corners = new List<int[]>();
						for(int i = 1; i < words.Length; i++)
							corners.Add(Corner(words[i], positions.Count, uvs.Count, normals.Count));
						//a polygon is fanned into triangles
						for(int i = 1; i + 1 < corners.Count; i++) {
							group.faces[section].Add(corners[0]);
							group.faces[section].Add(usesRightHanded ? corners[i] : corners[i + 1]);
							group.faces[section].Add(usesRightHanded ? corners[i + 1] : corners[i]);
							anyFace = true;
						}
						break;
				}
			}
			catch(Exception) {
				result(null);
				yield break;
			}
		}
		if(!anyFace) {
			result(null);
			yield break;
		}

		Dictionary<string, Material> materials = MakeMaterials(mtl, textures);
		GameObject root = new GameObject("Imported OBJ file");
		foreach(Group group in groups) {
			if(group.faces.Count == 0)
				continue;
			GameObject holder = root;
			if(gameObjectPerGrp) {
				holder = new GameObject(group.name);
				holder.transform.SetParent(root.transform, false);
			}
			//one vertex per distinct position, coordinate and normal
			Dictionary<string, int> index = new Dictionary<string, int>();
			List<Vector3> vertices = new List<Vector3>(), vertexNormals = new List<Vector3>();
			List<Vector2> vertexUvs = new List<Vector2>();
			Mesh mesh = new Mesh { name = group.name };
			List<int[]> submeshes = new List<int[]>();
			Material[] shared = new Material[group.faces.Count];
			for(int s = 0; s < group.faces.Count; s++) {
				int[] triangles = new int[group.faces[s].Count];
				for(int i = 0; i < triangles.Length; i++) {
					int[] c = group.faces[s][i];
					string id = c[0] + "/" + c[1] + "/" + c[2];
					if(!index.TryGetValue(id, out triangles[i])) {
						triangles[i] = vertices.Count;
						index[id] = vertices.Count;
						vertices.Add(positions[c[0]]);
						vertexUvs.Add(c[1] >= 0 ? uvs[c[1]] : Vector2.zero);
						vertexNormals.Add(c[2] >= 0 ? normals[c[2]] : Vector3.zero);
					}
				}
				submeshes.Add(triangles);
				string name = subMeshPerGrp ? group.materials[s] : material;
				if(!materials.TryGetValue(name, out shared[s])) {
					shared[s] = new Material(Shader.Find("Standard")) { name = name };
					materials[name] = shared[s];
				}
			}
			mesh.vertices = vertices.ToArray();
			mesh.uv = vertexUvs.ToArray();
			mesh.normals = vertexNormals.ToArray();
			mesh.subMeshCount = submeshes.Count;
			for(int s = 0; s < submeshes.Count; s++)
				mesh.SetTriangles(submeshes[s], s);
			if(normals.Count == 0)
				mesh.RecalculateNormals();
			holder.AddComponent<MeshFilter>().sharedMesh = mesh;
			holder.AddComponent<MeshRenderer>().sharedMaterials = shared;
		}
		result(root);
	}

	//the "Standard" shader, the diffuse colour and the maps the .mtl names, found in textures by file name
	private static Dictionary<string, Material> MakeMaterials(string mtl, Hashtable textures) {
		Dictionary<string, Material> materials = new Dictionary<string, Material>();
		if(string.IsNullOrEmpty(mtl))
			return materials;
		foreach(Hashtable spec in ImportMaterialSpecs(mtl)) {
			Material material = new Material(Shader.Find("Standard")) { name = (string)spec["name"] };
			if(spec.ContainsKey("diffuseColor"))
				material.color = (Color)spec["diffuseColor"];
			if(textures != null) {
				if(spec.ContainsKey("mainTexName") && textures[spec["mainTexName"]] != null)
					material.mainTexture = (Texture2D)textures[spec["mainTexName"]];
				if(spec.ContainsKey("specularTexName") && textures[spec["specularTexName"]] != null)
					material.SetTexture("_SpecGlossMap", (Texture2D)textures[spec["specularTexName"]]);
				if(spec.ContainsKey("bumpTexName") && textures[spec["bumpTexName"]] != null)
					material.SetTexture("_BumpMap", (Texture2D)textures[spec["bumpTexName"]]);
				if(spec.ContainsKey("emissionTexName") && textures[spec["emissionTexName"]] != null)
					material.SetTexture("_EmissionMap", (Texture2D)textures[spec["emissionTexName"]]);
			}
			materials[material.name] = material;
		}
		return materials;
	}

	//v, v/vt, v//vn or v/vt/vn; 1-based, or negative from the end; -1 where a part is missing; one
	//that names no element read so far throws
	private static int[] Corner(string word, int positionCount, int uvCount, int normalCount) {
		string[] parts = word.Split('/');
		int[] counts = { positionCount, uvCount, normalCount };
		int[] corner = { -1, -1, -1 };
		for(int i = 0; i < parts.Length && i < 3; i++) {
			if(parts[i].Length == 0)
				continue;
			int value = int.Parse(parts[i], CultureInfo.InvariantCulture);
			corner[i] = value < 0 ? counts[i] + value : value - 1;
			if(corner[i] < 0 || corner[i] >= counts[i])
				throw new IndexOutOfRangeException(word + " names no element read so far");
		}
		return corner;
	}

	private static string[] Words(string line) {
		int comment = line.IndexOf('#');
		if(comment >= 0)
			line = line.Substring(0, comment);
		return line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
	}

	private static Vector3 Vector(string[] words) {
		return new Vector3(Number(words[1]), Number(words[2]), Number(words[3]));
	}

	private static float Number(string word) {
		return float.Parse(word, CultureInfo.InvariantCulture);
	}
}
