/*
 * Stores a named variable's value with a type tag and turns it into a three-entry array for
 * sending. The tag comes either from the caller or from the Value setter, which infers it from the
 * runtime type. The typed getters and PopulateArrayWithValue then read the value back by that tag,
 * so tag and value must agree.
 */
using System;
using Zaltara.Client.Entities.Data;

namespace Zaltara.Client.Entities.Variables
{
	public abstract class BaseVariable : Variable
	{
		protected string name;
		protected volatile object val;
		protected VariableType type;

		internal BaseVariable(string name, object value, VariableType? type)
		{
			this.name = name;

			// With an explicit type, the value is stored as given and not checked against the
			// type; without one, the Value setter infers the type.
			if (type.HasValue)
			{
				val = value;
				this.type = type.Value;
			}
			else
			{
				Value = value;
			}
		}

		internal BaseVariable(string name, object value): this(name, value, null) { }


		public string Name
		{
			get { return name; }
		}

		public VariableType? Type
		{
			get { return type; }
		}

		public object Value
		{
			get { return val; }
			protected set
			{
				val = value;

				// Maps the runtime type to a tag: for example, a boxed 5 gives INT and 5L gives
				// LONG. Any other type, such as decimal, throws ArgumentException after val has
				// already been assigned.
				if (val == null)
					type = VariableType.NULL;
				else if (val is bool)
					type = VariableType.BOOL;
				else if (val is byte)
					type = VariableType.BYTE;
				else if (val is short)
					type = VariableType.SHORT;
				else if (val is int)
					type = VariableType.INT;
				else if (val is long)
					type = VariableType.LONG;
				else if (val is float)
					type = VariableType.FLOAT;
				else if (val is double)
					type = VariableType.DOUBLE;
				else if (val is string)
					type = VariableType.STRING;
				else if (val is ISFSArray)
					type = VariableType.ARRAY;
				else if (val is ISFSObject)
					type = VariableType.OBJECT;
				else if (val is SOLLAVOVector3)
					type = VariableType.VECTOR3;
				else if (val is SOLLAVOVector2)
					type = VariableType.VECTOR2;
				else
					throw new ArgumentException("Unsupported Variable type: " + val.GetType().Name);
			}
		}

		public bool IsNull
		{
			get { return type == VariableType.NULL; }
		}

		/// <summary>
		/// Each typed getter casts the stored object directly, so reading through a getter of
		/// another type, for example IntValue on a long, throws InvalidCastException. On null, the
		/// nullable getters return null.
		/// </summary>
		public bool? BoolValue
		{
			get { return (bool?)val; }
		}

		public byte? ByteValue
		{
			get { return (byte?)val; }
		}

		public short? ShortValue
		{
			get { return (short?)val; }
		}

		public int? IntValue
		{
			get { return (int?)val; }
		}

		public long? LongValue
		{
			get { return (long?)val; }
		}

		public float? FloatValue
		{
			get { return (float?)val; }
		}

		public double? DoubleValue
		{
			get { return (double?)val; }
		}

		public string StringValue
		{
			get { return (string)val; }
		}

		public ISFSObject SOLLAVOObjectValue
		{
			get { return (ISFSObject)val; }
		}

		public ISFSArray SOLLAVOArrayValue
		{
			get { return (ISFSArray)val; }
		}

		public SOLLAVOVector2 Vector2Value
		{
			get { return (SOLLAVOVector2)val; }
		}

		public SOLLAVOVector3 Vector3Value
		{
			get { return (SOLLAVOVector3)val; }
		}


		/// <summary>
		/// Lays out entries in a fixed order: the name as a short string, the type tag as a byte,
		/// then the value encoded by PopulateArrayWithValue.
		/// </summary>
		internal virtual ISFSArray ToSOLLAVOArray()
		{
			ISFSArray array = SOLLAVOArray.NewInstance();

			array.AddShortString(name);
			array.AddByte((byte)type);

			PopulateArrayWithValue(array);

			return array;
		}

		/// <summary>
		/// Appends the value with the add call that matches the stored tag; a tag outside the
		/// listed cases throws ArgumentException.
		/// </summary>
		private void PopulateArrayWithValue(ISFSArray arr)
		{
			switch (type)
			{
				case VariableType.NULL:
					arr.AddNull();
					break;

				case VariableType.BOOL:
					arr.AddBool(BoolValue.Value);
					break;

				case VariableType.BYTE:
					arr.AddByte(ByteValue.Value);
					break;

				case VariableType.SHORT:
					arr.AddShort(ShortValue.Value);
					break;

				case VariableType.INT:
					arr.AddInt(IntValue.Value);
					break;

				case VariableType.LONG:
					arr.AddLong(LongValue.Value);
					break;

				case VariableType.FLOAT:
					arr.AddFloat((float)FloatValue);
					break;

				case VariableType.DOUBLE:
					arr.AddDouble((double)DoubleValue);
					break;

				case VariableType.STRING:
					arr.AddShortString(StringValue);
					break;

				case VariableType.OBJECT:
					arr.AddSOLLAVOObject(SOLLAVOObjectValue);
					break;

				case VariableType.ARRAY:
					arr.AddSOLLAVOArray(SOLLAVOArrayValue);
					break;

				case VariableType.VECTOR3:
					arr.AddVector3(Vector3Value);
					break;

				case VariableType.VECTOR2:
					arr.AddVector2(Vector2Value);
					break;

				default:
					throw new ArgumentException("Unsupported Variable type: " + type);
			}
		}

		/// <summary>
		/// Formats as tag, name and value: for example, INT, "score" and 10 give [Var (int) score:
		/// 10].
		/// </summary>
		public override string ToString()
    	{
        	return string.Format("[Var ({0}) {1}: {2}]", type.ToString().ToLower(), name, val);
    	}
	}
}
