/*
 * Turns an object graph into a compact binary form and back by walking it with reflection, tagging
 * each value with a one-byte type code from the table below. Serialize writes the body into one
 * stream while collecting each custom type's full name in CustomTypes, then puts a header of those
 * names in front. Deserialize rebuilds the same name list from the header, checks it against
 * KnownTypes, and reads the body by index into that list. Custom objects travel field by field and
 * then property by property, in name order, and an object met again is written as a back reference
 * numbered by its place in refs2. Both directions reset this shared state at the start of each
 * call, so calls on one instance have to run one at a time.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using System.Runtime.InteropServices;
/*
Types:
 
Null - 0
Bool - 1
Byte - 2
Uint16 - 3
UInt - 4
UInt64 - 5
Char (signed) - 6
Short (signed) - 7
Int (signed) - 8
Long (signed) - 9
Char - 10
 
String - 11
Float - 12
Double - 13
Decimal - 14
DateTime - 15
 
Array - 18
ArrayList - 19
Hashtable - 20
 
Generic List - 21
Generic Dictionary - 22
 
Type - 23
Custom class - 24
Reference - 25
 
*/


namespace  BelroRel.Client {

	public class ESerializator {
		/// <summary>
		/// When true, type names are looked up first in the assemblies registered through
		/// SetExternalAssemblies, before every assembly in the app domain.
		/// </summary>
		public bool SearchInExternalAssemblies = true;
		// The custom classes and enums that Deserialize may create; a payload naming another type is refused.
		public HashSet<Type> KnownTypes = new HashSet<Type> ();
		// Latin-1 maps each byte to one char and back, so binary data survives GetString and GetBytes.
		Encoding enc = System.Text.Encoding.GetEncoding (28591);
		/// <summary>
		/// Stays false unless changed here, so Debug output is off by default.
		/// </summary>
		bool debug = false;
		/// <summary>
		/// Full type name to type for every custom class or enum met in the current call; a name's
		/// position in Keys is the number written to the body, so entries must not be removed or
		/// reordered mid-call.
		/// </summary>
		Dictionary<string, Type> CustomTypes;
		/// <summary>
		/// Simple assembly name to loaded assembly, filled by SetExternalAssemblies; while null,
		/// that lookup is skipped.
		/// </summary>
		Dictionary<string, Assembly> ExternalAssemblies;
		Dictionary<object, int> refs;
		/// <summary>
		/// Every non-enum custom object in the order it was first written or read; its index here
		/// is the number a back reference (code 25) carries.
		/// </summary>
		List<object> refs2;
		/// <summary>
		/// Reference number to the slots registered by SaveLink.
		/// </summary>
		Dictionary<int, List<object>> _refs;
		int ref_index;

		/// <summary>
		/// Debug passes through this sink, so a subclass can override it to redirect messages.
		/// </summary>
		public virtual void Log (object obj) {
			Console.WriteLine (obj);
		}

		public virtual void Debug (object obj) {
			if (debug) Log (obj);
		}

		/// <summary>
		/// Prints straight to the console and also passes through Log.
		/// </summary>
		public virtual void Error (object obj) {
			Console.WriteLine ("Error: "+obj);
			Log ("Error: "+obj);
		}

		/// <summary>
		/// Only assemblies already loaded in the app domain are found; a name listed twice, or
		/// matched by two loaded assemblies, makes Add throw. Each call replaces the previous map.
		/// </summary>
		public void SetExternalAssemblies (string[] AssembliesNames) {
			ExternalAssemblies = new Dictionary<string, Assembly> ();
			foreach (string s in AssembliesNames) {
				Assembly[] assembliesInAppDomain = AppDomain.CurrentDomain.GetAssemblies ();
				foreach (Assembly assembly in assembliesInAppDomain) {
					string name = assembly.GetName ().Name;
					if (s == name) {
						ExternalAssemblies.Add (s, assembly);
					}
				}
			}
		}

		/// <summary>
		/// The assemblies are registered outside the try block of Serialize, so a failure there
		/// reaches the caller instead of returning null.
		/// </summary>
		public byte[] Serialize (object obj, string[] ExternalAssemblies) {
			SetExternalAssemblies (ExternalAssemblies);
			return Serialize (obj);
		}
		
		/// <summary>
		/// Nesting depth, used only to indent debug lines; reset by each top-level call.
		/// </summary>
		int level = 1;
		/// <summary>
		/// Returns the header followed by the body, or null after logging if anything throws.
		/// </summary>
		public byte[] Serialize (object obj) {
			try{
				level = 1;
				
				// Fresh reference list and type table per call, so numbers start at 0 and match
				// what Deserialize builds from the same bytes.
				refs2 = new List<object> ();
				refs = new Dictionary<object, int> ();
				ref_index = 0;
				CustomTypes = new Dictionary<string, Type> ();
				MemoryStream stream = new MemoryStream ();
				BinaryWriter w = new BinaryWriter (stream);

				// The body goes to a second stream because the header needs the full type list,
				// which is known only after the whole graph has been walked.
				MemoryStream stream2 = new MemoryStream ();
				BinaryWriter w2 = new BinaryWriter (stream2);

				Serialize (ref w, ref w2, obj);

				// Header: an Int32 count, then each name as a length-prefixed string in Keys
				// order, the order the body's indices refer to.
				w.Write (CustomTypes.Count);
				foreach (KeyValuePair<string, Type> items in CustomTypes) {
					w.Write (items.Key);
				}
				byte[] headerData = stream.ToArray ();
				byte[] data = stream2.ToArray ();

				byte[] res = new byte[stream.Length + stream2.Length];
				Array.Copy (headerData, res, headerData.Length);
				Array.Copy (data, 0, res, headerData.Length, data.Length);
				Debug ("length:"+res.Length);
				Debug ("bytes:>" + enc.GetString (res) + "<");
				return res;
			} catch (Exception ex) {
				Error (ex);
				return null;
			}
		}

