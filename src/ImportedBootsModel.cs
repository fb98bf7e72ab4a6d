/*
 * Builds a boot mesh and lit material from a binary glTF embedded in the assembly, and creates
 * renderer objects that use them. Create calls Load on first use. Load splits the container into
 * its JSON and binary chunks and reads the first primitive's positions, normals, UVs and indices
 * through the accessor helpers. It then converts them to Unity's coordinate conventions and scale.
 * MakeMaterial follows the same JSON to pull the base-color image out of the binary chunk, and the
 * cached mesh and material are shared by the objects Create returns.
 */
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace WaterWalkingBoots;

internal static class ImportedBootsModel
{
    private const uint JsonChunk = 0x4E4F534A;
    private const uint BinaryChunk = 0x004E4942;
    /// <summary>
    /// Filled by Load and assigned through sharedMesh and sharedMaterial to every object Create
    /// builds.
    /// </summary>
    private static Mesh _mesh;
    private static Material _material;

    internal static Transform Create(Transform parent, int layer)
    {
        // Loads on the first call, or again whenever either cached asset is still null, for
        // example when an earlier Load threw partway.
        if (_mesh == null || _material == null)
            Load();
        var root = new GameObject("WWBootsImportedGLB");
        root.transform.SetParent(parent, false);
        root.layer = layer;
        root.AddComponent<MeshFilter>().sharedMesh = _mesh;
        var renderer = root.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = _material;
        // An index of -1 means the renderer samples no baked or realtime lightmap.
        renderer.lightmapIndex = -1;
        renderer.realtimeLightmapIndex = -1;
        return root.transform;
    }

