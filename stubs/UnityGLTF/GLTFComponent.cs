// Stand-in for the glTF loader plug-in's GLTFComponent, over SharpGLTF: it reads a .glb stream, or
// the .gltf file at GLTFUri with its buffers and images beside it, and builds the model as the
// newest child of its own object, turned into the engine's left-handed axes (z mirrored, each
// triangle's winding reversed). It reports its progress to OpenGLTF and yields a frame between
// assets. A file SharpGLTF can't read throws out of the coroutine.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Gltf = SharpGLTF.Schema2;

namespace UnityGLTF {
	/// <summary>
	/// Only base colour with its texture, metallic and glossiness are carried into the material
	/// here, while the plug-in's own importer also reads normal, occlusion and emissive maps.
	/// </summary>
	public class GLTFComponent : MonoBehaviour {
		public string GLTFUri;

		public IEnumerator Load(Stream glbStream) {
			Gltf.ModelRoot gltf;
			try {
				gltf = glbStream != null ? Gltf.ModelRoot.ReadGLB(glbStream) : Gltf.ModelRoot.Load(GLTFUri);
			}
			finally {
				if(glbStream != null)
					glbStream.Close();
			}
			OpenGLTF.Instance.SetTotalAssets(gltf.LogicalMeshes.Count + gltf.LogicalMaterials.Count + gltf.LogicalTextures.Count + gltf.LogicalAnimations.Count);
			int step = 0;

			Texture2D[] textures = new Texture2D[gltf.LogicalTextures.Count];
			foreach(Gltf.Texture texture in gltf.LogicalTextures) {
				Texture2D made = new Texture2D(1, 1) { name = texture.Name };
				if(texture.PrimaryImage != null && made.LoadImage(texture.PrimaryImage.Content.Content.ToArray()))
					textures[texture.LogicalIndex] = made;
				OpenGLTF.Instance.Progress(++step, "Texture");
				yield return null;
			}
			Material[] materials = new Material[gltf.LogicalMaterials.Count];
			foreach(Gltf.Material material in gltf.LogicalMaterials) {
				materials[material.LogicalIndex] = MakeMaterial(material, textures);
				OpenGLTF.Instance.Progress(++step, "Material");
				yield return null;
			}
			Mesh[] meshes = new Mesh[gltf.LogicalMeshes.Count];
			foreach(Gltf.Mesh mesh in gltf.LogicalMeshes) {
				meshes[mesh.LogicalIndex] = MakeMesh(mesh);
				OpenGLTF.Instance.Progress(++step, "Mesh");
				yield return null;
			}
			List<string> animations = new List<string>();
			// Each animation becomes only a named state with no keyframes in this stub, whereas
			// the plug-in builds animation clips from the channels.
			foreach(Gltf.Animation animation in gltf.LogicalAnimations) {
				animations.Add(animation.Name ?? "Animation" + animation.LogicalIndex);
				OpenGLTF.Instance.Progress(++step, "Animation");
				yield return null;
			}

			//the whole model at once, so that a load stopped on the way leaves nothing behind
			GameObject root = new GameObject(Path.GetFileNameWithoutExtension(GLTFUri));
			root.transform.SetParent(transform, false);
			foreach(Gltf.Node node in gltf.LogicalNodes) {
				if(node.VisualParent == null)
					MakeNode(node, root.transform, meshes, materials);
			}
			if(animations.Count > 0) {
				Animation animationComponent = root.AddComponent<Animation>();
				foreach(string name in animations)
					animationComponent.AddState(name);
			}
		}

		private static void MakeNode(Gltf.Node node, Transform parent, Mesh[] meshes, Material[] materials) {
			GameObject go = new GameObject(node.Name ?? "Node" + node.LogicalIndex);
			go.transform.SetParent(parent, false);
			SharpGLTF.Transforms.AffineTransform local = node.LocalTransform.GetDecomposed();
			go.transform.localPosition = new Vector3(local.Translation.X, local.Translation.Y, -local.Translation.Z);
			go.transform.localRotation = new Quaternion(-local.Rotation.X, -local.Rotation.Y, local.Rotation.Z, local.Rotation.W);
			go.transform.localScale = new Vector3(local.Scale.X, local.Scale.Y, local.Scale.Z);
			if(node.Mesh != null) {
				Material[] shared = new Material[node.Mesh.Primitives.Count];
				for(int i = 0; i < shared.Length; i++) {
					Gltf.Material material = node.Mesh.Primitives[i].Material;
					shared[i] = material != null ? materials[material.LogicalIndex] : new Material(Shader.Find("GLTF/PbrMetallicRoughness"));
				}
				Renderer renderer;
				// A skinned node gets its mesh here but no bones or bone weights, unlike the
				// plug-in, which sets up the skin's joints.
				if(node.Skin != null) {
					SkinnedMeshRenderer skinned = go.AddComponent<SkinnedMeshRenderer>();
					skinned.sharedMesh = meshes[node.Mesh.LogicalIndex];
					renderer = skinned;
				}
				else {
					go.AddComponent<MeshFilter>().sharedMesh = meshes[node.Mesh.LogicalIndex];
					renderer = go.AddComponent<MeshRenderer>();
				}
				renderer.sharedMaterials = shared;
			}
			foreach(Gltf.Node child in node.VisualChildren)
				MakeNode(child, go.transform, meshes, materials);
		}