		public string GetString (byte[] data) {
			return enc.GetString (data);
		}
		public string GetString (object obj) {
			return enc.GetString (Serialize (obj));
		}
		public byte[] GetBytes (string data) {
			return enc.GetBytes (data);
		}
		
		/// <summary>
		/// Writes one value as its type code and payload into bw; bwt is only passed down.
		/// multiArray is true for the inner arrays of a jagged array, whose shared header the outer
		/// array already wrote.
		/// </summary>
		public void Serialize (ref BinaryWriter bwt, ref BinaryWriter bw, object obj, bool multiArray = false) {
			byte type = GetType (obj);
			Debug("write type:"+type);
			// Non-enum custom objects are matched by identity, not Equals; a repeat becomes code
			// 25 plus its refs2 index, which also ends cycles. The object is added before its
			// members are written, the same order in which Deserialize adds it.
			if(type == 24){
				Type t = obj.GetType ();
				if (!t.IsEnum) {
					int iRef = refs2.FindIndex (r => ReferenceEquals (r, obj));
					if (iRef >= 0) {
						Debug ("===============REF:" + iRef+obj.GetType());
						bw.Write ((byte)25);
						bw.Write (iRef);
						return;
					}
					Debug ("===============REF ADD:" + refs2.Count+" "+obj.GetType());
					refs2.Add (obj);
				}
			}
			bw.Write (type);
			if (type == 0){
				return;
			}
			
			if (type == 22) {
				//Dictionary
				Type t = obj.GetType ();
				string oFullName = t.FullName;
				// Key and value type names come from the generic full name. For
				// Dictionary<string,int> it reads Dictionary`2[[System.String, ...],[System.Int32,
				// ...]]: vValueName is the text after "],[" up to its comma, System.Int32, and
				// oFullName the text between "[[" and the first comma, System.String.
				string vName = oFullName.Substring (oFullName.IndexOf ("],[") + 3);
				string vValueName = vName.Substring (0, vName.IndexOf (','));
				int pos = oFullName.IndexOf ("[[");
				oFullName = oFullName.Substring (pos + 2, oFullName.IndexOf (',') - pos - 2);
				
				System.Collections.IDictionary d = obj as System.Collections.IDictionary;
				// Layout: count, key code, value code, key type index if custom, value type index
				// or collection type name, then all keys, then all values.
				int count = 0;foreach(object item in d)count++;
				bw.Write (count);
				Debug ("write IEnumerableCount:" + count);
				
				t = GetType (oFullName);
				type = GetType (t);

				bw.Write (type);
				Debug ("write IEnumerableType:" + type);
				
				Type vt = obj.GetType ().GetGenericArguments () [1];
				byte vType = GetType (vt);

				bw.Write (vType);
				Debug ("write IEnumerableValueType:" + vType);
				
				// A custom key or value type is stored as its CustomTypes index, added on first
				// sight so the header lists it.
				if(type == 24){
					if(CustomTypes.ContainsKey (oFullName)){
						Debug("write index["+Array.IndexOf (CustomTypes.Keys.ToArray (), oFullName)+"]:"+oFullName);
						bw.Write (Array.IndexOf (CustomTypes.Keys.ToArray (), oFullName));
					}else{
						CustomTypes.Add (oFullName, t);
						bw.Write (CustomTypes.Count-1);
						Debug("write new index["+(CustomTypes.Count-1)+"]:"+oFullName);
					}
				}
				if(vType == 24){
					if(CustomTypes.ContainsKey (vValueName)){
						Debug("write index["+Array.IndexOf (CustomTypes.Keys.ToArray (), vValueName)+"]:"+vValueName);
						bw.Write (Array.IndexOf (CustomTypes.Keys.ToArray (), vValueName));
					}else{
						CustomTypes.Add (vValueName, vt);
						bw.Write (CustomTypes.Count-1);
						Debug("write new index["+(CustomTypes.Count-1)+"]:"+vValueName);
					}
				}else if(vType >= 18){
					// The code alone does not say what the collection holds, so its full type name follows.
					bw.Write (vt.FullName);
				}
				
				// With a custom key type each key carries its own code, decided per object;
				// built-in keys are written bare under the shared code.
				if(type == 24){
					foreach (System.Collections.DictionaryEntry entry in d) {
						byte iType = GetType (entry.Key);
						Debug ("write itemType Key:" + iType);
						bw.Write (iType);
						if (iType == 0) {
						} else if (iType == 24) {
							Serialize (ref bwt, ref bw, entry.Key);
						}else {
							WriteObject (ref bw, entry.Key, iType);
						}
					}
				}else{
					foreach (System.Collections.DictionaryEntry entry in d) {
						WriteObject (ref bw, entry.Key, type);
					}
				}

				
				// Values follow the same rule as keys, in the same enumeration order, so the
				// reader can pair them by position.
				if(vType == 24){
					foreach (System.Collections.DictionaryEntry entry in d) {
						byte iType = GetType (entry.Value);
						Debug ("write itemType Value:" + iType);
						bw.Write (iType);
						if (iType == 0) {
						} else if (iType == 24) {
							Serialize (ref bwt, ref bw, entry.Value);
						}else {
							WriteObject (ref bw, entry.Value, iType);
						}
					}
				}else{
					foreach (System.Collections.DictionaryEntry entry in d) {
						// Strings may be null and collections have no plain form: both go with their type.
						if (vType == 11 || vType >= 18) Serialize (ref bwt, ref bw, entry.Value);
						else WriteObject (ref bw, entry.Value, vType);
					}
				}
				
			}else if(type == 18 || type == 21 || type == 19 || type == 20){
				//Array,List,ArrayList,Hashtable
				bool multiArrayRead = false;
				Type t = obj.GetType ();
				
				string typeName = t.FullName;
				
				int dimensions = 1;
				// Rank from the type name: "System.Int32[,]" splits on ',' into two parts, rank 2,
				// and cutting 1+2 characters leaves System.Int32. "System.Int32[][]" has no comma,
				// so the '[' count gives 2, which marks a jagged array, and cutting the last "[]"
				// leaves System.Int32[].
				if(type == 18){
					dimensions = typeName.Split (new Char[]{','}).Length;
				}
				if(type == 18){
					if(dimensions>1){
						typeName = typeName.Substring (0, typeName.Length-1-dimensions);
					}else{
						dimensions = typeName.Split (new Char[]{'['}).Length-1;
						if(dimensions>1 && !multiArray)multiArrayRead = true;
						typeName = typeName.Substring (0, typeName.Length-2);
					}
					// Only the outermost array writes the jagged flag and rank; inner arrays of a
					// jagged array get multiArray true and skip them.
					if(!multiArray){
						Debug ("write multiArray:"+multiArrayRead);
						bw.Write (multiArrayRead);
						
						Debug ("write ArrayDimensions:"+dimensions);
						bw.Write (dimensions);
					}
					// A jagged array writes only its own length; each inner array writes its own
					// when serialized.
					if(multiArrayRead)dimensions = 1;
				}
				else if(type == 21){
					int pos = typeName.IndexOf ("[[");
					typeName = typeName.Substring (pos + 2, typeName.IndexOf (',') - pos - 2);
				}
	
					
				
				// One Int32 length per rank for arrays, else a single element count.
				if(type == 18){
					Array arr = obj as Array;
					for(int j=0;j<dimensions;j++){
							bw.Write (arr.GetLength (j));
							Debug ("write IEnumerableCount:" + arr.GetLength (j));
					}

				}else{
					System.Collections.IEnumerable e = obj as System.Collections.IEnumerable;
					int count = 0;
					foreach (object o in e) count++;
					bw.Write (count);
					Debug ("write IEnumerableCount:" + count);
					
				}

				// Arrays and lists also write the element code, resolved from the element type
				// name; for a jagged array the remaining brackets are cut first, so int[][] writes
				// the code of System.Int32. This overwrites type, so the branches below choose by
				// element code for arrays and lists, while ArrayList and Hashtable keep 19 and 20.
				if (type == 18 || type == 21) {
					if(!multiArray){
						if(multiArrayRead)typeName = typeName.Substring (0, typeName.IndexOf ('['));
						t = GetType (typeName);
						type = GetType (t);
		
						bw.Write (type);
						Debug ("write IEnumerableType:" + type);
					}
					
				}

				// ArrayList: every element with its own code. Hashtable: key and value
				// alternately, each with its own code.
				if (type == 19) {
					foreach (object o in obj as System.Collections.IEnumerable)
						Serialize (ref bwt, ref bw, o);
				} else if (type == 20) {
					foreach (System.Collections.DictionaryEntry entry in obj as System.Collections.Hashtable) {
						Serialize (ref bwt, ref bw, entry.Key);
						Serialize (ref bwt, ref bw, entry.Value);
					}

				} else if (type == 24) {
					//load custom type for Array,List
					if(CustomTypes.ContainsKey (typeName)){
						Debug("write index["+Array.IndexOf (CustomTypes.Keys.ToArray (), typeName)+"]:"+typeName);
						bw.Write (Array.IndexOf (CustomTypes.Keys.ToArray (), typeName));
					}else{
						CustomTypes.Add (typeName, t);
						bw.Write (CustomTypes.Count-1);
						Debug("write new index["+(CustomTypes.Count-1)+"]:"+typeName);
					}
					
					// Custom element type: after its index, each element gets a code byte; a
					// custom object then follows in full with its own code or reference, and any
					// other non-null element as its fields and properties, which Deserialize fills
					// into a fresh instance.
					FieldInfo[] fi = GetFields (t);
					PropertyInfo[] pi = GetProperties (t);
					foreach (object o in obj as System.Collections.IEnumerable) {
						byte iType = GetType (o);
						Debug ("write itemType:" + iType);
						bw.Write (iType);
						if (iType == 0) {
						} else if (iType == 24) {
							Serialize (ref bwt, ref bw, o);
						}else {
							SerializeValue (ref bwt, ref bw, o, fi, pi);
						}
						
					}
				} else {
					// Built-in elements go with their own code, so null entries survive;
					// multiArrayRead tells inner arrays of a jagged array to skip the header.
					foreach (object o in obj as System.Collections.IEnumerable) {
						Serialize (ref bwt, ref bw, o, multiArrayRead);
					}
				}
				
			}else if (type == 24) {
				// Custom class or enum: its CustomTypes index, then an enum's value as Int32, or
				// each public instance field and then each read-write public property in GetFields
				// and GetProperties order.
				Type t = obj.GetType ();

				string typeName = t.FullName;
				
				if(CustomTypes.ContainsKey (typeName)){
					Debug("write custom class:"+typeName);
					bw.Write (Array.IndexOf(CustomTypes.Keys.ToArray (), typeName));
				}else{
					Debug ("write new custom class:" + typeName);
					CustomTypes.Add (typeName, t);
					bw.Write (CustomTypes.Count-1);
				}

				if (t.IsEnum) {
					// An enum value that does not fit in Int32 makes Convert.ToInt32 throw, and
					// the whole Serialize call returns null.
					int i = Convert.ToInt32(obj);
					bw.Write (i);
					Debug ("_write Enum index:" + i);
				} else {
					FieldInfo[] fi = GetFields (t);
					foreach (FieldInfo fis in fi) {
						Debug (PrintPrefix (level)+"f:"+fis.Name);
						level++;
						Serialize (ref bwt, ref bw, fis.GetValue (obj));
						level--;
					}
					PropertyInfo[] pi = GetProperties (t);
					foreach (PropertyInfo pis in pi) {
						Debug (PrintPrefix (level)+"p:"+pis.Name);
						level++;
						Serialize (ref bwt, ref bw, pis.GetValue (obj,null));
						level--;
					}
				}

			} else {
				WriteObject (ref bw, obj, type);
			}
		}
		
