using System;
using System.IO;
using System.IO.Compression;
using System.Text;

/// <summary>
/// Small model files for the tests: a triangle two wide and one high as .gltf (with its .bin and
/// image beside it), .glb, .obj (with .mtl and images) and zips of them.
/// </summary>
static class Models {
	//a 2x2 red PNG
	public static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAYAAABytg0kAAAAEUlEQVR4nGP4z8DwH4QZYAwAR8oH+WdZbrcAAAAASUVORK5CYII=");

	public static string Folder() {
		string folder = Path.Combine(TestSetup.Home, "models", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		return folder;
	}

	/// <summary>
	/// A node at (0, 0, 1) holding the triangle; optionally a spin animation, a specular-glossiness
	/// material and a child node 4 to its right holding the triangle too. A base-colour image.
	/// </summary>
	public static string Gltf(string folder, string name, bool animated = false, bool specularGlossiness = false, bool child = false) {
		MemoryStream data = new MemoryStream();
		BinaryWriter writer = new BinaryWriter(data);
		foreach(float f in new float[] { 0, 0, 0, 2, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 1 })
			writer.Write(f);
		foreach(ushort i in new ushort[] { 0, 1, 2, 0 })
			writer.Write(i);
		foreach(float f in new float[] { 0, 1, 0, 0, 0, 1, 0, 0.7071f, 0, 0.7071f })
			writer.Write(f);
		File.WriteAllBytes(Path.Combine(folder, name + ".bin"), data.ToArray());
		File.WriteAllBytes(Path.Combine(folder, name + ".png"), Png);
		string material = specularGlossiness
			? "\"extensions\":{\"KHR_materials_pbrSpecularGlossiness\":{\"diffuseFactor\":[0,1,0,1],\"glossinessFactor\":0.4,\"diffuseTexture\":{\"index\":0}}}"
			: "\"pbrMetallicRoughness\":{\"baseColorFactor\":[1,0,0,1],\"metallicFactor\":0.25,\"roughnessFactor\":0.75,\"baseColorTexture\":{\"index\":0}}";
		string animation = animated
			? ",\"animations\":[{\"name\":\"Spin\",\"channels\":[{\"sampler\":0,\"target\":{\"node\":0,\"path\":\"rotation\"}}],\"samplers\":[{\"input\":3,\"output\":4}]}]"
			: "";
		string json = "{\"asset\":{\"version\":\"2.0\"}," + (specularGlossiness ? "\"extensionsUsed\":[\"KHR_materials_pbrSpecularGlossiness\"]," : "")
			+ "\"scene\":0,\"scenes\":[{\"nodes\":[0]}],\"nodes\":[{\"name\":\"Triangle\",\"mesh\":0,\"translation\":[0,0,1]"
			+ (child ? ",\"children\":[1]},{\"name\":\"Child\",\"mesh\":0,\"translation\":[4,0,0]}]," : "}],")
			+ "\"meshes\":[{\"name\":\"TriangleMesh\",\"primitives\":[{\"attributes\":{\"POSITION\":0,\"TEXCOORD_0\":1},\"indices\":2,\"material\":0}]}],"
			+ "\"materials\":[{\"name\":\"Paint\"," + material + "}],"
			+ "\"images\":[{\"uri\":\"" + name + ".png\"}],\"textures\":[{\"source\":0}],"
			+ "\"buffers\":[{\"uri\":\"" + name + ".bin\",\"byteLength\":108}],"
			+ "\"bufferViews\":[{\"buffer\":0,\"byteOffset\":0,\"byteLength\":36},{\"buffer\":0,\"byteOffset\":36,\"byteLength\":24},{\"buffer\":0,\"byteOffset\":60,\"byteLength\":6},{\"buffer\":0,\"byteOffset\":68,\"byteLength\":8},{\"buffer\":0,\"byteOffset\":76,\"byteLength\":32}],"
			+ "\"accessors\":[{\"bufferView\":0,\"componentType\":5126,\"count\":3,\"type\":\"VEC3\",\"min\":[0,0,0],\"max\":[2,1,0]},"
			+ "{\"bufferView\":1,\"componentType\":5126,\"count\":3,\"type\":\"VEC2\"},{\"bufferView\":2,\"componentType\":5123,\"count\":3,\"type\":\"SCALAR\"},"
			+ "{\"bufferView\":3,\"componentType\":5126,\"count\":2,\"type\":\"SCALAR\",\"min\":[0],\"max\":[1]},{\"bufferView\":4,\"componentType\":5126,\"count\":2,\"type\":\"VEC4\"}]"
			+ animation + "}";
		string path = Path.Combine(folder, name + ".gltf");
		File.WriteAllText(path, json);
		return path;
	}

	public static string Glb(string folder, string name) {
		string path = Path.Combine(folder, name + ".glb");
		SharpGLTF.Schema2.ModelRoot.Load(Gltf(Folder(), name)).SaveGLB(path);
		return path;
	}

	/// <summary>
	/// The triangle as a quad's half, in group "Front"; with mtl text, a .mtl beside it naming the
	/// red PNG "red.png" as its map.
	/// </summary>
	public static string Obj(string folder, string name, string mtl = null) {
		string path = Path.Combine(folder, name + ".obj");
		File.WriteAllText(path, (mtl != null ? "mtllib " + name + ".mtl\n" : "") + "v 0 0 0\nv 2 0 0\nv 0 1 0\nv 2 1 0\nvt 0 0\nvt 1 0\nvt 0 1\nvn 0 0 1\ng Front\nusemtl Paint\nf 1/1/1 2/2/1 3/3/1\nf -3//1 -1//1 -2//1\n");
		if(mtl != null) {
			File.WriteAllText(Path.Combine(folder, name + ".mtl"), mtl);
			File.WriteAllBytes(Path.Combine(folder, "red.png"), Png);
		}
		return path;
	}

	/// <summary>
	/// A row of flat 3x3-vertex patches in a folder of that name, a group (a mesh) each.
	/// </summary>
	public static string Grid(string name, int patches) {
		string folder = Path.Combine(Folder(), name);
		Directory.CreateDirectory(folder);
		StringBuilder obj = new StringBuilder();
		for(int i = 0; i < patches; i++) {
			obj.Append("g Patch" + i + "\n");
			for(int k = 0; k < 9; k++)
				obj.Append("v " + (3 * i + k % 3) + " " + k / 3 + " 0\n");
			foreach(int k in new[] { 0, 1, 3, 4 })
				obj.Append("f " + (k - 9) + " " + (k - 8) + " " + (k - 5) + " " + (k - 6) + "\n");
		}
		string path = Path.Combine(folder, name + ".obj");
		File.WriteAllText(path, obj.ToString());
		return path;
	}

	//a 2x1 24-bit TGA: a blue and a green pixel
	public static string Tga(string folder, string name) {
		string path = Path.Combine(folder, name + ".tga");
		byte[] header = { 0, 0, 2, 0, 0, 0, 0, 0, 0, 0, 0, 0, 2, 0, 1, 0, 24, 0 };
		byte[] pixels = { 255, 0, 0, 0, 255, 0 };
		File.WriteAllBytes(path, Concat(header, pixels));
		return path;
	}

	public static string Zip(string folder, string name, string contentFolder) {
		string path = Path.Combine(folder, name + ".zip");
		ZipFile.CreateFromDirectory(contentFolder, path);
		return path;
	}

	private static byte[] Concat(byte[] a, byte[] b) {
		byte[] all = new byte[a.Length + b.Length];
		a.CopyTo(all, 0);
		b.CopyTo(all, a.Length);
		return all;
	}
}
