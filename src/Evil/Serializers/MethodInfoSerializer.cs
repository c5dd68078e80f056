/*
 * Turns a MethodInfo into a block naming its declaring type and method, and back again. Parameter
 * types are written only when the method is overloaded. Results are memoized in a static cache
 * shared by all instances. On reading, either the dotted text form or the structured
 * Class/Method/Params form is parsed, and the method is resolved through reflection over public
 * and non-public, static and instance members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using Seltalia.Evil;
using Seltalia.Shared;

namespace Seltalia.Evil.Serializers
{
	public class MethodInfoSerializer : BaseSerializer<MethodInfo>
	{
		/// <summary>
		/// The cache is keyed only by the MethodInfo. The first block built for a method is reused
		/// no matter what original, useOriginal or context is passed later.
		/// </summary>
		private static Dictionary<MethodInfo, Block> cache = new Dictionary<MethodInfo, Block>();
		public MethodInfoSerializer()
		{
		}

		public static Type GetSerializerType(Type toSerialize)
		{
			if (toSerialize == typeof(MethodInfo))
				return typeof(MethodInfoSerializer);
			return null;
		}
		

		public override void SerializeComplete(MethodInfo obj, System.IO.BinaryWriter outStream, SerializationContext context)
		{
			throw new InvalidOperationException();
		}

		public override void Deserialize(ref MethodInfo inoutValue, System.IO.BinaryReader inStream, SerializationContext context)
		{
			throw new InvalidOperationException();
		}

		public override Block SerializeBlock(MethodInfo obj, MethodInfo original, bool useOriginal, SerializationContext context)
		{
			Block block;
			if (cache.TryGetValue (obj, out block))
				return block;

			// The method counts as overloaded when any other member of its declaring type has the
			// same name. Only then are parameter types written, so the reader can choose among
			// overloads.
			bool hasParams = false;
			foreach (MethodInfo inf in obj.DeclaringType.GetMethods (BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)) {
				if (inf == obj)
					continue;
				if (inf.Name == obj.Name) {
					hasParams = true;
					break;
				}
			}

			List<Block> paramList = new List<Block>();
			bool isSimple = true;
			if (hasParams)
				foreach (var prm in obj.GetParameters()) {
					// Each parameter type is serialized with no original and is named after the
					// parameter. The combined form is text only if every part is text.
					Block paramBlock = Factory<Type>.Instance.SerializeBlock(prm.ParameterType, null, false, context);
					paramBlock = paramBlock.Named(prm.Name);
					isSimple &= paramBlock.IsSimple;
					paramList.Add (paramBlock);
				}
			Block declBlock = Factory<Type>.Instance.SerializeBlock(obj.DeclaringType, null, false, context);
			isSimple &= declBlock.IsSimple;

			// Any structured part forces the Class/Method/Params form. Params is Block.Invalid for
			// a non-overloaded method, and the reader checks this to tell it apart from an
			// overload with no parameters.
			if (!isSimple) {
				Block paramsBlock;
				if (hasParams) {
					paramsBlock = Block.Empty;
					foreach (var p in paramList)
						paramsBlock = paramsBlock.Add(p);
				} else
					paramsBlock = Block.Invalid;
				block = Block.Empty.Add("Class", declBlock).Add ("Method", obj.Name).Add("Params", paramsBlock);
				cache.Add(obj, block);
				return block;
			}

			// is simple
			String decl = !String.IsNullOrEmpty(declBlock.Value) ? declBlock.Value + "." : String.Empty;
			// If the declaring type has no text, the dot prefix is dropped. For example, declaring
			// type "Unit" and method "Move" without overloads gives "Unit.Move". An overload adds
			// the comma-joined parameter blocks inside parentheses.
			if (hasParams) {
				block = decl + obj.Name + "(" + String.Join(",", paramList.Select(p => p.ToString ()).ToArray ())  + ")";
				cache.Add(obj, block);
				return block;
			} else {
				block = decl + obj.Name;
				cache.Add(obj, block);
				return block;
			}
		}
		
		public override void SerializeBlockToStream(StreamWriter sw, string name, int refId, MethodInfo obj, MethodInfo original, bool useOriginal, SerializationContext context, int indentation)
		{
			// With no writer, nothing is computed or written.
			if (sw == null)
				return;
			Block b = SerializeBlock(obj, original, useOriginal, context);
			b.WriteThisBlock(sw, name, refId, indentation);
		}

		public override void CreateInstanceFromBlock(ref MethodInfo obj, Block block, SerializationContext context)
		{
			Block declText;
			String name;
			List<Block> paramTypes = new List<Block> ();
			bool hasParams = false;
			Type declType;
			if (block.IsSimple) {
				// The scan stops at the first '(' so that dots inside parameter type names are
				// ignored. For "A.B.Run(X.Y)" the last dot is at index 3, which gives the
				// declaring text "A.B" and the rest "Run(X.Y)".
				int lastPoint = -1;
				for (int i = 0; i < block.Value.Length; ++i)
					if (block.Value[i] == '.')
						lastPoint = i;
					else if (block.Value[i] == '(')
						break;
				// Text with no dot carries no declaring type, so the method cannot be resolved.
				if (lastPoint == -1) {
					obj = null;
					DebugUtils.Assert(false);
					return;
				}
				declText = block.Value.Substring (0, lastPoint);
				String end = block.Value.Substring (lastPoint + 1);
				int paramIndex = end.IndexOf('(');
				if (paramIndex != -1 && end.EndsWith(")")) {
					hasParams = true;
					name = end.Substring (0, paramIndex);
					// The text between the parentheses is cut out; "Run(X.Y)" gives "X.Y". Empty
					// parentheses still set hasParams, with zero types, so they select the
					// parameterless overload.
					String paramString = end.Substring (paramIndex + 1, end.Length - paramIndex - 2);
					if (!String.IsNullOrEmpty(paramString))
						foreach (var split in paramString.Split(','))
							paramTypes.Add((Block)split.Trim());
				} else
					name = end;
			} else {
				declText = block.FindChild("Class");
				Block methodName = block.FindChild("Method");
				name = methodName.Value;
				// Whether Params was written with children or as Block.Invalid decides hasParams,
				// in the same way the serializer wrote it.
				paramTypes.AddRange(block.FindChild ("Params").Children);
				if (!declText.IsValid || name == null) {
					obj = null;
					return;
				}
				hasParams = block.FindChild("Params").IsValid;
			}
			declType = Factory<Type>.Instance.DeserializeBlock(declText, null, context);
			if (declType == null) {
				obj = null;
				return;
			}
			// Every parameter type must resolve, or obj becomes null. The method is then matched
			// by exact parameter types.
			if (hasParams) {
				Type[] types = new Type[paramTypes.Count];
				for (int i = 0; i < types.Length; ++i) {
					types[i] = Factory<Type>.Instance.DeserializeBlock(paramTypes[i], null, context);
					if (types[i] == null) {
						obj = null;
						return;
					}
				}
				obj = declType.GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, types, null);
				DebugUtils.Assert(obj != null);
				return;
			} else {
				// Without parameter types the method is looked up by name alone. This relies on
				// the name not being overloaded, which is the condition the serializer used to
				// leave the types out.
				obj = declType.GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
				DebugUtils.Assert(obj != null);
			}
		}

		public override void DeserializeBlock(ref MethodInfo obj, Block block, SerializationContext context)
		{
		}

		public override void CloneTo(MethodInfo original, ref MethodInfo clone, SerializationContext context)
		{
			clone = original;
		}
	}
}