		/// <summary>
		/// Public instance fields sorted by name, so writer and reader visit them in the same order
		/// whatever order reflection returns.
		/// </summary>
		FieldInfo[] GetFields(Type t){
			Debug ("ORDER FIELDS>>>>>>>>>>>>>");
			FieldInfo[] fi = t.GetFields();
			var ordered = fi.Where(x=>!x.IsStatic).OrderBy(x=>x.Name);
			foreach (FieldInfo fis in ordered) {
				Debug ("ORDER>>>>>>>>>>>>>"+fis.Name);
			}
			return ordered.ToArray ();
		}
		/// <summary>
		/// Only public properties that can be both read and written, sorted by name; read-only ones
		/// could not be restored on reading.
		/// </summary>
		PropertyInfo[] GetProperties(Type t){
			Debug ("ORDER PROP>>>>>>>>>>>>>");
			PropertyInfo[] pi = t.GetProperties();
			var ordered = pi.Where(x=>x.CanRead && x.CanWrite).OrderBy(x=>x.Name);
			foreach (PropertyInfo pis in ordered) {
				Debug ("ORDER>>>>>>>>>>>>>"+pis.Name);
			}
			return ordered.ToArray ();
		}
		
		/// <summary>
		/// Writes obj's given fields then properties, each with its own code, but no code or index
		/// for obj itself; DeserializeValue and the inline loops in Deserialize read this shape.
		/// </summary>
		public void SerializeValue(ref BinaryWriter bwt, ref BinaryWriter bw, object obj, FieldInfo[] fi, PropertyInfo[] pi){
			foreach (FieldInfo fis in fi) {
				Serialize (ref bwt, ref bw, fis.GetValue (obj));
			}
			foreach (PropertyInfo pis in pi) {
				Serialize (ref bwt, ref bw, pis.GetValue (obj,null));
			}
			
		}

