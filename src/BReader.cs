using System;
using System.Collections.Generic;
using System.Text;

namespace live2d
{
	/// <summary>
	/// Reads a model file. The format is this project's own. Every number is 4 bytes, little-endian:
	/// an int in two's complement, a float in IEEE 754 single precision.
	/// - A file: its format version (LIVE2D_FORMAT_VERSION_V2_6_INITIAL to
	///   LIVE2D_FORMAT_VERSION_AVAILABLE), the ParamDefSet object, the object list of PartsData, then
	///   LIVE2D_FORMAT_EOF_VALUE.
	/// - An array (readArrayInt, readArrayFloat): its count, then that many numbers.
	/// - An object (readObject): a type number from FileFormat, then by that number:
	///   NULL_NO: nothing, and gives null.
	///   OBJECT_REF: the index of an object read earlier, and gives that same instance. Objects are
	///   counted from 0 in the order they are begun, each before its contents; null and references
	///   are not counted.
	///   ARRAY_NO: a count, then that many objects, as a List&lt;object&gt;.
	///   INT_ARRAY_NO, FLOAT_ARRAY_NO: an array as above, as int[] or float[].
	///   PARAM_ID_NO, BASE_DATA_ID_NO, DRAW_DATA_ID_NO, PARTS_DATA_ID_NO: a text (its UTF-8 byte
	///   count, then the bytes), as the shared ID of that text.
	///   A class number (ClassManager): what that class's readV2 reads.
	/// </summary>
	public class BReader
	{
		private byte[] data;
		private int pos;
		private int formatVersion;
		private List<object> loadedObjects = new List<object>();

		/// <summary>
		/// Reads the format version and refuses one this reader doesn't know.
		/// </summary>
		public BReader(byte[] data)
		{
			this.data = data;
			formatVersion = readInt();
			if (formatVersion < FileFormat.LIVE2D_FORMAT_VERSION_V2_6_INITIAL || formatVersion > FileFormat.LIVE2D_FORMAT_VERSION_AVAILABLE)
			{
				throw new FormatException("Unsupported format version: " + formatVersion);
			}
		}

		public int getFormatVersion()
		{
			return formatVersion;
		}

		public int readInt()
		{
			if (pos + 4 > data.Length)
			{
				throw new FormatException("Unexpected end of data at " + pos);
			}
			int value = data[pos] | data[pos + 1] << 8 | data[pos + 2] << 16 | data[pos + 3] << 24;
			pos += 4;
			return value;
		}

		public float readFloat()
		{
			return BitConverter.ToSingle(BitConverter.GetBytes(readInt()), 0);
		}

		public int[] readArrayInt()
		{
			int[] array = new int[readInt()];
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = readInt();
			}
			return array;
		}

		public float[] readArrayFloat()
		{
			float[] array = new float[readInt()];
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = readFloat();
			}
			return array;
		}

		private string readText()
		{
			int length = readInt();
			string text = Encoding.UTF8.GetString(data, pos, length);
			pos += length;
			return text;
		}

		public object readObject()
		{
			int type = readInt();
			switch (type)
			{
				case FileFormat.NULL_NO:
					return null;
				case FileFormat.OBJECT_REF:
					return loadedObjects[readInt()];
				case FileFormat.ARRAY_NO:
					int count = readInt();
					List<object> list = new List<object>(count);
					loadedObjects.Add(list);
					for (int i = 0; i < count; i++)
					{
						list.Add(readObject());
					}
					return list;
				case FileFormat.INT_ARRAY_NO:
					return loaded(readArrayInt());
				case FileFormat.FLOAT_ARRAY_NO:
					return loaded(readArrayFloat());
				case FileFormat.PARAM_ID_NO:
					return loaded(ParamID.getID(readText()));
				case FileFormat.BASE_DATA_ID_NO:
					return loaded(BaseDataID.getID(readText()));
				case FileFormat.DRAW_DATA_ID_NO:
					return loaded(DrawDataID.getID(readText()));
				case FileFormat.PARTS_DATA_ID_NO:
					return loaded(PartsDataID.getID(readText()));
			}
			ISerializableV2 obj = ClassManager.newInstance(type);
			if (obj == null)
			{
				throw new FormatException("Unknown type number: " + type);
			}
			loadedObjects.Add(obj);
			obj.readV2(this);
			return obj;
		}

		private object loaded(object obj)
		{
			loadedObjects.Add(obj);
			return obj;
		}
	}
}