    private static void Load()
    {
        using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("WaterWalkingBoots.Model.glb")
            ?? throw new System.IO.InvalidDataException("Embedded Water Walking Boots GLB is missing.");
        using var reader = new System.IO.BinaryReader(stream);
        // The first two header words must be the GLB magic value and container version 2. The
        // third is the total file length, which bounds the chunk loop.
        if (reader.ReadUInt32() != 0x46546C67 || reader.ReadUInt32() != 2)
            throw new System.IO.InvalidDataException("Boots model must be a glTF 2.0 binary file.");
        uint length = reader.ReadUInt32();
        string gltfText = null;
        byte[] binary = null;
        // Each chunk is a length, a type and that many bytes. Types other than JSON and BIN are
        // skipped, and a repeated type replaces the earlier chunk.
        while (stream.Position < length)
        {
            int chunkLength = reader.ReadInt32();
            uint chunkType = reader.ReadUInt32();
            byte[] chunk = reader.ReadBytes(chunkLength);
            // ReadBytes returns fewer bytes rather than throwing when the stream ends early, so a
            // short result is the only sign of truncation.
            if (chunk.Length != chunkLength)
                throw new System.IO.EndOfStreamException("Boots GLB has a truncated chunk.");
            if (chunkType == JsonChunk)
                gltfText = System.Text.Encoding.UTF8.GetString(chunk).TrimEnd('\0', ' ', '\t', '\r', '\n');
            else if (chunkType == BinaryChunk)
                binary = chunk;
        }
        if (gltfText == null || binary == null)
            throw new System.IO.InvalidDataException("Boots GLB is missing its mesh data.");

        var gltf = JObject.Parse(gltfText);
        // Only the first primitive of the first mesh is read, and any others are ignored. Its
        // POSITION, NORMAL, TEXCOORD_0 and indices entries must all exist.
        var primitive = (JObject)gltf["meshes"][0]!["primitives"][0]!;
        var attributes = (JObject)primitive["attributes"]!;
        var positions = ReadVec3(gltf, binary, (int)attributes["POSITION"]!);
        var normals = ReadVec3(gltf, binary, (int)attributes["NORMAL"]!);
        var uvs = ReadVec2(gltf, binary, (int)attributes["TEXCOORD_0"]!);
        var triangles = ReadIndices(gltf, binary, (int)primitive["indices"]!);
        // The loop below transforms all three arrays by a shared index, so they must have the same
        // length.
        if (positions.Length != normals.Length || positions.Length != uvs.Length)
            throw new System.IO.InvalidDataException("Boots GLB vertex attributes have different lengths.");

        // Convert glTF's right-handed coordinates to Unity's left-handed ones
        // by mirroring Z, and normalize the model to roughly ankle-boot height
        // with its base at the attach point.
        float minX = float.MaxValue, maxX = float.MinValue;
        float minY = float.MaxValue, maxY = float.MinValue;
        float minZ = float.MaxValue, maxZ = float.MinValue;
        foreach (var p in positions)
        {
            minX = Mathf.Min(minX, p.x); maxX = Mathf.Max(maxX, p.x);
            minY = Mathf.Min(minY, p.y); maxY = Mathf.Max(maxY, p.y);
            minZ = Mathf.Min(minZ, p.z); maxZ = Mathf.Max(maxZ, p.z);
        }
        // Guards the division in the scale below, since a flat model would give a huge or infinite
        // scale.
        if (maxY - minY < 0.001f)
            throw new System.IO.InvalidDataException("Boots GLB has an invalid height.");
        const float bootHeight = 0.42f;
        // Example: Y from 0 to 2.1 gives scale 0.2. With X from -1 to 1 and Z centred on 0, the
        // vertex (1, 2.1, 0.5) becomes (0.2, 0.42, -0.1), so the base sits at Y 0 and the model is
        // centred on the parent in X and Z.
        float scale = bootHeight / (maxY - minY);
        float centerX = (minX + maxX) * 0.5f;
        float centerZ = (minZ + maxZ) * 0.5f;
        for (int i = 0; i < positions.Length; i++)
        {
            var p = positions[i];
            positions[i] = new Vector3((p.x - centerX) * scale,
                                       (p.y - minY) * scale,
                                       -(p.z - centerZ) * scale);
            var n = normals[i];
            normals[i] = new Vector3(n.x, n.y, -n.z);
            // glTF UVs start at the image's top edge and Unity's start at the bottom, so V is
            // flipped.
            uvs[i].y = 1f - uvs[i].y;
        }
        // Mirroring Z reverses triangle winding, so swapping the second and third index of each
        // triangle keeps faces pointing outward. A trailing incomplete triple is left unchanged.
        for (int i = 0; i + 2 < triangles.Length; i += 3)
        {
            int b = triangles[i + 1];
            triangles[i + 1] = triangles[i + 2];
            triangles[i + 2] = b;
        }

        // 32-bit indices let the mesh hold more than 65,535 vertices.
        _mesh = new Mesh { name = "Water Walking Boots supplied GLB", indexFormat = IndexFormat.UInt32 };
        _mesh.vertices = positions;
        _mesh.normals = normals;
        _mesh.uv = uvs;
        _mesh.triangles = triangles;
        _mesh.RecalculateBounds();
        _material = MakeMaterial(gltf, binary, primitive);
    }