		public object Deserialize (byte[] Data, string[] ExternalAssemblies) {
			SetExternalAssemblies (ExternalAssemblies);
			return Deserialize (Data);
		}

		/// <summary>
		/// Returns the rebuilt object, or null after logging if anything throws, including a header
		/// name whose type is not in KnownTypes.
		/// </summary>
		public object Deserialize (byte[] Data) {
			try {
				level = 1;
				
				Debug ("===DESERIALIZE===");
				CustomTypes = new Dictionary<string, Type> ();
				MemoryStream s = new MemoryStream (Data);
				BinaryReader br = new BinaryReader (s);
				// Header names are added in file order so that Keys.ToArray()[i] in the body finds
				// the type the writer numbered i; a name listed twice makes Add throw.
				int customTypesLength = br.ReadInt32 ();
				Debug ("CustomTypesLength:" + customTypesLength);

				for (int i=0; i<customTypesLength; i++) {
					string n = br.ReadString ();
					Type t = GetType (n);
					if (!KnownTypes.Contains (t)) throw new InvalidDataException ("Type not known: " + n);
					CustomTypes.Add (n, t);
				}
				foreach (KeyValuePair<string,Type> items in CustomTypes) {
					Debug ("CustomClass:" + items.Key);
					Debug ("fields:" + items.Value.GetFields ().Length + " props:" + items.Value.GetProperties ().Length);
				}

				// refs2 starts empty so reference numbers count from 0, as on the writer side.
				refs = new Dictionary<object, int> ();
				_refs = new Dictionary<int, List<object>> ();
				refs2 = new List<object> ();

				object o = Deserialize (ref br);
				foreach (KeyValuePair<object,int> r in refs) {
					// reverse ref index
					int i = refs.Count-r.Value-1;
					
					if(_refs.Keys.Contains (i)){
						List<object> vs = _refs [i];
						Debug ("===============READ SET REFS["+i+"]:"+vs.Count+" "+r.Key.GetType ());
						for(int li=0;li<vs.Count;li++)
							vs[li] = new Version ();
					}
				}

				return o;
			} catch (Exception ex) {
				Error (ex);
				return null;
			}

		}

		/// <summary>
		/// Groups slots by reference number, creating the list with the first slot for that number.
		/// </summary>
		void SaveLink (ref object link, int index) {
			if (_refs.Keys.Contains (index)) {
				_refs[index].Add (link);
				Debug ("===============READ REF PLUS:" + index);
			} else {
				_refs.Add (index, new List<object> () { link });
				Debug ("===============READ REF NEW:" + index);
			}
		}

		/// <summary>
		/// Type.GetType resolves names of the calling assembly and the core library without
		/// assembly qualification; anything else falls back to the assembly search.
		/// </summary>
		Type GetType (string className) {
			Type t = Type.GetType(className);
			if (t == null) {
				t = GetTypeFromAssembly (className);
				Debug (">GetTypeFromAssembly: " + className+" > "+t);
			}
			return t;
		}

		/// <summary>
		/// With a registered assembly named Game, the class Game.Player matches by prefix and that
		/// assembly's answer is returned even if null, without trying the others. Otherwise every
		/// loaded assembly is asked in turn and the first hit wins.
		/// </summary>
		Type GetTypeFromAssembly (string className) {
			//search in external Assemblies names
			if (ExternalAssemblies != null && SearchInExternalAssemblies) {
				foreach (KeyValuePair<string,Assembly> item in ExternalAssemblies) {
					if(item.Key.Length < className.Length && item.Key == className.Substring (0, item.Key.Length)){
						return item.Value.GetType(className);
					}
				}
			}

			Debug (">Cant find in externalAss: " + className);
			//search in current Assembly
			Assembly[] assembliesInAppDomain =  AppDomain.CurrentDomain.GetAssemblies ();
			foreach (Assembly assembly in assembliesInAppDomain) {
				Type t = assembly.GetType (className);
				if(t != null){
					return t;
				}
			}

			Debug (">Cant find in Assemblies!");
			return null;
		}

