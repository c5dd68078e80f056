/*
 * Derives integer fingerprints for editor assets so callers can tell whether an asset changed.
 * GetHash picks a path by prefab type. Ordinary prefabs are hashed from their serialized
 * properties, walking the GameObject, each component and every child recursively through
 * GetObjectHash and GetPropHash. Model prefabs are hashed from the bytes of the model file and any
 * sidecar files found next to it. Byte hashing goes through ComputeHash, an FNV-1a style loop that
 * skips whitespace and ends with a mixing step, and partial hashes are combined by XOR, so their
 * order does not affect the result.
 */
using Seltalia.Shared;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEditor;
using UnityEngine;
using System.IO;
using System.Runtime.InteropServices;

namespace Seltalia.Client
{
    public static class AssetHashCalculator
    {
        /// <summary>
        /// Multiplier applied after each byte in ComputeHash; it also scales nested hashes before
        /// they are XORed together in GetObjectHash, GetPropHash and the curve-key loop.
        /// </summary>
        private const int P = 16777619;

        /// <summary>
        /// Overlays an int and a float on the same four bytes, letting F2I read a float's bit
        /// pattern as an int without numeric conversion; for example 1.0f reads back as 1065353216.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct IntFloat
        {
            [FieldOffset(0)]
            public int IntValue;
            [FieldOffset(0)]
            public float FloatValue;
        }

        /// <summary>
        /// Shared read buffer for GetFileHash; each read overwrites it, and ComputeHash only looks
        /// at the first count bytes of it.
        /// </summary>
        static byte[] buffer = new byte[4096];

        /// <summary>
        /// Swaps a case-insensitive suffix and returns the new path only if that file exists,
        /// otherwise null; for example "Orc.FBX" with ".fbx" and ".fbxanim" cuts four characters
        /// and yields "Orc.fbxanim" when that file is present.
        /// </summary>
        public static string ExchangePathEndingAndVerifyFileExistance(string file, string fromEnding, string toEnding)
        {
            if (!file.EndsWith(fromEnding, StringComparison.InvariantCultureIgnoreCase))
            {
                return null;
            }

            string newPath = file.Substring(0, file.Length - fromEnding.Length) + toEnding;
            if (!File.Exists(newPath))
            {
                return null;
            }

            return newPath;
        }

        /// <summary>
        /// Returns the asset path followed by five sidecar candidates. Missing files and non-.fbx
        /// paths leave null entries, which GetFileHash turns into 0 because File.Exists is false
        /// for null, so they leave the XOR in FileHashes unchanged.
        /// </summary>
        static List<string> CollectRelatedFiles(string assetPath)
        {
            List<string> files = new List<string>();
            files.Add(assetPath);
            files.Add(ExchangePathEndingAndVerifyFileExistance(assetPath, ".fbx", ".fbx.meta"));

            files.Add(ExchangePathEndingAndVerifyFileExistance(assetPath, ".fbx", ".fbxanim"));
            files.Add(ExchangePathEndingAndVerifyFileExistance(assetPath, ".fbx", ".fbxanim.meta"));

            files.Add(ExchangePathEndingAndVerifyFileExistance(assetPath, ".fbx", "_base.mask"));
            files.Add(ExchangePathEndingAndVerifyFileExistance(assetPath, ".fbx", "_base.mask.meta"));
            return files;
        }

        /// <summary>
        /// Returns 0 for a missing file; otherwise it hashes the file in buffer-sized chunks and
        /// XORs the chunk hashes, so a 5000-byte file gives one hash for bytes 0 to 4095 and one
        /// for the remaining 904.
        /// </summary>
        public static int GetFileHash(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return 0;
            }

            using (var stream = File.OpenRead(fileName))
            {
                int count, hash = 0;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    hash = hash ^ ComputeHash(buffer, count);
                }