    private static Material MakeMaterial(JObject gltf, byte[] binary, JObject primitive)
    {
        // Prefers the URP lit shader and falls back to the built-in Standard shader. If neither is
        // found, the material cannot be built.
        var shader = Shader.Find("Universal Render Pipeline/Lit") ?? Shader.Find("Standard")
            ?? throw new System.InvalidOperationException("No lit shader is available for the boots model.");
        var material = new Material(shader) { name = "WWBootsSuppliedGLBMaterial" };
        material.color = Color.white;
        // The primitive's material must have a pbrMetallicRoughness base-color texture whose image
        // is stored in a bufferView. A missing link anywhere in this chain throws.
        int materialIndex = (int)primitive["material"]!;
        var materialInfo = (JObject)gltf["materials"][materialIndex]!;
        var pbr = (JObject)materialInfo["pbrMetallicRoughness"]!;
        int textureIndex = (int)((JObject)pbr["baseColorTexture"]!)["index"]!;
        var texture = (JObject)gltf["textures"][textureIndex]!;
        int imageIndex = (int)texture["source"]!;
        var imageInfo = (JObject)gltf["images"][imageIndex]!;
        int viewIndex = (int)imageInfo["bufferView"]!;
        var view = (JObject)gltf["bufferViews"][viewIndex]!;
        int offset = Value(view, "byteOffset"), size = Value(view, "byteLength");
        // The encoded image bytes are copied out of the binary chunk. LoadImage decodes them and
        // resizes the 2x2 placeholder texture to the image's size.
        byte[] bytes = new byte[size]; System.Buffer.BlockCopy(binary, offset, bytes, 0, size);
        var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false) { name = "WWBootsSuppliedGLBBaseColor", wrapMode = TextureWrapMode.Repeat };
        if (!ImageConversion.LoadImage(tex, bytes))
            throw new System.IO.InvalidDataException("Boots GLB base-color texture could not be decoded.");
        material.mainTexture = tex;
        // _BaseMap is the URP texture slot, while mainTexture covers the Standard shader.
        if (material.HasProperty("_BaseMap")) material.SetTexture("_BaseMap", tex);
        // A _Cull value of 0 turns face culling off, so both sides of each face are drawn.
        if (material.HasProperty("_Cull")) material.SetFloat("_Cull", 0f);
        return material;
    }

    /// <summary>
    /// Absent keys read as 0, which matches glTF's defaults for byteOffset and byteStride.
    /// </summary>
    private static int Value(JObject value, string key) => value[key] == null ? 0 : (int)value[key]!;

    private static int Offset(JObject gltf, int index, out JObject accessor, out JObject view)
    {
        accessor = (JObject)gltf["accessors"][index]!;
        view = (JObject)gltf["bufferViews"][(int)accessor["bufferView"]!];
        // An element's byte position in the binary chunk is the bufferView offset plus the
        // accessor's own offset, for example 1024 + 48 = 1072 for the first element.
        return Value(view, "byteOffset") + Value(accessor, "byteOffset");
    }

    private static Vector3[] ReadVec3(JObject gltf, byte[] data, int index)
    {
        int offset = Offset(gltf, index, out var accessor, out var view), count = (int)accessor["count"]!;
        // A stride of 0 means tightly packed data, so three 4-byte floats follow one another every
        // 12 bytes.
        int stride = Value(view, "byteStride"); if (stride == 0) stride = 12;
        var values = new Vector3[count];
        for (int i = 0; i < count; i++) { int p = offset + i * stride; values[i] = new Vector3(System.BitConverter.ToSingle(data, p), System.BitConverter.ToSingle(data, p + 4), System.BitConverter.ToSingle(data, p + 8)); }
        return values;
    }
    private static Vector2[] ReadVec2(JObject gltf, byte[] data, int index)
    {
        int offset = Offset(gltf, index, out var accessor, out var view), count = (int)accessor["count"]!;
        // Two packed floats take 8 bytes.
        int stride = Value(view, "byteStride"); if (stride == 0) stride = 8;
        var values = new Vector2[count];
        for (int i = 0; i < count; i++) { int p = offset + i * stride; values[i] = new Vector2(System.BitConverter.ToSingle(data, p), System.BitConverter.ToSingle(data, p + 4)); }
        return values;
    }
    private static int[] ReadIndices(JObject gltf, byte[] data, int index)
    {
        int offset = Offset(gltf, index, out var accessor, out var view), count = (int)accessor["count"]!;
        // 5125 selects 4-byte index components, 5123 selects 2-byte ones, and any other value
        // selects 1-byte ones. The stride defaults to that component size.
        int type = (int)accessor["componentType"]!, componentSize = type == 5125 ? 4 : type == 5123 ? 2 : 1;
        int stride = Value(view, "byteStride"); if (stride == 0) stride = componentSize;
        var values = new int[count];
        // For a 32-bit index above int.MaxValue, the checked cast throws an OverflowException
        // rather than wrapping.
        for (int i = 0; i < count; i++) { int p = offset + i * stride; values[i] = type == 5125 ? checked((int)System.BitConverter.ToUInt32(data, p)) : type == 5123 ? System.BitConverter.ToUInt16(data, p) : data[p]; }
        return values;
    }
}