		/// <summary>
		/// Fills obj's given fields then properties from consecutive coded values, the reverse of
		/// SerializeValue, and returns the same obj.
		/// </summary>
		public Object DeserializeValue (ref BinaryReader br, object obj, FieldInfo[] fi, PropertyInfo[] pi) {
			
			foreach (FieldInfo fis in fi) {
				object o = Deserialize (ref br);
				fis.SetValue (obj, o);
				Debug ("field:" + fis.Name + " " + fis.GetValue (obj));
			}
			foreach (PropertyInfo pis in pi) {
				object o = Deserialize (ref br);
				pis.SetValue (obj, o, null);
				Debug ("prop:" + pis.Name + " " + pis.GetValue (obj,null));
			}
			return obj;
		}

		// The full index of element i below index i0 of the first dimension, the last dimension fastest.
		int[] GetIndex (int i0, int i, int[] counts) {
			// Peels i into the trailing indices by modulo, last dimension first. For counts
			// {2,3,4}, i0 1 and i 7: index[2] = 7 % 4 = 3, i becomes 1, index[1] = 1 % 3 = 1,
			// giving {1,1,3}.
			int[] index = new int[counts.Length];
			index[0] = i0;
			for (int j=counts.Length-1; j>0; j--) {
				index[j] = i % counts[j];
				i /= counts[j];
			}
			return index;
		}

		/// <summary>
		/// Repeats prefixChar level times to indent debug lines; level 2 gives eight underscores.
		/// </summary>
		string PrintPrefix (int level, string prefixChar = "____") {
			string s = string.Empty;
			for (int i=0; i<level; i++) {
				s += prefixChar;
			}
			return s;
		}