                return hash;
            }
        }


        /// <summary>
        /// Hashes the UTF-8 bytes of the string, so spaces and line breaks in the text are ignored
        /// just as in any byte input.
        /// </summary>
        public static int ComputeHash(string data)
        {
            var bytes = Encoding.UTF8.GetBytes(data);
            return ComputeHash(bytes, bytes.Length);
        }


        /// <summary>
        /// Starts from the FNV-1a offset basis, then for each byte XORs it in and multiplies by P.
        /// Carriage return, line feed and space bytes are skipped, so "a b\r\n" and "ab" hash
        /// alike. The shift-add-XOR steps after the loop spread the bits before returning.
        /// </summary>
        public static int ComputeHash(byte[] data, int length)
        {
            const int offset = -2128831035;
            var hash = offset;

            // Only the first length bytes are read, which lets GetFileHash pass a partly filled
            // buffer.
            for (var i = 0; i != length; i++)
            {
                var b = data[i];
                if (b == '\r' || b == '\n' || b == ' ')
                {
                    continue;
                }

                // The multiplication overflows int on almost every byte; unchecked keeps the
                // wrap-around even if the project enables overflow checking.
                unchecked
                {
                    hash = (hash ^ b) * P;
                }
            }

            hash += hash << 13;
            hash ^= hash >> 7;
            hash += hash << 3;
            hash ^= hash >> 17;
            hash += hash << 5;

            return hash;
        }

        public static int FileHashes(params string[] files)
        {
            return FileHashes((IEnumerable<string>)files);
        }

        /// <summary>
        /// XOR makes the result independent of file order; missing files add nothing, and a file
        /// listed twice cancels itself out.
        /// </summary>
        public static int FileHashes(IEnumerable<string> files)
        {
            int xorHash = 0;
            foreach (string file in files)
            {
                xorHash ^= GetFileHash(file);
            }
            return xorHash;
        }


        /// <summary>
        /// A regular prefab is hashed from its asset file bytes rather than its serialized
        /// properties. Model prefabs take the same file-based path as in GetHash, and other types
        /// log an error but still hash the asset file.
        /// </summary>
        public static int GetOldHash(GameObject g)
        {
            PrefabType type = PrefabUtility.GetPrefabType(g);
            switch (type)
            {
                case PrefabType.Prefab:
                    return GetFileHash(AssetDatabase.GetAssetPath(g));
                case PrefabType.ModelPrefab:
                    return GetModelHash(g);
                default:
                    Debug.LogError("Hash can only be calculated for assets: " + type);
                    return GetFileHash(AssetDatabase.GetAssetPath(g));
            }
        }

        /// <summary>
        /// Fast XOR hash - as hash is only used to determine if we want to merge meshes.
        /// That is done rarely, so speed is not an issue.
        /// </summary>
        public static int VersionHash(int hash, int version)
        {
            unchecked
            {
                // Applying the same version twice restores the original hash, since XOR is its own
                // inverse.
                return hash ^ version;
            }
        }

        /// <summary>
        /// Returns 0 for null. When sw is given, each step and intermediate hash of the walk is
        /// written to it.
        /// </summary>
        public static int GetHash(GameObject g, StreamWriter sw = null)
        {
            if (sw != null)
            {
                sw.WriteLine("Get Hash (" + g + ")");
            }

            if (g == null)
            {
                if (sw != null)
                {
                    sw.WriteLine("Get Hash: null object");
                }
                return 0;
            }

            PrefabType type = PrefabUtility.GetPrefabType(g);
            switch (type)
            {
                case PrefabType.Prefab:
                    return GetPrefabHash(g, sw);
                case PrefabType.ModelPrefab:
                    if (sw != null)
                    {
                        sw.WriteLine("Get Model Hash, this seems to work well so ignoring it");
                    }
                    return GetModelHash(g);
                // Non-asset objects are logged as an error but still hashed through their
                // serialized properties.
                default:
                    Debug.LogError("Hash can only be calculated for assets: " + type);
                    return GetPrefabHash(g, sw);
            }
        }

        /// <summary>
        /// Starts from the GameObject's own properties, then XORs in each component and,
        /// recursively, each child transform's whole subtree, so reordering components or children
        /// leaves the hash unchanged.
        /// </summary>
        private static int GetPrefabHash(GameObject g, StreamWriter sw = null)
        {
            if (sw != null)
            {
                sw.WriteLine("Get PrefabHash (" + g + ")");
            }

            int hash = GetObjectHash(g, sw);
            if (sw != null)
            {
                sw.WriteLine(" + Object Hash -> " + hash);
            }

            foreach (var c in g.GetComponents<Component>())
            {
                hash = hash ^ GetObjectHash(c, sw);
                if (sw != null)
                {
                    sw.WriteLine(" + Component Hash -> " + hash + " (" + c + ")");
                }
            }

            foreach (Transform t in g.transform)
            {
                hash = hash ^ GetPrefabHash(t.gameObject, sw);
                if (sw != null)
                {
                    sw.WriteLine(" + Child Hash -> " + hash + " (" + t + ")");
                }
            }
            return hash;
        }

        static int GetObjectHash(UnityEngine.Object o, StreamWriter sw = null)
        {
            // Walks every serialized property of the object, entering nested properties because
            // Next is called with true.
            var so = new SerializedObject(o);
            var prop = so.GetIterator();

            int hash = 0;
            while (prop.Next(true))
            {
                // Multiplication binds tighter than XOR, so this computes hash ^
                // (GetPropHash(prop) * P).
                unchecked { hash = hash ^ GetPropHash(prop) * P; };
                if (sw != null)
                {
                    sw.WriteLine(" + Prop Hash -> " + hash + " (" + prop + ", " + prop.propertyType + ", " + prop.propertyPath + ")");
                }
            }
            // Releases the iterator before returning.
            prop.Dispose();
            return hash;
        }

        private static int F2I(float f)
        {
            IntFloat t = new IntFloat();
            t.FloatValue = f;
            return t.IntValue;
        }

        /// <summary>
        /// Copies the floats' raw bytes, four per value, into a byte array and hashes them with
        /// ComputeHash; three floats give 12 hashed bytes, and equal vectors or colors give equal
        /// hashes.
        /// </summary>
        private static int F2Is(params float[] more)
        {
            byte[] arr = new byte[more.Length * 4];
            System.Buffer.BlockCopy(more, 0, arr, 0, arr.Length);
            return ComputeHash(arr, arr.Length);
        }

        private static int GetPropHash(SerializedProperty p)
        {
            int hash;
            // Arrays are hashed from their elements, each scaled by P and XORed; an empty array
            // gives 0.
            if (p.isArray)
            {
                hash = 0;
                for (int i = 0; i < p.arraySize; i++)
                {
                    unchecked { hash = hash ^ GetPropHash(p.GetArrayElementAtIndex(i)) * P; };
                }
                return hash;
            }

            switch (p.propertyType)
            {
                // Container properties contribute nothing themselves; their fields are visited
                // separately by the iterator in GetObjectHash.
                case SerializedPropertyType.Generic:
                    return 0;
                case SerializedPropertyType.Integer:
                    // Local file IDs are left out, so the hash does not follow this field's value.
                    if (p.name == "m_FileID")
                    {
                        return 0;
                    }
                    return p.intValue;
                case SerializedPropertyType.Boolean:
                    return p.boolValue ? 13 : -23;
                case SerializedPropertyType.Float:
                    return F2I(p.floatValue);
                case SerializedPropertyType.String:
                    return ComputeHash(p.stringValue);
                case SerializedPropertyType.Color:
                    return F2Is(p.colorValue.a, p.colorValue.r, p.colorValue.g, p.colorValue.b);
                case SerializedPropertyType.ObjectReference:
                    // A reference is identified by the asset's GUID string plus the referenced
                    // object's local identifier in its file, rather than by instance ID; a null
                    // reference gives 0.
                    return p.objectReferenceValue == null ? 0 : ComputeHash(AssetDatabase.AssetPathToGUID(AssetDatabase.GetAssetPath(p.objectReferenceValue)) + UnityEditor.Unsupported.GetLocalIdentifierInFile(p.objectReferenceInstanceIDValue));
                case SerializedPropertyType.LayerMask:
                    return 0;
                case SerializedPropertyType.Enum:
                    return p.enumValueIndex;
                case SerializedPropertyType.Vector2:
                    return F2Is(p.vector2Value.x, p.vector2Value.y);
                case SerializedPropertyType.Vector3:
                    return F2Is(p.vector3Value.x, p.vector3Value.y, p.vector3Value.z);
                case SerializedPropertyType.Vector4:
                    return F2Is(p.vector4Value.x, p.vector4Value.y, p.vector4Value.z, p.vector4Value.w);
                case SerializedPropertyType.Rect:
                    return F2Is(p.rectValue.x, p.rectValue.y, p.rectValue.width, p.rectValue.height);
                case SerializedPropertyType.ArraySize:
                    return p.intValue;
                case SerializedPropertyType.Character:
                    return p.intValue;
                // Each keyframe's tangents, time, value and tangent mode are hashed together,
                // scaled by P and XORed; a curve without keys gives 0.
                case SerializedPropertyType.AnimationCurve:
                    var curve = p.animationCurveValue;
                    if (curve == null)
                    {
                        return 0;
                    }
                    var keys = curve.keys;
                    hash = 0;
                    for (int i = 0; i < keys.Length; i++)
                    {
                        var key = keys[i];
                        unchecked { hash = hash ^ F2Is(key.inTangent, key.outTangent, key.time, key.value, key.tangentMode) * P; };
                    }
                    return hash;
                case SerializedPropertyType.Bounds:
                    return F2Is(p.boundsValue.center.x, p.boundsValue.center.y, p.boundsValue.center.z, p.boundsValue.extents.x, p.boundsValue.extents.y, p.boundsValue.extents.z);
                case SerializedPropertyType.Gradient:
                    return 0;
                case SerializedPropertyType.Quaternion:
                    return F2Is(p.quaternionValue.x, p.quaternionValue.y, p.quaternionValue.z, p.quaternionValue.w);
                // Unlisted property types, like the layer masks and gradients above, add nothing
                // to the hash.
                default:
                    return 0;
            }
        }



        /// <summary>
        /// Model prefabs are hashed from the files on disk, not from serialized properties.
        /// </summary>
        static int GetModelHash(GameObject g)
        {
            return GetModelHash(AssetDatabase.GetAssetPath(g));
        }

        /// <summary>
        /// Hashes the model file plus whichever sidecar files exist, combined by the XOR in
        /// FileHashes.
        /// </summary>
        public static int GetModelHash(string assetPath)
        {
            List<string> files = CollectRelatedFiles(assetPath);
            return FileHashes(files);
        }
    }
}
