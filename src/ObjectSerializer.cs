// Class to serialize/deserialize objects

using UnityEngine;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

public class ObjectSerializer<T> : SingletonWithoutMonoBehaviour<ObjectSerializer<T>>
{
	protected IFormatter iformatter;

	public ObjectSerializer ()
	{
		iformatter = new BinaryFormatter ();
	}

	public T GetSerializedObjectFromPath (string filename)
	{
		if (File.Exists (filename)) {
			var fileStream = new FileStream (filename, FileMode.Open, FileAccess.Read, FileShare.Read);
			T deserializedObj = (T)iformatter.Deserialize (fileStream);
			fileStream.Close ();
			return deserializedObj;
		}
			
		return default (T);
	}

	public T GetSerializedObjectFromResources (string filename)
	{
		TextAsset data = Resources.Load (filename) as TextAsset;
		if (data != null) {
			Stream stream = new MemoryStream (data.bytes);
			T deserializedObj = (T)iformatter.Deserialize (stream);
			stream.Close ();
			return deserializedObj;
		}

		return default (T);
	}

	public T GetSerializedObjectFromTextAsset (TextAsset file)
	{
		if (file != null) {
			// The bindata bundle of this build holds its tables as JSON text.
			if (file.bytes.Length > 0 && (file.bytes[0] == (byte)'{' || file.bytes[0] == (byte)'['))
				return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(file.text);
			Stream stream = new MemoryStream (file.bytes);
			T deserializedObj = (T)iformatter.Deserialize (stream);
			Debug.Log(typeof(T).ToString());
			stream.Close ();
			return deserializedObj;
		}

		return default (T);
	}

	public void SaveSerializedObjectToPath (T obj, string filename)
	{
		Stream stream = new FileStream (filename, FileMode.Create, FileAccess.Write, FileShare.None);
		iformatter.Serialize (stream, obj);
		stream.Close ();
	}

	public MemoryStream Serialize (T obj)
	{
		MemoryStream stream = new MemoryStream ();
		iformatter.Serialize (stream, obj);
		return stream;
	}

	public T Deserialize (MemoryStream stream)
	{
		T obj = (T)iformatter.Deserialize (stream);
		return obj;
	}
}