		/// <summary>
		/// Reads one value written by Serialize. For the inner arrays of a jagged array, multiArray
		/// is true, arrayType carries the element code the outer array read, and multiDimensions
		/// the depth still to build.
		/// </summary>
		public object Deserialize (
			ref BinaryReader br,
			bool multiArray = false,
			byte arrayType = 0,
			int multiDimensions = 0
		) {
			byte type = br.ReadByte ();
			Debug ("read type: " + type);
			if (type == 0){
				return null;
			}
			
			
			object objData = null;
			// Returns the object already built for that number; since objects are registered
			// before their members are read, a reference to one still being filled yields that
			// same instance, so cycles come back as cycles.
			if(type == 25){
				int iRef = br.ReadInt32();
				Debug("===============READ REF:"+iRef+" "+(refs2[iRef]==null?"null":refs2[iRef]));
				objData =refs2[iRef];
				return objData;
			}
			// Mirrors the writer's layout; all keys are read into a List of the key type first,
			// then each value is paired with the key at the same position.
			if (type == 22) {				
				int count = br.ReadInt32 ();
				Debug ("read IEnumerableCount:" + count);
				byte keyType = br.ReadByte ();
				Debug ("read IEnumerableKeyType:" + keyType);
				byte valueType = br.ReadByte ();
				Debug ("read IEnumerableValueType:" + valueType);
				
				Type keyT;
				if (keyType == 24){
					//CustomClass KEY > arrayType
					int i = br.ReadInt32 ();
					string s = CustomTypes.Keys.ToArray ()[i];
					Debug ("read key index["+i+"]:"+s);
					keyT = CustomTypes [s];
				}else{
					keyT = GetType (GetType(keyType));
				}
				
				Type valueT;
				if (valueType == 24){
					int i = br.ReadInt32 ();
					string s = CustomTypes.Keys.ToArray ()[i];
					Debug ("read value index["+i+"]:"+s);
					valueT = CustomTypes [s];
				}else{
					// Collection value types were written as full names, so a name is read here.
					valueT = GetType (valueType >= 18 ? br.ReadString () : GetType(valueType));
				}
				
				
				objData = Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(keyT, valueT));
				Debug (">Dictionary:" + objData.GetType ());
				
				object keys = Activator.CreateInstance(typeof(List<>).MakeGenericType(keyT));
				if (keyType == 24) { //custom class
					for (int i=0; i<count; i++) {
						byte iType = br.ReadByte ();
						Debug ("read itemType Key: " + iType);
						if (iType == 0) {
						} else if (iType == 24) {
							object oi = Deserialize (ref br);
							(keys as System.Collections.IList).Add (oi);
						}else {
							object oi = ReadObject (ref br, iType);
							(keys as System.Collections.IList).Add (oi);
						}
					}
				}else{
					for (int i=0; i<count; i++) {
						object oi = ReadObject (ref br, keyType);
						(keys as System.Collections.IList).Add (oi);
					}
				}
				
				if (valueType == 24) { //custom class
					for (int i=0; i<count; i++) {
						byte iType = br.ReadByte ();
						Debug ("read itemType Value: " + iType);
						if (iType != 0) {
							if (iType == 24) {
								object oi = Deserialize (ref br);
								(objData as System.Collections.IDictionary).Add ((keys as System.Collections.IList) [i], oi);
							}else {
								object oi = ReadObject (ref br, iType);
								(objData as System.Collections.IDictionary).Add ((keys as System.Collections.IList)[i], oi);
							}
						}else{
							(objData as System.Collections.IDictionary).Add ((keys as System.Collections.IList) [i], null);
						}
					}
				}else{
					for (int i=0; i<count; i++) {
						// Strings and collections were written with their own code, so they go
						// through Deserialize; other values are bare.
						object oi = valueType == 11 || valueType >= 18 ? Deserialize (ref br) : ReadObject (ref br, valueType);
						(objData as System.Collections.IDictionary).Add ((keys as System.Collections.IList)[i], oi);
					}
				}
				
			}else if(type == 18 || type == 21 || type == 19 || type == 20){
				//Array,List,ArrayList,Hashtable
				bool multiArrayRead = false;
				// Only the outermost array carries the jagged flag and rank.
				if(type == 18 && !multiArray){
					multiArrayRead = br.ReadBoolean();
					Debug ("read multiArray:" + multiArrayRead);
				}
				
				
				int dimensions = 1;
				int[] counts = null;
				if(type == 18){
					// For a jagged array the depth moves into multiDimensions and only the outer
					// length follows.
					if(multiArrayRead){
						dimensions = br.ReadInt32();
						multiDimensions = dimensions;
						Debug ("read multiArrayDimensions:" + dimensions);
						dimensions = 1;
					}else if(!multiArray){
						dimensions = br.ReadInt32();
						Debug ("read dimensions:" + dimensions);
					}
					counts = new int[dimensions];
					for(int j=0;j<dimensions;j++){
						counts[j] = br.ReadInt32 ();
						Debug ("read IEnumerableCount:" + counts[j]);
					}

				}else{
					counts = new int[]{br.ReadInt32 ()};
					Debug ("read IEnumerableCount:" + counts[0]);
					
				}
				
				if(type == 19){
					objData = new System.Collections.ArrayList ();
					for (int i=0; i<counts[0]; i++) {
						(objData as System.Collections.ArrayList).Add (Deserialize (ref br));
					}
				}else if(type == 20){
					objData = new System.Collections.Hashtable ();
					for (int i=0; i<counts[0]; i++) {
						object ok = Deserialize (ref br);
						object ov = Deserialize (ref br);
						
						(objData as System.Collections.Hashtable).Add (ok, ov);
					}
				} else { //Array,List
					// The element code is read once, on the outermost array; inner arrays of a
					// jagged array reuse arrayType.
					if(multiArrayRead || !multiArray){
						arrayType = br.ReadByte ();
						Debug ("read IEnumerableType:" + arrayType);
					}
					if (arrayType == 24) { //custom class
						int i = br.ReadInt32 ();
						string s = CustomTypes.Keys.ToArray ()[i];
						Debug ("read index["+i+"]:"+s);
						Type t = CustomTypes [s];
						if(type == 18){
							//ARRAY >>
							if(counts.Length == 1)
							{
								FieldInfo[] fi = GetFields (t);
								PropertyInfo[] pi = GetProperties (t);
								// Elements are gathered in an object array first, then CopyTo
								// moves them into the typed array.
								objData = Array.CreateInstance(t, counts[0]);
								object[] datas = new object[counts[0]];
								for (int i2=0; i2<counts[0]; i2++) {
									byte iType = br.ReadByte ();
									Debug ("read itemType" + iType);
									if (iType != 0) {
										if (iType == 24) {
											datas [i2] = Deserialize (ref br);
										} else {
											// A non-custom code means the writer used
											// SerializeValue, so a new instance is filled field by
											// field, then property by property.
											datas[i2] = Activator.CreateInstance(t);
											foreach (FieldInfo fis in fi) {
												object o = Deserialize (ref br);
												fis.SetValue (datas[i2], o);
											}
											foreach (PropertyInfo pis in pi) {
												object o = Deserialize (ref br);
												pis.SetValue (datas[i2], o, null);
											}
										}
									}
								}
								datas.CopyTo (objData as Array, 0);
							}
							//ARRAY_2 and more dimensions >>
							if(counts.Length >= 2)
							{
								FieldInfo[] fi = GetFields (t);
								PropertyInfo[] pi = GetProperties (t);
								// Rank 2 and up: length is the product of all lengths; elements
								// arrive in the writer's enumeration order, last index fastest,
								// and GetIndex turns each position back into a full index.
								objData = Array.CreateInstance(t, counts);
								int length = 1;
								foreach(int li in counts){
									length *= li;
								}
								
								for (int i2=0; i2<counts[0]; i2++) {
									for (int i3=0; i3<length/counts[0]; i3++) {
										byte iType = br.ReadByte ();
										Debug ("read itemType" + iType);
										if (iType != 0) {
											if (iType == 24) {
												object o = Deserialize (ref br);
												(objData as Array).SetValue (o, GetIndex (i2, i3, counts));
											} else {
												object o = Activator.CreateInstance(t);
												foreach (FieldInfo fis in fi) {
													object o2 = Deserialize (ref br);
													fis.SetValue (o, o2);
												}
												foreach (PropertyInfo pis in pi) {
													object o2 = Deserialize (ref br);
													pis.SetValue (o, o2, null);
												}
												(objData as Array).SetValue (o, GetIndex (i2, i3, counts));
											}
										}
									}
								}
							}
						}else if(type == 21){
							//List <>
							objData = Activator.CreateInstance(typeof(List<>).MakeGenericType(t));
							for (int i2=0; i2<counts[0]; i2++) {
								byte iType = br.ReadByte ();
								Debug ("read itemType" + iType);
								if (iType != 0) {
									if (iType == 24) {
										object o = Deserialize (ref br);
										(objData as System.Collections.IList).Add (o);
									} else {
										FieldInfo[] fi = GetFields (t);
										PropertyInfo[] pi = GetProperties (t);
										object o2 = Activator.CreateInstance(t);
										foreach (FieldInfo fis in fi) {
											object o = Deserialize (ref br);
											fis.SetValue (o2, o);
										}
										foreach (PropertyInfo pis in pi) {
											object o = Deserialize (ref br);
											pis.SetValue (o2, o, null);
										}
										(objData as System.Collections.IList).Add (o2);
									}
								}else{
									(objData as System.Collections.IList).Add (null);
								}
							}
						}
					} else {
						// >REFLECTED:
						Type t = GetType (GetType (arrayType));
						if(type == 18){
							if(counts.Length == 1)
							{
								// Jagged: for int[][] multiDimensions is 2, so et becomes Int32[]
								// and the outer array holds int[]; each element is read with depth
								// 1, which builds an Int32[] whose leaves are read at depth 0
								// through their own codes.
								if(multiDimensions>0){
									// An array of arrays: its elements are arrays one level less deep.
									Type et = t;
									for (int j=1; j<multiDimensions; j++) et = et.MakeArrayType ();
									objData = Array.CreateInstance(et, counts[0]);
									multiDimensions--;
									object[] datas = new object[counts[0]];
									for (int i2=0; i2<counts[0]; i2++) {
										datas[i2] = Deserialize (ref br, true, arrayType, multiDimensions);
									}
									datas.CopyTo (objData as Array, 0);
								}else{
									Debug("read array type: "+t);
									objData = Array.CreateInstance(t, counts[0]);
									object[] datas = new object[counts[0]];
									for (int i2=0; i2<counts[0]; i2++) {
										// Each element has its own code; 0 leaves the slot at its
										// default.
										byte iType = br.ReadByte ();
										Debug ("read type: " + iType);
										
										if (iType != 0) {
											datas [i2] = ReadObject (ref br, iType);
											Debug ("read obj: " + datas [i2]);
										} else {
											Debug ("read obj: null");
										}
									}
									datas.CopyTo (objData as Array, 0);
								}
								
							}else if(counts.Length >= 2)
							{
								objData = Array.CreateInstance(t, counts);
								int length = 1;
								foreach(int li in counts){
									length *= li;
								}
								
								for (int i2=0; i2<counts[0]; i2++) {
									for (int i3=0; i3<length/counts[0]; i3++) {
										// The value is read with the array's element code; the
										// code byte only decides whether a value follows.
										byte iType = br.ReadByte ();
										if (iType != 0) {
											(objData as Array).SetValue (ReadObject (ref br, arrayType), GetIndex (i2, i3, counts));
										}
									}
								}
							}
						}else if(type == 21){
							objData = Activator.CreateInstance(typeof(List<>).MakeGenericType(t));
							for (int i2=0; i2<counts[0]; i2++) {
								byte iType = br.ReadByte ();
								Debug ("read type: " + iType);
								if (iType != 0) {
									object o = ReadObject (ref br, iType);
									(objData as System.Collections.IList).Add (o);
								}else{
									(objData as System.Collections.IList).Add (null);
								}
							}
						}
					}
				}
				
			}else if (type == 24) { //custom class
				// Classes need a parameterless constructor for Activator.CreateInstance; for an
				// enum the made instance is replaced by the Int32 value read next.
				int i = br.ReadInt32 ();
				string s = CustomTypes.Keys.ToArray ()[i];
				objData = Activator.CreateInstance (CustomTypes [s]);
				Debug("read custom:"+s);
				Debug (PrintPrefix (level)+s);
				
				if (objData.GetType ().IsEnum) {
					int ii = br.ReadInt32 ();
					Debug ("read Enum index:" + ii);
					objData = Enum.ToObject (objData.GetType(), ii);
				} else {
					Debug("===============READ ADD:"+refs2.Count);
					// Registered before its members are read, so nested back references can
					// resolve to it.
					refs2.Add (objData);
					FieldInfo[] fi = GetFields (CustomTypes [s]);
					PropertyInfo[] pi = GetProperties (CustomTypes [s]);
					foreach (FieldInfo fis in fi) {
						level++;
						object o = Deserialize (ref br);
						
						level--;
						// A null field value is skipped, keeping what the constructor set;
						// properties are always assigned, null included.
						if (o != null) {
							Debug (PrintPrefix (level)+"f:"+fis.Name);
							Debug ("field:" + fis.Name + " " + fis.GetValue (objData)+" "+fis.FieldType+" > "+o.GetType());
							fis.SetValue (objData, o);
						}
					}
					foreach (PropertyInfo pis in pi) {
						level++;
						object o = Deserialize (ref br);
						
						level--;
						Debug (PrintPrefix (level)+"p:"+pis.Name);
						Debug ("prop:" + pis.Name + " " + pis.GetValue (objData,null));
						pis.SetValue (objData, o, null);
					}
				}
			} else {
				objData = ReadObject (ref br, type);
			}
			return objData;
		}
		