		private static Material MakeMaterial(Gltf.Material source, Texture2D[] textures) {
			Gltf.MaterialChannel? specular = source.FindChannel("SpecularGlossiness"), metallicRoughness = source.FindChannel("MetallicRoughness");
			bool specularGlossiness = specular.HasValue;
			Material material = new Material(Shader.Find(specularGlossiness ? "GLTF/PbrSpecularGlossiness" : "GLTF/PbrMetallicRoughness")) { name = source.Name };
			Gltf.MaterialChannel? baseColor = source.FindChannel(specularGlossiness ? "Diffuse" : "BaseColor");
			if(baseColor.HasValue) {
				System.Numerics.Vector4 c = baseColor.Value.Color;
				material.color = new Color(c.X, c.Y, c.Z, c.W);
				if(baseColor.Value.Texture != null)
					material.mainTexture = textures[baseColor.Value.Texture.LogicalIndex];
			}
			if(specularGlossiness) {
				material.SetFloat("_Metallic", 0);
				material.SetFloat("_Glossiness", specular.Value.GetFactor("GlossinessFactor"));
			}
			else if(metallicRoughness.HasValue) {
				material.SetFloat("_Metallic", metallicRoughness.Value.GetFactor("MetallicFactor"));
				material.SetFloat("_Glossiness", 1 - metallicRoughness.Value.GetFactor("RoughnessFactor"));
			}
			return material;
		}

		//one submesh per primitive
		private static Mesh MakeMesh(Gltf.Mesh source) {
			List<Vector3> vertices = new List<Vector3>(), normals = new List<Vector3>();
			List<Vector2> uv = new List<Vector2>();
			List<int[]> submeshes = new List<int[]>();
			foreach(Gltf.MeshPrimitive primitive in source.Primitives) {
				int offset = vertices.Count;
				IList<System.Numerics.Vector3> positions = primitive.GetVertexAccessor("POSITION").AsVector3Array();
				Gltf.Accessor normalAccessor = primitive.GetVertexAccessor("NORMAL");
				Gltf.Accessor uvAccessor = primitive.GetVertexAccessor("TEXCOORD_0");
				IList<System.Numerics.Vector3> primitiveNormals = normalAccessor != null ? normalAccessor.AsVector3Array() : null;
				IList<System.Numerics.Vector2> primitiveUv = uvAccessor != null ? uvAccessor.AsVector2Array() : null;
				for(int i = 0; i < positions.Count; i++) {
					vertices.Add(new Vector3(positions[i].X, positions[i].Y, -positions[i].Z));
					normals.Add(primitiveNormals != null ? new Vector3(primitiveNormals[i].X, primitiveNormals[i].Y, -primitiveNormals[i].Z) : Vector3.zero);
					//the image's first row is the top in glTF and the bottom in the engine
					uv.Add(primitiveUv != null ? new Vector2(primitiveUv[i].X, 1 - primitiveUv[i].Y) : Vector2.zero);
				}
				List<int> triangles = new List<int>();
				foreach((int a, int b, int c) in primitive.GetTriangleIndices()) {
					triangles.Add(offset + a);
					triangles.Add(offset + c);
					triangles.Add(offset + b);
				}
				submeshes.Add(triangles.ToArray());
			}
			Mesh mesh = new Mesh { name = source.Name };
			mesh.vertices = vertices.ToArray();
			mesh.normals = normals.ToArray();
			mesh.uv = uv.ToArray();
			mesh.subMeshCount = submeshes.Count;
			for(int i = 0; i < submeshes.Count; i++)
				mesh.SetTriangles(submeshes[i], i);
			return mesh;
		}
	}
}