		/// <summary>
		/// Reads a bare value for a built-in code: char travels as UInt16, DateTime as its ToBinary
		/// Int64, a Type as its full name resolved through GetType. Codes with no case give null
		/// and consume nothing.
		/// </summary>
		public object ReadObject (ref BinaryReader br, byte type) {
			switch (type) {
				case 1:
					return br.ReadBoolean ();
				case 2:
					return br.ReadByte ();
				case 3:
					return br.ReadUInt16 ();
				case 4:
					return br.ReadUInt32 ();
				case 5:
					return br.ReadUInt64 ();
				case 6:
					return br.ReadSByte ();
				case 7:
					return br.ReadInt16 ();
				case 8:
					return br.ReadInt32 ();
				case 9:
					return br.ReadInt64 ();
				case 10:
					return (char)br.ReadUInt16 ();

				case 11:
					return br.ReadString ();
				case 12:
					return br.ReadSingle ();
				case 13:
					return br.ReadDouble ();
				case 14:
					return br.ReadDecimal ();
				case 15:
					return DateTime.FromBinary (br.ReadInt64 ());
					
				case 23:
					string n = br.ReadString();
					return GetType (n);
					
				default:
					return null;
			}
		}

		/// <summary>
		/// Writes a bare value with no code; the cast must match the code or it throws
		/// InvalidCastException, and codes with no case write nothing.
		/// </summary>
		public void WriteObject (ref BinaryWriter bw, object Data, byte type) {
			switch (type) {
				case 1:
					bw.Write ((bool)Data);
					break;
				case 2:
					bw.Write ((byte)Data);
					break;
				case 3:
					bw.Write ((UInt16)Data);
					break;
				case 4:
					bw.Write ((uint)Data);
					break;
				case 5:
					bw.Write ((UInt64)Data);
					break;
				case 6:
					bw.Write ((sbyte)Data);
					break;
				case 7:
					bw.Write ((short)Data);
					break;
				case 8:
					bw.Write ((int)Data);
					break;
				case 9:
					bw.Write ((Int64)Data);
					break;
				case 10:
					bw.Write ((UInt16)(char)Data);
					break;
				case 11:
					bw.Write ((string)Data);
					break;
				case 12:
					bw.Write ((float)Data);
					break;
				case 13:
					bw.Write ((double)Data);
					break;
				case 14:
					bw.Write ((decimal)Data);
					break;
				case 15:
					bw.Write (((DateTime)Data).ToBinary ());
					break;
				case 23:
					bw.Write ((Data as Type).FullName);
					break;
			}
		}

		#region conversion
		/// <summary>
		/// Full name of the built-in type for codes 1 to 15; any other code gives null.
		/// </summary>
		public string GetType (byte b) {
			switch (b) {
				case 1:
					return "System.Boolean";
				case 2:
					return "System.Byte";
				case 3:
					return "System.UInt16";
				case 4:
					return "System.UInt32";
				case 5:
					return "System.UInt64";
				case 6:
					return "System.SByte";
				case 7:
					return "System.Int16";
				case 8:
					return "System.Int32";
				case 9:
					return "System.Int64";
				case 10:
					return "System.Char";
				case 11:
					return "System.String";
				case 12:
					return "System.Single";
				case 13:
					return "System.Double";
				case 14:
					return "System.Decimal";
				case 15:
					return "System.DateTime";
				default:
					return null;
			}
		}

		/// <summary>
		/// Code for a declared type by full name: a name ending in "[]" is an array, names starting
		/// with the 31-character List or 37-character Dictionary prefix are lists or dictionaries,
		/// the length tests keep Substring in range, and anything unmatched, enums and structs
		/// included, is 24.
		/// </summary>
		public byte GetType (Type type) {
			string name = type.FullName;
			Debug (name);
			if (name.Substring (name.Length - 2, 2) == "[]") {
				name = "Array[]";
			} else if (name.Length > 30 && name.Substring (0, 31) == "System.Collections.Generic.List") {
				name = "List<>";
			} else if (name.Length > 36 && name.Substring (0, 37) == "System.Collections.Generic.Dictionary"){
				name = "Dictionary<,>";
			}
			switch (name) {
				case "System.Boolean":
					return 1;
				case "System.Byte":
					return 2;
				case "System.UInt16":
					return 3;
				case "System.UInt32":
					return 4;
				case "System.UInt64":
					return 5;
				case "System.SByte":
					return 6;
				case "System.Int16":
					return 7;
				case "System.Int32":
					return 8;
				case "System.Int64":
					return 9;
				case "System.Char":
					return 10;
				case "System.String":
					return 11;
				case "System.Single":
					return 12;
				case "System.Double":
					return 13;
				case "System.Decimal":
					return 14;
				case "System.DateTime":
					return 15;

				case "Array[]":
					return 18;
				case "System.Collections.ArrayList":
					return 19;
				case "System.Collections.Hashtable":
					return 20;

				case "List<>":
					return 21;
				case "Dictionary<,>":
					return 22;

				default:
					return 24;
			}
		}

		/// <summary>
		/// Copies value's marshaled layout into a new byte array through a pinned buffer and cuts
		/// it to maxLength bytes when longer; types without a marshalable layout make Marshal
		/// throw.
		/// </summary>
		public byte[] ToByteArray (object value, int maxLength) {
			int rawsize = Marshal.SizeOf (value);
			byte[] rawdata = new byte[rawsize];
			GCHandle handle = GCHandle.Alloc (rawdata, GCHandleType.Pinned);
			Marshal.StructureToPtr (value, handle.AddrOfPinnedObject (), false);
			handle.Free ();
			if (maxLength < rawdata.Length) {
				byte[] truncated = new byte[maxLength];
				Array.Copy (rawdata, truncated, maxLength);
				return truncated;
			}
			return rawdata;
		}

		/// <summary>
		/// Code for a runtime value. Array, ArrayList and Hashtable are tested before IList and
		/// IDictionary because they implement them; any other IList counts as a generic list, any
		/// other IDictionary as a generic dictionary, and every remaining non-null object, enums
		/// included, as a custom class.
		/// </summary>
		public byte GetType (object obj) {
			if (obj == null)
				return 0;
			if (obj is bool)
				return 1;
			if (obj is byte)
				return 2;
			if (obj is UInt16)
				return 3;
			if (obj is UInt32)
				return 4;
			if (obj is UInt64)
				return 5;
			if (obj is sbyte)
				return 6;
			if (obj is Int16)
				return 7;
			if (obj is Int32)
				return 8;
			if (obj is Int64)
				return 9;
			if (obj is char)
				return 10;
			if (obj is string)
				return 11;
			if (obj is float)
				return 12;
			if (obj is double)
				return 13;
			if (obj is decimal)
				return 14;
			if (obj is DateTime)
				return 15;
			if (obj is Array)
				return 18;
			if (obj is System.Collections.ArrayList)
				return 19;
			if (obj is System.Collections.Hashtable)
				return 20;
			if (obj is System.Collections.IList)
				return 21;
			if (obj is System.Collections.IDictionary)
				return 22;
			if(obj is Type)
				return 23;
			return 24;
		}
		#endregion
	}
}
